/*
 * Shows a small always-on-top popup in the bottom-right corner of the work area, then fades it out
 * and closes it on a one-second timer. The constructor places the window and prepares the timer,
 * Window_Loaded starts it, and each tick advances a shared seconds counter that triggers the fade
 * and then the close.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Threading;

namespace RealPresenceDesktop
{
    /// <summary>
    /// MinimizeToSystrayPopupWin.xaml 的交互逻辑
    /// </summary>
    public partial class MinimizeToSystrayPopupWin : Window
    {
        /// <summary>
        /// Fires once per second from Loaded onward; showSeconds counts its ticks.
        /// </summary>
        DispatcherTimer closeTimer;
        int showSeconds = 0;
        /// <summary>
        /// Tick 3 starts the one-second fade. Tick 4 is not greater than SHOW_TIME_SECONDS, so the
        /// close falls on tick 5, about five seconds after Loaded.
        /// </summary>
        const int ANIMATION_BEGIN_SECOND = 3;
        const int SHOW_TIME_SECONDS = 4;

        public MinimizeToSystrayPopupWin()
        {
            InitializeComponent();
            Rect workArea = System.Windows.SystemParameters.WorkArea;
            // Uses the window's designed Width and Height, so the popup sits flush against the
            // right and bottom edges of the work area, above the taskbar.
            Left = workArea.Right - this.Width;
            Top = workArea.Bottom - this.Height;
            this.Topmost = true;
            this.ShowInTaskbar = false;
            closeTimer = new DispatcherTimer();
            closeTimer.Interval = TimeSpan.FromMilliseconds(1000);
            closeTimer.Tick += new EventHandler(closeTimer_Tick);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            closeTimer.Start();
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            showSeconds++;
            if (showSeconds == ANIMATION_BEGIN_SECOND)
            {
                Debug.WriteLine("Window will animation.");
                FadeOut();
            }
            // The test is strictly greater, so the window stays through tick 4 and the fade has
            // finished before Close runs.
            if (showSeconds > SHOW_TIME_SECONDS)
            {
                Debug.WriteLine("Window will destroyed after animation.");
                closeTimer.Stop();
                this.Close();
            }
        }

        private void FadeOut()
        {
            // Animates mainGrid's Opacity rather than the window's own, so the window stays open,
            // fully transparent, until the timer closes it.
            Storyboard storyboard = new Storyboard();
            Duration d = new Duration(new TimeSpan(0, 0, 0, 1, 0));
            DoubleAnimation animation = new DoubleAnimation { From = 1, To = 0, Duration = d };
            Storyboard.SetTargetName(animation, "mainGrid");
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity", 0));
            storyboard.Children.Add(animation);
            storyboard.Begin(mainGrid);

        }
    }
}
