using System;
using System.ComponentModel;
using System.Windows;
using RealPresenceDesktop.Model.Startup;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Shown while the client starts: the name of the start-up stage running. The main window
    /// closes it once it has drawn itself (WPFWindow.SplashWindow).
    /// </summary>
    public partial class SplashWindow : Window
    {
        private readonly EventHandler<ProgressChangedEventArgs> _progressHandler;

        public SplashWindow()
        {
            InitializeComponent();
            _progressHandler = new EventHandler<ProgressChangedEventArgs>(StartupManager_ProgressChanged);
            StartupManager.Instance().ProgressChanged += _progressHandler;
            this.Closed += (s, e) => StartupManager.Instance().ProgressChanged -= _progressHandler;
        }

        /// <summary>
        /// Stages are reported from the start-up threads.
        /// </summary>
        private void StartupManager_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string message = e.UserState as string;
            this.Dispatcher.BeginInvoke(new Action(() => progressTextBlock.Text = message));
        }
    }
}
