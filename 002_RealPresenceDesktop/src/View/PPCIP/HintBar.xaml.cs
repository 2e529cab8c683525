/*
 * Shows a hint text line that can appear at once or fade in, and can fade away by itself. ShowHint
 * stores the auto-dismiss and animation choices, puts the text into the view model set as
 * DataContext, and cancels any running fade and pending dismissal. After an animated fade-in the
 * one-second dismissTimer starts, and its tick fades the bar out only when auto-dismiss was
 * requested.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Utilities.Animation.Double;
using System.Windows.Interop;

using System.Windows.Threading;
using RealPresenceDesktop.ViewModel.PPCIP;

namespace RealPresenceDesktop.View.PPCIP
{
    /// <summary>
    /// Interaction logic for HintBar.xaml
    /// </summary>
    public partial class HintBar
    {
        DispatcherTimer dismissTimer = new DispatcherTimer();
        private bool _isAutoDismiss = false;
        private bool _isAnimated = false;

        public HintBar()
        {
            InitializeComponent();
            doBinding();
            registerEvents();
        }
        //MVVM
        private void doBinding() {
            HintBarViewModel hintbarVM = new HintBarViewModel(this);
            this.DataContext = hintbarVM;
        }

        private void registerEvents() {
            // Removing first keeps the Tick handler attached only once even if this runs more than
            // once.
            unregisterEvents();

            dismissTimer.Interval = TimeSpan.FromSeconds(1);
            dismissTimer.Tick += dismissTimer_Tick;
        }

        private void unregisterEvents() {
            dismissTimer.Tick -= dismissTimer_Tick;
        }


        /// <param name="hintText">内容</param>
        /// <param name="isAutodismiss">是否自动消失</param>
        public void ShowHint(string hintText, bool isAutodismiss, bool isAnimation) {
            _isAutoDismiss = isAutodismiss;
            _isAnimated = isAnimation;
            this.ViewModel.HintText = hintText;
            // Detaches any running opacity animation, so a fade-out still in progress cannot hide
            // the new hint.
            this.BeginAnimation(OpacityProperty, null);
            dismissTimer.Stop();
            if (_isAnimated) {
                fadeIn();
            } else {
                // The timer is not started on this branch, so a hint shown without animation stays
                // until HideHint is called, whatever isAutodismiss says.
                this.Opacity = 1;
                this.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 隐藏hint显示
        /// </summary>
        /// <param name="isAnimation">是否使用动画效果</param>
        public void HideHint(bool isAnimation) {
            if (isAnimation) {
                fadeOut();
            } else {
                this.Visibility = Visibility.Collapsed;
                // Opacity goes back to 1 so the next non-animated ShowHint is visible straight
                // away.
                this.Opacity = 1;
            }
        }


        #region animation method
        private void fadeIn() {
            this.Opacity = 0;
            this.Visibility = Visibility.Visible;
            // The callback runs when the fade-in completes; only then does the dismissal countdown
            // begin.
            AnimationUtils.ChangeOpacity(this, 1, delegate(object o, EventArgs e3) {
                this.BeginAnimation(OpacityProperty, null);
                if (dismissTimer != null) {
                    dismissTimer.Start();
                }
            }, null, 500, null);
        }

        void dismissTimer_Tick(object sender, EventArgs e) {
            if (dismissTimer != null) {
                dismissTimer.Stop();
            }
            // The timer is stopped first in every case, so each fade-in allows at most one
            // dismissal.
            if (_isAutoDismiss) {
                fadeOut();
            }
        }

        public void fadeOut() {
            // Fades for a duration of 3000, six times the fade-in's 500, then collapses the bar.
            AnimationUtils.ChangeOpacity(this, 0, delegate(object o, EventArgs e3) {
                this.BeginAnimation(OpacityProperty, null);
                this.Visibility = Visibility.Collapsed;
            }, null, 3000, null);
        }
        #endregion

        #region property
        public HintBarViewModel ViewModel {
            get {
                // Null if the DataContext has been replaced by something other than a
                // HintBarViewModel.
                return this.DataContext as HintBarViewModel;
            }
        }
        #endregion
    }
}
