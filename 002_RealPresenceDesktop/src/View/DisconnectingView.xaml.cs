/*
 * Shows a disconnect notice when a call ends, then hides it and puts the main window back into its
 * idle layout. A status change raised by the view model (subscribed on Loaded), a placed call from
 * RecentsPanel, or ShowForEcsContent leads to fadeIn. fadeIn hides other call overlays, may stash
 * and close the central panel, and fades this view in. When the fade-in finishes it starts a
 * one-second timer. The first tick stops the timer and calls fadeOut, which fades the view out and
 * uses currentCallStatus to choose whether to restore the stashed panel, restart the camera, show
 * the sidebar and which nav bar to show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Utilities.Animation.Double;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Call;
using System.ComponentModel;

namespace RealPresenceDesktop.View
{
    public partial class DisconnectingView : UserControl
    {
        /// <summary>
        /// Created in doInit and started only by the fade-in completion, so each fade-in leads to
        /// one fadeOut.
        /// </summary>
        DispatcherTimer dismissTimer = null;

        public DisconnectingView()
        {
            InitializeComponent();

            //do data binding
            doBinding();

            //do init
            doInit();

            //register events
            this.Loaded += new RoutedEventHandler(ConnectingView_Loaded);
            // RecentsPanel.CallPlaced is used as a static event here, so this instance stays
            // subscribed for its whole life.
            RecentsPanel.CallPlaced += new RecentsPanel.CallPlace(RecentsPanel_CallPlaced);
        }

        /// <summary>
        /// Written by onCallStatusChanged and read later by fadeOut, which bases its restore and
        /// nav bar choices on the last status seen.
        /// </summary>
        private RealPresenceDesktop.Model.Call.CallStatus currentCallStatus = RealPresenceDesktop.Model.Call.CallStatus.idle;
        /// <summary>
        /// Keeps one notice per call end when both disconnected and closed arrive: disconnected
        /// shows it and sets this, then closed clears it without showing again.
        /// </summary>
        private bool isExecutedAtTheEndOfCall = false;

        private DisconnectingViewModel _viewmodel = null;
        public DisconnectingViewModel ViewModel { get { return _viewmodel; } }

        #region initial function

        private void doBinding()
        {
            DisconnectingViewModel viewModelDataSource = new DisconnectingViewModel();
            this.DataContext = viewModelDataSource;

            // The same instance is both DataContext and the ViewModel property, so changes made
            // through ViewModel reach the bindings.
            _viewmodel = viewModelDataSource;
        }

        private void doInit()
        {
            dismissTimer = new DispatcherTimer();
            dismissTimer.Interval = TimeSpan.FromSeconds(1);
            dismissTimer.Tick += new EventHandler(dismissTimer_Tick);
        }

        #endregion

        #region event registration

        private void ConnectingView_Loaded(object sender, RoutedEventArgs e)
        {
            registerEvents();
        }

        private void registerEvents()
        {
            // Runs from Loaded, not the constructor, so status changes are only handled once the
            // control has been loaded.
            ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);

            WPFWindow window = ViewUtils.WPFWindow();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CallStatus":
                    onCallStatusChanged(ViewModel.CallStatus);
                    break;
                // Set together with ConnectingInfo by RecentsPanel_CallPlaced, so a placed call
                // shows the notice with that message.
                case "CallPlaced":
                    showDisconnectedInfo();
                    break;
            }
        }

        void RecentsPanel_CallPlaced(string msg)
        {
            ViewModel.CallPlaced = msg;
            // ConnectingInfo is cleared again in the fade-out completion.
            ViewModel.ConnectingInfo = msg;
        }

        /// <summary>
        /// When call status changed, enter this code. start disimiss.
        /// </summary>
        /// <param name="status"></param>
        private void onCallStatusChanged(CallStatus status)
        {
            LogManager.Debug("DisconnectingView::onCallStatusChanged, new status is {0}", status.ToString());
            LogManager.Debug("DisconnectingView::onCallStatusChanged isExecutedAtTheEndOfCall:{0}", isExecutedAtTheEndOfCall.ToString());
            currentCallStatus = status;
            switch (status)
            {
                case CallStatus.disconnected:
                    if (!isExecutedAtTheEndOfCall)
                    {
                        showDisconnectedInfo();
                        isExecutedAtTheEndOfCall = true;
                    }
                    break;
                case CallStatus.closed:
                    // A closed status with no disconnected before it shows the notice; a closed
                    // that follows a disconnected only resets the flag, ready for the next call.
                    if (!isExecutedAtTheEndOfCall)
                    {
                        showDisconnectedInfo();
                    }
                    else
                    {
                        isExecutedAtTheEndOfCall = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Make the disconnecting view fade in
        /// </summary>
        private void showDisconnectedInfo()
        {
            fadeIn();
        }

        private void fadeIn()
        {
            LogManager.DebugMethodEnter();
            // Opacity is set to 0 before making the view visible, so it does not flash at full
            // opacity before the fade starts.
            this.Opacity = 0;

            WPFWindow window = ViewUtils.WPFWindow();
            window.connectingView.Visibility = Visibility.Hidden;
            window.iePromptView.Visibility = Visibility.Hidden;
            window.rpwsDisconnectingView.Visibility = Visibility.Hidden;
            // The central panel is closed only when there is a call string and a panel is open; it
            // is saved in NeedsToRestoredCentralPanel so fadeOut can reopen it.
            if (!String.IsNullOrEmpty(ViewUtils.WPFWindow().CallString) && ViewUtils.WPFWindow().CentralPanel != null)
            {
                LogManager.Debug("DisconnectingView::fadeIn Will close central panel");
                ViewUtils.WPFWindow().NeedsToRestoredCentralPanel = ViewUtils.WPFWindow().CentralPanel;
                ViewUtils.CloseCentralPanel();
            }

            this.Visibility = Visibility.Visible;
            AnimationUtils.ChangeOpacity(this,
                1,
                delegate(object o, EventArgs e3)
                {
                    // The dismiss countdown starts only after the fade-in completes, so the notice
                    // stays fully shown for about one timer tick before fading out.
                    if (dismissTimer != null)
                    {
                        dismissTimer.Start();
                    }
                },
                null,
                500,null);
            LogManager.DebugMethodExit();
        }

        private void dismissTimer_Tick(object sender, EventArgs e)
        {
            if (dismissTimer != null)
            {
                // Stopping first turns the repeating DispatcherTimer into a one-shot until the
                // next fadeIn restarts it.
                dismissTimer.Stop();
            }
            fadeOut();
        }

        private void fadeOut()
        {
            LogManager.DebugMethodEnter();
            AnimationUtils.ChangeOpacity(this,
                0,
                delegate(object o, EventArgs e3)
                {
					// If a call command is set and no joinRPWSCallAfterHangUp is pending, the
					// window exits instead of going back to idle.
					if (App.CallCommand != null && !ViewUtils.WPFWindow().joinRPWSCallAfterHangUp)
						ViewUtils.WPFWindow().ExitWPFWindow();
					else
					{
						this.Visibility = Visibility.Hidden;
						ViewModel.ConnectingInfo = null;

						// Once the view is hidden, the background of the active sidebar tab (ppcip
						// or cce) is shown again, but only when no central panel covers it.
						if(ViewUtils.WPFWindow().siderBar.MainPanel.activeBtn == ViewUtils.WPFWindow().siderBar.MainPanel._ppcipBtn)
						{
							if(ViewUtils.WPFWindow().CentralPanel == null)
							{
								LogManager.Debug("DisconnectingView::fadeOut Will show ppcip background");
								ViewUtils.WPFWindow().siderBar.MainPanel.ppcipBackground.ViewModel.IsPPCIPBackgroundVisible = true;
							}
						}
						else if(ViewUtils.WPFWindow().siderBar.MainPanel.activeBtn == ViewUtils.WPFWindow().siderBar.MainPanel._cceBtn)
						{
							if(ViewUtils.WPFWindow().CentralPanel == null && ViewUtils.WPFWindow().cceBackground != null)
							{
								LogManager.Debug("DisconnectingView::fadeOut Will show cce background");
								ViewUtils.WPFWindow().cceBackground.ViewModel.IsCCEBackgroundVisible = true;
							}
						}
					}
				},
                null,
                500, null);

            // Everything from here on runs during the fadeOut call itself, outside the completion
            // delegate. Idle counts as a finished call only when an Application exists and no call
            // command is set.
            if (currentCallStatus == CallStatus.disconnected || currentCallStatus == CallStatus.closed || (currentCallStatus == CallStatus.idle && Application.Current!=null && App.CallCommand == null))
            {
				LogManager.Debug("DisconnectingView::fadeOut run in here!!");
                // A stashed central panel wins; otherwise the camera restarts only when the window
                // is visible, not minimized, and neither the cce nor the ppcip background is
                // shown.
                if (ViewUtils.WPFWindow().NeedsToRestoredCentralPanel != null)
                {
                    LogManager.Debug("DisconnectingView::fadeOut will restored panel!!");
                    ViewUtils.ShowNeedsToRestoredCentralPanel();
                }
                else
                {
                    if (ViewUtils.WPFWindow().Visibility == System.Windows.Visibility.Visible)
                    {
                        if (ViewUtils.WPFWindow().WindowState != WindowState.Minimized)
                        {
                            if ((ViewUtils.WPFWindow().cceBackground == null ||
                                            ViewUtils.WPFWindow().cceBackground.IsVisible == false) &&
                                            (
                                            ViewUtils.WPFWindow().ppcipBackground == null ||
                                            ViewUtils.WPFWindow().ppcipBackground.IsVisible == false
                                            ))
                            {
                                ViewUtils.WPFWindow().RestartCamera();
                            }
                        }
                    }
                }
                // The main panel is not pushed over the scenario selection or licence panels, nor
                // shown while the licence view waits for the licence module's answer.
                if (!(ViewUtils.WPFWindow().CentralPanel is SelectScenarioView) && !(ViewUtils.WPFWindow().CentralPanel is Licence.LicencePanel)
                    && !ViewUtils.LicenceViewPending)
                {
                    LogManager.Debug("DisconnectingView::fadeOut will show main panel!!");
                    // The sidebar and main panel come back only for idle, and not after a
                    // kick-off; disconnected and closed skip this step.
                    if (currentCallStatus == CallStatus.idle && !ViewUtils.isFromKickedOff)
                    {
                        ViewUtils.ShowSidebar(true);
                        ViewUtils.ShowPanelInSideBar("MainPanel", true);
                    }
                }
            }

            // Runs for every status.
            ViewUtils.WPFWindow().ChangBackgroundToIncall(false);

            // Nav bar choice: kicked off gives (false, false); a licence panel or pending licence
            // view gives (false, true); otherwise (true, isShowSideBar). Any other status hides it
            // with (false, false) unless kicked off.
            if (currentCallStatus == CallStatus.disconnected || currentCallStatus == CallStatus.closed || currentCallStatus == CallStatus.idle)
            {
                LogManager.Debug("DisconnectingView::fadeOut ViewUtils.isFromKickedOff is {0}", ViewUtils.isFromKickedOff.ToString());
                if (ViewUtils.WPFWindow().CentralPanel != null)
                {
                    LogManager.Debug("DisconnectingView::fadeOut ViewUtils.WPFWindow().CentralPanel is {0}", ViewUtils.WPFWindow().CentralPanel.GetType().Name);
                }
                if (ViewUtils.isFromKickedOff)
                {
                    ViewUtils.ShowNavBar(false, false);
                }
                else
                {
                    UIElement uie = ViewUtils.WPFWindow().CentralPanel;
                    if (ViewUtils.WPFWindow() != null && (ViewUtils.WPFWindow().CentralPanel is View.Licence.LicencePanel || ViewUtils.LicenceViewPending))
                    {
                        ViewUtils.ShowNavBar(false, true);
                    }
                    else
                    {
                        if (ViewUtils.WPFWindow().isShowSideBar)
                        {
                            ViewUtils.ShowNavBar(true, true);
                        }
                        else
                        {
                            ViewUtils.ShowNavBar(true, false);
                        }
                    }
                }

            }
            else if (!ViewUtils.isFromKickedOff)
            {
                ViewUtils.ShowNavBar(false, false);
            }

            // isFromKickedOff is reset here, so it affects only the first fadeOut after it is set.
            ViewUtils.isFromKickedOff = false;
        }
        #endregion

        #region Properties
		/// <summary>
		/// Wraps the Canvas.Left attached property. The setter writes only when the value differs,
		/// though a NaN value always passes the check because NaN != NaN.
		/// </summary>
		public double X
        {
            get
            {
                return (double)GetValue(Canvas.LeftProperty);
            }
            set
            {
                Double d = (Double)GetValue(Canvas.LeftProperty);
                if (d != value)
                {
                    SetValue(Canvas.LeftProperty, value);
                }
            }

        }
        /// <summary>
        /// Same as X, for Canvas.Top.
        /// </summary>
        public double Y
        {
            get
            {
                return (double)GetValue(Canvas.TopProperty);
            }
            set
            {
                Double d = (Double)GetValue(Canvas.TopProperty);
                if (d != value)
                {
                    SetValue(Canvas.TopProperty, value);
                }
            }

        }
        #endregion

		public void ShowForEcsContent(string talkingDuration)
		{
			// Without a duration only the error text is shown; with one, a second line holds the
			// duration label, a space and the given duration.
			if (string.IsNullOrEmpty(talkingDuration))
				ViewModel.ConnectingInfo = StringUtils.GetString("RPD_ERRMSG_40005");
			else
				ViewModel.ConnectingInfo = StringUtils.GetString("RPD_ERRMSG_40005") + "\n" + StringUtils.GetString("RPD_DISCONNECT_DURATION") + " " + talkingDuration;
			// Uses the same fade-in and timed dismissal as a status change, so it does not need a
			// call status event.
			showDisconnectedInfo();
		}
    }
}
