/*
 * Shows a small notice in the bottom-right corner of the screen's work area when the view model
 * reports that the user is muted. The notice hides on a five-second timer tick, on an unmuted
 * report, or on the button click. Status callbacks are queued onto the application dispatcher
 * before the window is touched. While the notice is up, its activation and deactivation register
 * and unregister the main window's hot keys, but only if the main window was in the foreground
 * when the notice appeared.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;

namespace RealPresenceDesktop.View
{
    public partial class UrMutedNotifyWnd : Window
    {
        private UrMutedViewModel _viewmodel;

        private static UrMutedNotifyWnd _instance = null;

        /// <summary>
        /// Creates the shared window on the first read. The constructor is public, so other
        /// instances can still be built directly.
        /// </summary>
        public static UrMutedNotifyWnd Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UrMutedNotifyWnd();
                }
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        public IntPtr intptr2self = IntPtr.Zero;

        private DispatcherTimer _hideUrmTimer = new DispatcherTimer();

        /// <summary>
        /// Captured in ShowUrMutedNotify just before Show, and read by the activation handlers.
        /// </summary>
        private bool isMainActive = false;

        public UrMutedNotifyWnd()
        {
            InitializeComponent();
            doBinding();
            RegisterEvents();
            _hideUrmTimer.Tick += new EventHandler(_hideUrmTimer_Tick);
            _hideUrmTimer.Interval = new TimeSpan(0, 0, 5);
            intptr2self = new WindowInteropHelper(this).Handle;
        }

        private void _hideUrmTimer_Tick(object sender, EventArgs e)
        {
            _hideUrmTimer.Stop();
            Hide();
        }

        private void doBinding()
        {
            UrMutedViewModel viewModel = new UrMutedViewModel();
            this.DataContext = viewModel;
            _viewmodel = viewModel;
        }

        public void UpdateUrMutedCheck()
        {
            _viewmodel.UpdateUrMutedCheck();
        }

        private void RegisterEvents()
        {
            _viewmodel.registerUrMutedStatusCallBack(new EventHandler<YouAreMutedChangedEventArgs>(OnUrMutedStatusChanged));
            Activated -= new EventHandler(Window_Activated);
            Activated += new EventHandler(Window_Activated);
            Deactivated -= new EventHandler(Window_Deactivated);
            Deactivated += new EventHandler(Window_Deactivated);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Hot keys are toggled only when the main window was in the foreground at the moment
            // the notice was first shown.
            if (isMainActive)
            {
                ViewUtils.WPFWindow().RegisterHotKey();
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (isMainActive)
            {
                ViewUtils.WPFWindow().UnRegisterHotKey();
            }
        }

        public void OnUrMutedStatusChanged(object sender, YouAreMutedChangedEventArgs e)
        {
            // BeginInvoke queues the call on the UI thread, so the window is positioned and shown
            // there whatever thread raised the event.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowUrMutedNotify(e.IsUrMuted)), new object[0]);
        }

        private void ShowUrMutedNotify(bool show)
        {
            if (show)
            {
                if (!this.IsVisible)
                {
                    // Example: a work-area right edge of 1920 and a width of 300 put Left at 1620,
                    // so the window sits flush with the corner.
                    Rect workArea = SystemParameters.WorkArea;
                    Left = workArea.Right - this.Width;
                    Top = workArea.Bottom - this.Height;
                    isMainActive = ViewUtils.IsWPFWindowForeground();
                    Show();
                }
                // Start is called on every muted report, including when the window is already
                // visible.
                _hideUrmTimer.Start();
            }
            else
            {
                // Reuses the button handler to stop the timer and hide the window. Its arguments
                // are not read, so null is passed.
                btnIKnow_Click(null, null);
            }
        }

        private void btnIKnow_Click(object sender, RoutedEventArgs e)
        {
            _hideUrmTimer.Stop();
            Hide();
        }
    }
}
