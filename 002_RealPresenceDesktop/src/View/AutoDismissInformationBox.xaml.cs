/*
 * Shows a small always-on-top window in the bottom-right corner of the work area, fades it out,
 * then closes it. A one-second timer, started when the window loads, counts ticks in showSeconds:
 * at tick 2 the grid's opacity starts a one-second fade to zero, and at tick 4 the timer stops and
 * the window closes.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace RealPresenceDesktop.View
{
    public partial class AutoDismissInformationBox : Window
    {
        private const int ANIMATION_BEGIN_SECOND = 2;
        private const int SHOW_TIME_SECONDS = 3;
        private int showSeconds = 0;
        private DispatcherTimer closeTimer;

        public AutoDismissInformationBox()
        {
            InitializeComponent();
            Rect workingArea = System.Windows.SystemParameters.WorkArea;
            // Uses Width and Height as set by InitializeComponent, so the window's right and
            // bottom edges line up with those of the work area, which excludes the taskbar.
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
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
                FadeOut();
            }
            // The test is strictly greater, so the window closes on the fourth tick, about a
            // second after the fade ends.
            if (showSeconds > SHOW_TIME_SECONDS)
            {
                closeTimer.Stop();
                this.Close();
            }
        }

        private void FadeOut()
        {
            Storyboard story = new Storyboard();
            TimeSpan duration = new TimeSpan(0, 0, 0, 1, 0);
            DoubleAnimation trans = new DoubleAnimation()
            {
                From = 1.0,
                To = 0,
                Duration = new Duration(duration)
            };
            Storyboard.SetTargetName(trans, mainGrid.Name);
            Storyboard.SetTargetProperty(trans, new PropertyPath("Opacity", new object[] { 0 }));
            story.Children.Add(trans);
            story.Begin(mainGrid);
        }
    }
}
