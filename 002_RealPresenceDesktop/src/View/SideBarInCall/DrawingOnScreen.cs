using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using RealPresenceDesktop.Utilities;

namespace WPFShapesToWinFormsRegionTest
{
    /// <summary>
    /// Marks the monitor being shared with a coloured frame around its edges. The frame is a
    /// borderless, topmost window whose region is only the frame (the monitor's rectangle less the
    /// inside), so the shared screen stays visible and usable through it. The frame is raised
    /// above other windows again by refreshTimer; the share toolbars stop that timer while the
    /// pointer is over them.
    /// </summary>
    public class DrawingOnScreen
    {
        private const int BORDER_THICKNESS = 4;
        private static readonly Color BORDER_COLOR = Color.FromArgb(255, 0, 176, 80);

        private BorderForm _borderForm = null;

        /// <summary>
        /// Re-asserts the frame on top of the other windows once a second while a frame is drawn.
        /// </summary>
        public DispatcherTimer refreshTimer;

        public DrawingOnScreen()
        {
            refreshTimer = new DispatcherTimer();
            refreshTimer.Interval = TimeSpan.FromSeconds(1);
            refreshTimer.Tick += refreshTimer_Tick;
        }

        /// <summary>
        /// A frame has been drawn (a monitor is being shared) and not cleared yet.
        /// </summary>
        public bool Drawed { get; private set; }

        /// <summary>
        /// A frame window exists, shown or hidden.
        /// </summary>
        public bool HasBorders
        {
            get { return _borderForm != null; }
        }

        /// <summary>
        /// Draws the frame around the monitor of the given 0-based index (the order of
        /// Screen.AllScreens); an unknown index frames the primary monitor. An earlier frame is
        /// removed first.
        /// </summary>
        public void DrawBorderOnMonitor(int monitorIndex)
        {
            ClearDrawing();
            Rectangle bounds = DeviceUtils.GetScreenBounds(monitorIndex);
            LogManager.Debug("DrawingOnScreen::DrawBorderOnMonitor index={0}, bounds={1}", monitorIndex, bounds);

            BorderForm form = new BorderForm();
            form.FormBorderStyle = FormBorderStyle.None;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.Manual;
            form.TopMost = true;
            form.BackColor = BORDER_COLOR;
            form.Bounds = bounds;

            Region frame = new Region(new Rectangle(0, 0, bounds.Width, bounds.Height));
            frame.Exclude(new Rectangle(BORDER_THICKNESS, BORDER_THICKNESS,
                Math.Max(0, bounds.Width - 2 * BORDER_THICKNESS), Math.Max(0, bounds.Height - 2 * BORDER_THICKNESS)));
            form.Region = frame;

            _borderForm = form;
            Drawed = true;
            ShowBorders();
            refreshTimer.Start();
        }

        /// <summary>
        /// Removes the frame; sharing a monitor can start again.
        /// </summary>
        public void ClearDrawing()
        {
            refreshTimer.Stop();
            if (_borderForm != null)
            {
                _borderForm.Close();
                _borderForm.Dispose();
                _borderForm = null;
            }
            Drawed = false;
        }

        /// <summary>
        /// Hides the frame without removing it (while the whiteboard covers the screen).
        /// </summary>
        public void HideBorders()
        {
            if (_borderForm != null)
            {
                _borderForm.Hide();
            }
        }

        public void ShowBorders()
        {
            if (_borderForm != null)
            {
                _borderForm.Show();
                _borderForm.TopMost = true;
            }
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            if (_borderForm != null && _borderForm.Visible)
            {
                _borderForm.TopMost = true;
                _borderForm.BringToFront();
            }
        }

        /// <summary>
        /// The frame window: it never takes the focus from the window being shared, stays out of
        /// the task switcher and lets clicks through to what lies under it.
        /// </summary>
        private class BorderForm : Form
        {
            private const int WS_EX_TRANSPARENT = 0x00000020;
            private const int WS_EX_TOOLWINDOW = 0x00000080;
            private const int WS_EX_NOACTIVATE = 0x08000000;

            protected override bool ShowWithoutActivation
            {
                get { return true; }
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    cp.ExStyle |= WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
                    return cp;
                }
            }
        }
    }
}
