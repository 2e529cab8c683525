/*
 * Drives the in-call toolbar: it shows mute, volume, statistics, full-screen and side-menu
 * controls and keeps them in step with the shared toolbar view model. The constructor sets the
 * view model as DataContext, resets video mute and styles code-built tooltips. The Loaded event
 * then subscribes to the view model's PropertyChanged, adds the microphone level meter and binds
 * the tooltip texts. Call-status changes arrive through that subscription and reset or start mute
 * state, timers, the mic meter, chat links and window size for each phase of a call. Video mute is
 * flipped on the view model and later written to the VIDEO_MUTE user preference on a worker
 * thread.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.Threading;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.View.PreviewWindow;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Toolbar provides controls to mute/unmute local audio, mute/unmute local
    /// video, adjust the volume of the remote audio, and hang up.
    /// </summary>
    public partial class TalkingViewToolbar : UserControl
    {
        /// <summary>
        /// Last status passed to updateUIForSessionChangeHandler; it is overwritten on every
        /// call-status change.
        /// </summary>
        private RealPresenceDesktop.Model.Call.CallStatus currentCallStatus = CallStatus.idle;
        /// <summary>
        /// The statistics window and its view exist only while the window is open; its Closed
        /// handler sets both back to null, so a null window means none is showing.
        /// </summary>
        private Window statisticsWin = null;
        private StatisticsView statistics = null;
        /// <summary>
        /// Tooltips are built in code and opened and closed by the MouseEnter and MouseLeave
        /// handlers below, not by WPF's automatic tooltip service.
        /// </summary>
        private ToolTip tooltipStastics = new ToolTip();
        private ToolTip tooltipVideo = new ToolTip();
        private ToolTip tooltipMic = new ToolTip();
        private ToolTip tooltipSpeaker = new ToolTip();
        private ToolTip tooltipVolume = new ToolTip();
        private ToolTip tooltipHangUp = new ToolTip();
        private ToolTip tooltipSystemSpeaker = new ToolTip();
        private ToolTip tooltipSystemMic = new ToolTip();
        private ToolTip tooltipMicAEC = new ToolTip();
        private ToolTip tooltipLocalView = new ToolTip();
        private ToolTip tooltipFullScreen = new ToolTip();
        private ToolTip tooltipMenu = new ToolTip();

        /// <summary>
        /// Created in the Loaded handler, not the constructor, so it is null until the control has
        /// loaded; code that touches it needs Loaded to have run first.
        /// </summary>
        private MicVolumeMeter micVolumeMeter;

        private delegate void updateUIForSessionChange(ICallSession callSession);

        public TalkingViewToolbar()
        {
            LogManager.Debug("TalkingViewToolbar::TalkingViewToolbar constructor enter");

            InitializeComponent();

            // doBinding must run before doInit, because resetVideoMute goes through the ViewModel
            // property, which stays null until doBinding stores the view model.
            doBinding();

            doInit();

            this.Loaded += TalkingViewToolbar_Loaded;

            // SetToolTipStyle copies fonts from statisticsButton, so it can only run after
            // InitializeComponent has created the named controls.
            SetToolTipStyle(tooltipStastics);
            tooltipStastics.Content = StringUtils.GetString("RPD_TOOLBAR_STATISTICS");
            tooltipStastics.PlacementTarget = statisticsButton;

            SetToolTipStyle(tooltipVolume);
            tooltipVolume.Content = StringUtils.GetString("RPD_TOOLBAR_ADJUSTVOLUME");
            tooltipVolume.PlacementTarget = volumeSlider;

            SetToolTipStyle(tooltipHangUp);
            tooltipHangUp.Content = StringUtils.GetString("RPD_TOOLBAR_TITLE_HangUp");
            tooltipHangUp.PlacementTarget = hangupButton;

            SetToolTipStyle(tooltipSystemSpeaker);
            tooltipSystemSpeaker.Content = StringUtils.GetString("RPD_TOOLBAR_MUTESYSTEMSPEAKER");

            SetToolTipStyle(tooltipMicAEC);
            tooltipMicAEC.Content = StringUtils.GetString("RPD_TOOLBAR_AEC");
            tooltipMicAEC.PlacementTarget = aecBadIndicator;

            // The local view, video, mic, speaker and full-screen tooltips get no fixed text here;
            // their Content is bound to view model properties in the Loaded handler, so the text
            // follows state changes.
            SetToolTipStyle(tooltipLocalView);
            tooltipLocalView.PlacementTarget = localviewHide;

            SetToolTipStyle(tooltipVideo);
            tooltipVideo.PlacementTarget = videoMute;

            SetToolTipStyle(tooltipMic);
            tooltipMic.PlacementTarget = micMute;

            SetToolTipStyle(tooltipSpeaker);

            SetToolTipStyle(tooltipFullScreen);
            tooltipFullScreen.PlacementTarget = FullScreenButton;

            SetToolTipStyle(tooltipMenu);
            tooltipMenu.Content = StringUtils.GetString("RPD_TOOLBAR_MENU");
            tooltipMenu.PlacementTarget = detailMenu;

            // Column widths are read from the XAML layout, so this also depends on
            // InitializeComponent having run.
            ConvertLayoutSizeForHighDPI();

            IsVisibleChanged += TalkingViewToolbar_IsVisibleChanged;

            LogManager.Debug("TalkingViewToolbar::TalkingViewToolbar constructor exit");
        }

        // set UI for tooltip
        private void SetToolTipStyle(ToolTip tip)
        {
            // Each tooltip opens above its control, starts closed, and has StaysOpen set so it
            // stays up until a MouseLeave handler clears IsOpen.
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            tip.Style = FindResource("ToolTipStyle") as Style;
            tip.FontSize = statisticsButton.FontSize;
            tip.FontWeight = statisticsButton.FontWeight;
            tip.HasDropShadow = true;
            tip.IsOpen = false;
            tip.StaysOpen = true;
        }

        private void doInit()
        {
            resetVideoMute();
        }

        private void doBinding()
        {
            // The same view model instance becomes the DataContext for XAML bindings and the
            // cached _viewmodel that the ViewModel property returns.
            TalkingViewToolbarViewModel viewModel = TalkingViewToolbarViewModel.SharedInstance();
            this.DataContext = viewModel;
            _viewmodel = viewModel;
        }

        private void TalkingViewToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("TalkingViewToolbar::TalkingViewToolbar_Loaded enter");

            // Subscribing here rather than in the constructor means call-status and mic-mute
            // changes are only handled once the control is loaded and the meter below exists.
            registerEvents();
            // The volume slider works on a 0 to 100 scale.
            volumeSlider.Minimum = 0;
            volumeSlider.Maximum = 100;

            micVolumeMeter = new MicVolumeMeter();
            // The meter shares micGrid with the mic-mute button; hiding the button makes the meter
            // the default view until hover or mute swaps them.
            micGrid.Children.Add(micVolumeMeter);
            micMute.Visibility = Visibility.Hidden;

            // Each tooltip Content is bound by property name, so the view model must raise
            // PropertyChanged with exactly these names for the text to refresh.
            Binding myBindingLocalView = new Binding("LocalViewTooltip");
            myBindingLocalView.Mode = BindingMode.TwoWay;
            myBindingLocalView.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipLocalView.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, myBindingLocalView);

            Binding myBindingVideo = new Binding("VideoTooltip");
            myBindingVideo.Mode = BindingMode.TwoWay;
            myBindingVideo.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipVideo.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, myBindingVideo);

            Binding myBindingMic = new Binding("MicTooltip");
            myBindingMic.Mode = BindingMode.TwoWay;
            myBindingMic.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipMic.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, myBindingMic);

            Binding myBindingSpeaker = new Binding("SpeakerTooltip");
            myBindingSpeaker.Mode = BindingMode.TwoWay;
            myBindingSpeaker.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipSpeaker.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, myBindingSpeaker);

            Binding myBindingFullScreen = new Binding("FullScreenTooltip");
            myBindingFullScreen.Mode = BindingMode.TwoWay;
            myBindingFullScreen.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipFullScreen.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, myBindingFullScreen);

            LogManager.Debug("TalkingViewToolbar::TalkingViewToolbar_Loaded exit");
        }

        private void registerEvents()
        {
            LogManager.Debug("TalkingViewToolbar::registerEvents enter");
            // The DataContext is cast back to the view model type; if the cast fails, no
            // PropertyChanged handler is attached and the toolbar ignores call-status changes.
            TalkingViewToolbarViewModel viewModel = this.DataContext as TalkingViewToolbarViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
            }
            LogManager.Debug("TalkingViewToolbar::registerEvents exit");
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only two view model properties matter here; every other PropertyChanged notification
            // falls through the switch unhandled.
            switch (e.PropertyName)
            {
                case "CallStatus":
                    LogManager.Debug("Call updateUIForSessionChangeHandler...");
                    updateUIForSessionChangeHandler(ViewModel.CallStatus);
                    break;

                case "IsMicMute":
                    if (ViewModel.IsMicMute == false)
                    {
                        // Because && binds tighter than ||, this reads as "no sessions, or the
                        // first session is neither connected, ringing nor dial-pending". Example:
                        // one session in connected state gives false, so the unmuted branch runs
                        // and the meter restarts.
                        bool shouldStopCallMuteLabelBlink = ModuleContext.Instance.CallManager.callSessions.Count == 0 ||
                                ModuleContext.Instance.CallManager.callSessions[0].callStatus != CallStatus.connected &&
                                ModuleContext.Instance.CallManager.callSessions[0].callStatus != CallStatus.ringing &&
                                ModuleContext.Instance.CallManager.callSessions[0].callStatus != CallStatus.dialPending;

                        if (shouldStopCallMuteLabelBlink == false)
                        {
                            // While the mouse is over micGrid the hover handlers own the button
                            // and meter visibility; micGrid_MouseLeave sets them from IsMicMute
                            // when the pointer leaves.
                            if (micGrid.IsMouseOver == false)
                            {
                                micMute.Visibility = Visibility.Hidden;
                                micVolumeMeter.Visibility = Visibility.Visible;
                            }
                            startMicVolumeMeter();
                        }
                    }
                    else
                    {
                        // Mirror of the unmute test: the mute button is shown and the meter
                        // stopped only when the first session is connected, ringing or
                        // dial-pending.
                        if (ModuleContext.Instance.CallManager.callSessions.Count > 0 &&
                                (ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.connected ||
                                ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.ringing ||
                                ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.dialPending))
                        {
                            if (micGrid.IsMouseOver == false)
                            {
                                micMute.Visibility = Visibility.Visible;
                                micVolumeMeter.Visibility = Visibility.Hidden;
                            }
                            stopMicVolumeMeter();
                        }
                    }
                    break;
            }
        }

        private void resetTalkingToolbarStatus()
        {
            LogManager.Debug("TalkingViewToolbar::resetTalkingToolbarStatus enter");
            
            // reset fullscreen status
            ViewUtils.SetVideoLayout(ViewUtils.WPFWindow().IsOriginalFullScreen);

            LogManager.Debug("TalkingViewToolbar::resetTalkingToolbarStatus exit");
        }

        private void SyncMicMuteByUIStatus()
        {
            LogManager.DebugMethodEnter();

            // Pushes the UI's mic-mute state into the call through the view model, used when a
            // call connects without an auto audio mute.
            ViewModel.ResetMicMute();

            LogManager.DebugMethodExit();
        }

        private void resetAECBtnVisibility()
        {
            LogManager.Debug("Reset AECBtnVisibility: enter...");

            ViewModel.ResetAECBtnVisibility();
            
            LogManager.Debug("Reset AECBtnVisibility: exit...");
        }

        private void resetVideoMute()
        {
            // Clears the view model flag first, then writes "false" to the VIDEO_MUTE preference
            // with notification, so the stored preference matches the reset button.
            ViewModel.IsVideoMute = false;

            PreferenceItem preferenceItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.VIDEO_MUTE);
            string value = "false";
            preferenceItem.ChangeValueAndNotify(value, null);
        }

        private void resetLocalVideoHide()
        {
            ViewModel.IsLocalViewHide = false;
        }

        private void updateUIForSessionChangeHandler(CallStatus callStatus)
        {
            LogManager.Debug("TalkingViewToolbar::updateUIForSessionChangeHandler enter. \n callStatus={0}", callStatus.ToString());
            // Each status handled below is one phase of a call's life; statuses not listed leave
            // the toolbar unchanged apart from this stored value.
            currentCallStatus = callStatus;
            WPFWindow topView = ViewUtils.WPFWindow();

            switch (callStatus)
            {
                case CallStatus.dialPending:
                case CallStatus.ringing:
                    // The picture-in-picture view is switched on only for calls whose rate is
                    // above 64; at 64 or below nothing changes in these states.
                    if (ViewModel.CurrentCallSession.callRate > 64)
                        ViewUtils.togglePIP(true);
                    break;
                case CallStatus.connected:
                    // The chat link is backed up on connect and restored in the closed case below.
                    ModuleContext.Instance.ChatManager.BackUpJIDAndIndicatorOutofCall();
                    // if auto mute was requested perform it now if call connects (the auto-answer
                    // mutes for an answered call, the mutes for placed calls for a placed one)
                    if (topView.IsAutoAnswerVideoMute || topView.IsDialInVideoMute)
                        ViewModel.IsVideoMute = true;

                    // The audio mute goes straight to the media session of the first call
                    // session and skips SyncMicMuteByUIStatus, so the microphone state is not
                    // synced from the UI in that case.
                    if (topView.IsAutoAnswerAudioMute || topView.IsDialInAudioMute)
                        ModuleContext.Instance.CallManager.callSessions[0].mediaSession.MuteCall(true);
                    else
                    {
                        LogManager.Debug("Call connected, sync MicMute status.");
                        SyncMicMuteByUIStatus();
                    }

                    // The duration timer started here is stopped and its label set back to zeros
                    // in the disconnected case.
                    ViewModel.startCallDuringTimer();

                    startMicVolumeMeter();
                    break;
                case CallStatus.disconnected:
                    LogManager.Debug("CallStatus.disconnected: Hide statisticsView, and call resetTalkingToolbarStatus.");
                    // Disconnect resets layout, video mute, mic mute, local view,
                    // echo-cancellation button and timer, but leaves the mic meter and window size
                    // to the closed case.
                    resetTalkingToolbarStatus();

                    // reset video button to enable state.
                    resetVideoMute();

                    // The microphone is unmuted as part of the disconnect reset (the command
                    // inverts its argument), before the timer stops and the duration label goes
                    // back to zeros.
                    ViewModel.MicMute.Execute(true);

                    resetLocalVideoHide();
                    resetAECBtnVisibility();

                    ViewModel.stopCallDuringTimer();
                    ViewModel.DuringTime = "00:00:00";

                    // The flag is true between a disconnect and the following close; the closed
                    // case sets it back to false.
                    if (!isExecutedAtTheEndOfCall)
                    {
                        isExecutedAtTheEndOfCall = true;
                    }

                    break;
                case CallStatus.closed:  // call window closed
                    LogManager.Debug("TalkingViewToolbar::updateUIForSessionChangeHandler->> CallStatus.closed: ");

                    // Restores what BackUpJIDAndIndicatorOutofCall saved when the call connected.
                    ModuleContext.Instance.ChatManager.RecoverJIDAndIndicatorOutofCall();

                    if (isExecutedAtTheEndOfCall)
                    {
                        isExecutedAtTheEndOfCall = false;
                    }

                    // Reset TalkingView Mute Mode
                    micMute.Visibility = Visibility.Hidden;
                    micVolumeMeter.Visibility = Visibility.Visible;
                    stopMicVolumeMeter();

                    // Force Resize TalkingView
                    if (topView.Immersed)
                    {
                        // The toolbar's own height is taken off the stored window height before
                        // leaving immersive mode. Example: WinHeight 700 with a toolbar Height of
                        // 60 gives 640.
                        topView.WinHeight = topView.WinHeight - Height;
                        ViewUtils.ToggleImmersed();
                    }

                    // Clears the link to a chat that started this call, so the next call is not
                    // treated as started from chat.
                    ModuleContext.Instance.ChatManager.IsCallFromChat = false;
                    ModuleContext.Instance.ChatManager.CallChatorJID = "";

                    break;
            }
            LogManager.Debug("TalkingViewToolbar::updateUIForSessionChangeHandler exit");
        }

        private void preferenceItem_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            // Forwards preference changes to the shared VideoMute command; changePreferenceItem
            // attaches this handler.
            RPDCommandManager.Instance.VideoMute.TriggerPreferenceItemChangedEvent(sender, e);
        }

        #region DataContext for data bindings
        /// <summary>
        /// Returns the view model stored by doBinding; null until the constructor has called it.
        /// </summary>
        public TalkingViewToolbarViewModel ViewModel
        {
            get
            {
                return _viewmodel;
            }
        }

        /// <summary>
        /// Reads and writes the Canvas.Left attached property, which only affects layout when the
        /// toolbar sits in a Canvas; unset, it reads as NaN.
        /// </summary>
        public double X
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double Y
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }
        #endregion

        #region Event Handlers
        private void StasticsButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipStastics.IsOpen = true;
        }

        private void StatisticsButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipStastics.IsOpen = false;
        }

        private void volumeSlider_MouseEnter(object sender, RoutedEventArgs e)
        {
            // The tooltip text is picked on each hover, so it shows the system-speaker-muted
            // message while audio output is muted and the volume hint otherwise.
            if (ViewModel.AudioOutputMuted)
                tooltipVolume.Content = StringUtils.GetString("RPD_TOOLBAR_MUTESYSTEMSPEAKER");
            else
                tooltipVolume.Content = StringUtils.GetString("RPD_TOOLBAR_ADJUSTVOLUME");
            tooltipVolume.IsOpen = true;
        }

        private void volumeSlider_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipVolume.IsOpen = false;
        }

        private void hangupButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipHangUp.IsOpen = true;
        }

        private void hangupButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipHangUp.IsOpen = false;
        }

        private void videoMute_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipVideo.IsOpen = true;
        }

        private void videoMute_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipVideo.IsOpen = false;
        }

        private void localviewHide_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipLocalView.IsOpen = true;
        }

        private void localviewHide_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipLocalView.IsOpen = false;
        }

        private void micMuteIndicator_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipSystemMic.IsOpen = true;
        }

        private void aecBadIndicator_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipMicAEC.IsOpen = true;
        }

        private void aecBadIndicator_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipMicAEC.IsOpen = false;
        }

        private void micMuteIndicator_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipSystemMic.IsOpen = false;
        }

        private void volumeMuteIndicator_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipSystemSpeaker.IsOpen = true;
        }

        private void volumeMuteIndicator_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipSystemSpeaker.IsOpen = false;
        }

        private void statisticsButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one statistics window exists at a time: the first click creates it, and later
            // clicks bring the open one to the front.
            if (statisticsWin == null)
            {
                statistics = new StatisticsView(ViewUtils.WPFWindow().talkingtoolbar.ViewModel);
                statisticsWin = new Window();
                statisticsWin.Width = 800;
                statisticsWin.Height = 600;
                statisticsWin.ShowInTaskbar = false;
                statisticsWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                statisticsWin.Content = statistics;
                // Clearing both fields on close lets the next click build a fresh window and view.
                statisticsWin.Closed += new EventHandler((object o, EventArgs e3) => { statisticsWin = null; statistics = null; });
                statisticsWin.Show();
            }
            else
            {
                statisticsWin.Activate();
            }
            // The handler closes the statistics window when the call status turns disconnected;
            // Close raises Closed, which clears the fields.
            ViewUtils.WPFWindow().talkingtoolbar.ViewModel.PropertyChanged += new PropertyChangedEventHandler((object o, PropertyChangedEventArgs e3) =>
            {
                if (e3.PropertyName == "CallStatus")
                {
                    if (ViewUtils.WPFWindow().talkingtoolbar.ViewModel.CallStatus == CallStatus.disconnected)
                    {
                        if (statisticsWin != null) statisticsWin.Close();
                    }
                }
            });
        }

        /// <summary>
        /// Hovering always shows the mute button in place of the meter so it can be clicked; the
        /// tooltip opens only when the button is enabled.
        /// </summary>
        private void micGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            micMute.Visibility = Visibility.Visible;
            micVolumeMeter.Visibility = Visibility.Hidden;
            if (micMute.IsEnabled)
                tooltipMic.IsOpen = true;
        }

        private void micGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // On leave the pair is set from the mute flag: muted shows the button, unmuted shows
            // the live meter.
            if (ViewModel.IsMicMute)
            {
                micMute.Visibility = Visibility.Visible;
                micVolumeMeter.Visibility = Visibility.Hidden;
            }
            else
            {
                micMute.Visibility = Visibility.Hidden;
                micVolumeMeter.Visibility = Visibility.Visible;
            }

            tooltipMic.IsOpen = false;
        }

        private void volumeTuner_MouseEnter(object sender, MouseEventArgs e)
        {
            tooltipSpeaker.IsOpen = true;
        }

        private void volumeTuner_MouseLeave(object sender, MouseEventArgs e)
        {
            tooltipSpeaker.IsOpen = false;
        }

        private void FullScreenButton_MouseEnter(object sender, MouseEventArgs e)
        {
            tooltipFullScreen.IsOpen = true;
        }

        private void FullScreenButton_MouseLeave(object sender, MouseEventArgs e)
        {
            tooltipFullScreen.IsOpen = false;
        }


        /// <summary>
        /// Needs the Loaded handler to have created micVolumeMeter; the check only guards against a
        /// meter without a view model.
        /// </summary>
        public void startMicVolumeMeter()
        {
            if (micVolumeMeter.ViewModel != null)
                micVolumeMeter.ViewModel.Start();
        }

        public void stopMicVolumeMeter()
        {
            if (micVolumeMeter.ViewModel != null)
                micVolumeMeter.ViewModel.Stop();
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // The property notice is raised by hand after toggling, so bindings to IsFullScreen,
            // such as the full-screen tooltip, refresh.
            ViewUtils.ToggleImmersed();
            ViewModel.notifyPropertyChanged("IsFullScreen");
        }

        #endregion

        /// <summary>
        /// Writes the preference only when video is muted; unmuting leaves VIDEO_MUTE unchanged
        /// here.
        /// </summary>
        public void ExecuteVideoMuteAction()
        {
            if (ViewModel.IsVideoMute)
            {
                // The preference change runs on a new thread only when video is muted. Each run
                // keeps a single PreferenceItemChanged handler attached, so repeated mutes do not
                // add more.
                Thread StartThread = new Thread(changePreferenceItem);
                StartThread.Start();
            }
        }

        public void PendingVideoMuteAction()
        {
            // Flips the mute flag without touching the preference; ExecuteVideoMuteAction writes
            // it.
            ViewModel.IsVideoMute = !ViewModel.IsVideoMute;
        }

        private void changePreferenceItem()
        {
            PreferenceItem preferenceItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.VIDEO_MUTE);
            // The flag is read when the worker thread runs, so it reflects the state at that
            // moment, not when the thread was started.
            string value = ViewModel.IsVideoMute ? "true" : "false"; 
            preferenceItem.PreferenceItemChanged -= new EventHandler<PreferenceValueChangedEventArgs>(preferenceItem_PreferenceItemChanged);
            preferenceItem.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(preferenceItem_PreferenceItemChanged);
            preferenceItem.ChangeValueAndNotify(value, null);
            LogManager.Debug("mute video executed.");
        }

        /// <summary>
        /// Opening the menu shows the side toolbar and in-call side view only if the sidebar is
        /// hidden; when it is already visible, nothing happens.
        /// </summary>
        private void detailMenu_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewUtils.IsSiderbarVisible() == false)
            {
                if (ViewUtils.WPFWindow().sideViewToolbar.IsVisible == false)
                {
                    ViewUtils.WPFWindow().sideViewToolbar.Visibility = Visibility.Visible;
                }

                ViewUtils.ShowInCallSideView(true, false);
                // The content, preview and badge steps below run only when a call command is set.
                if (App.CallCommand != null)
                {
                    if ((ViewUtils._isReceivingContent) &&
                        ViewUtils._RpwsWebViewType != ViewUtils.RpwsWebViewType.UnKnown)
                    {
                        ViewUtils.ShowSidebarInWebview();
                    }

                    // A maximized preview window is put back to its normal state when the sidebar
                    // opens.
                    if (ViewUtils.IsECSPreviewWindowVisible() &&
                        ViewUtils._ecsPreviewWindow.CurrentWindowState == ECSPreviewWindowState.Maximized)
                    {
                        ViewUtils._ecsPreviewWindow.ResetWindowToNormalState();
                    }

                    WPFWindow topView = ViewUtils.WPFWindow();

                    // Opening the sidebar on group chats clears the chat badge on both toolbars;
                    // on participants it clears the call message and presentation badges.
                    if (ViewUtils._RpwsWebViewType == ViewUtils.RpwsWebViewType.GroupChats)
                    {
                        topView.talkingtoolbar.ViewModel.RPWSChatMessage = false;
                        topView.sideViewToolbar.ViewModel.RPWSChatMessage = false;
                    }
                    else if (ViewUtils._RpwsWebViewType == ViewUtils.RpwsWebViewType.Participants)
                    {
                        topView.talkingtoolbar.ViewModel.RPWSCallMessage = "";
                        topView.talkingtoolbar.ViewModel.RPWSPresentationRightMessage = false;
                        topView.sideViewToolbar.ViewModel.RPWSPresentationRightMessage = false;
                    }
                }
            }
        }

        /// <summary>
        /// Closing the menu hides the in-call side view and, while content is being received from a
        /// known web view type, calls ShowRpwsSidebar with 0.
        /// </summary>
        private void detailMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ViewUtils.IsSiderbarVisible() == true)
            {
                ViewUtils.ShowInCallSideView(false, false);
                if ((ViewUtils._isReceivingContent) &&
                    ViewUtils._RpwsWebViewType != ViewUtils.RpwsWebViewType.UnKnown)
                {
                    ViewUtils.ShowRpwsSidebar(0);
                }
            }
        }

        private void ConvertLayoutSizeForHighDPI()
        {
            //this means there is a scale
            if (ViewUtils.CurrentDPI > 110)
            {
                // Above 110 DPI, columns 0 and 2 are scaled down by 1.25. Example: a 50-unit
                // column becomes 40.
                LayoutRoot.ColumnDefinitions[0].Width = new GridLength(LayoutRoot.ColumnDefinitions[0].Width.Value / 1.25);
                LayoutRoot.ColumnDefinitions[2].Width = new GridLength(LayoutRoot.ColumnDefinitions[2].Width.Value / 1.25);
            }
        }

        private void detailMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            tooltipMenu.IsOpen = true;
        }

        private void detailMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            tooltipMenu.IsOpen = false;
        }

        /// <summary>
        /// When the toolbar hides while the menu is checked and the window's call is not connected,
        /// unchecking the menu runs detailMenu_Unchecked and closes the side view.
        /// </summary>
        private void TalkingViewToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible == false && detailMenu.IsChecked == true && (ViewUtils.WPFWindow().CallStatus != CallStatus.connected))
            {
                detailMenu.IsChecked = false;
            }
        }
        
        #region DataContext for data bindings
        private TalkingViewToolbarViewModel _viewmodel = null;
        /// <summary>
        /// Set true on disconnect and false on close; both writes are in
        /// updateUIForSessionChangeHandler.
        /// </summary>
        private bool isExecutedAtTheEndOfCall = false;
        #endregion

        private void warningIndicator_MouseEnter(object sender, MouseEventArgs e)
        {
            tooltipMenu.IsOpen = true;
        }

        private void warningIndicator_MouseLeave(object sender, MouseEventArgs e)
        {
            tooltipMenu.IsOpen = false;
        }

        private void hideWarningIndicator()
        {
            // The indicator lives inside detailMenu's control template, so it must be found by
            // name in that template; if it is missing, the method returns without change.
            Image warningIndicator = detailMenu.Template.FindName("warningIndicator", detailMenu) as Image;

            if (warningIndicator == null)
                return;

            else if (_viewmodel != null)
            {
                // The indicator is hidden when either BFCP is not connected or negotiation did not
                // succeed; when both are true, its visibility is left as it is.
                if (_viewmodel.BFCPConnected == false || _viewmodel.NegotiatedSucceed == false)
                {
                    warningIndicator.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
