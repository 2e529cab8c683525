/*
 * Shows a topmost toast in the bottom-right corner of the work area that fades and closes itself.
 * A one-second DispatcherTimer, started in Window_Loaded, counts ticks in showSeconds. On tick 2
 * (about 2 s) a one-second opacity fade starts, and on tick 4 (showSeconds 4 > 3) the timer stops
 * and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// IncomingMsgPopupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomingMsgPopupWindow : System.Windows.Window
    {
        private const int ANIMATION_BEGIN_SECOND = 2;
        private const int SHOW_TIME_SECONDS = 3;
        private DispatcherTimer closeTimer;
        private int showSeconds = 0;

        public IncomingMsgPopupWindow()
        {
            InitializeComponent();
            System.Windows.Rect WorkingArea = System.Windows.SystemParameters.WorkArea;
            Left = WorkingArea.Right - this.Width;
            Top = WorkingArea.Bottom - this.Height;
            Topmost = true;
            ShowInTaskbar = false;
           

            closeTimer = new System.Windows.Threading.DispatcherTimer();
            closeTimer.Interval = TimeSpan.FromMilliseconds(1000);
            closeTimer.Tick += new EventHandler(closeTimer_Tick);
           
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
               closeTimer.Start();
        }

        /// <summary>
        /// Equality means the fade starts exactly once, and the timer is stopped before Close so no
        /// tick runs against a closed window.
        /// </summary>
        private void closeTimer_Tick(object sender, EventArgs e)
        {
            showSeconds++;

            if (showSeconds == ANIMATION_BEGIN_SECOND)
            {
                FadeOut();
            }

            if (showSeconds > SHOW_TIME_SECONDS)
            {
                closeTimer.Stop();
                Close();
            }
        }

        /// <summary>
        /// Only mainGrid's opacity goes from 1 to 0, not the window's. The animation is targeted by
        /// name, so mainGrid needs a Name that resolves from the element passed to Begin.
        /// </summary>
        private void FadeOut()
        {
            Storyboard Storyboard1 = new Storyboard();
            TimeSpan duration1 = new TimeSpan(0, 0, 0, 1, 0);

            DoubleAnimation DoubleAnimation3 = new DoubleAnimation()
            {
                From = 1.0,
                To = 0.0,
                Duration = new Duration(duration1),
            };

            Storyboard.SetTargetName(DoubleAnimation3, mainGrid.Name);
            Storyboard.SetTargetProperty(DoubleAnimation3,
            new PropertyPath(Control.OpacityProperty));
            Storyboard1.Children.Add(DoubleAnimation3);

            Storyboard1.Begin(mainGrid);
        }
    }
}
