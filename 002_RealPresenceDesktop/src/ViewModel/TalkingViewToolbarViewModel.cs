/*
 * Keeps one toolbar state that mirrors the first call session's media state and sends toolbar
 * changes back through the shared commands. On creation it reads the stored camera choice and the
 * system speaker mute, then subscribes to device, speaker and preference events and to the media
 * events of the current session. When the session list changes, those media subscriptions move to
 * the new session. Public mute setters issue commands, while event handlers use the private
 * Set*State methods so a report from the call does not loop back into a command. A choice made
 * before the call connects is held and applied on connection, by onCallStatusChanged for the
 * camera and by ResetMicMute for the microphone.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// State shared by the in-call toolbar and the side toolbar: the call status and duration,
    /// the mute states of microphone, camera, self view and speaker with their tooltips, the
    /// content and web-call (RPWS) flags, and the commands behind the buttons. Mute states follow
    /// the first call session; a change made on the toolbar is passed to the call through the
    /// shared commands.
    /// </summary>
    public class TalkingViewToolbarViewModel : CallSessionViewModelBase
    {
        /// <summary>
        /// Guards creation of singleVM in SharedInstance.
        /// </summary>
        private static readonly object lockObj = new object();
        private static TalkingViewToolbarViewModel singleVM = null;

        private readonly IAvailableAvInputOutputRetriever _avRetriever;
        /// <summary>
        /// The session whose media events are subscribed; it is kept so those handlers can be
        /// removed from it after the session list has moved on.
        /// </summary>
        private ICallSession _watchedSession = null;

        private bool _isMicMute = false;
        private bool _isVideoMute = false;
        private bool _isLocalViewHide = false;
        private bool _isSendContent = false;
        private bool _audioOutputMuted = false;
        /// <summary>
        /// Result of the last echo-canceller report; combined with the call status in
        /// ResetAECBtnVisibility.
        /// </summary>
        private bool _aecBad = false;
        private Visibility _aecBtnVisibility = Visibility.Collapsed;
        private Visibility _uiVisibility = Visibility.Visible;
        private bool _bfcpConnected = false;
        private bool _negotiatedSucceed = false;

        private bool _isSupportRpwsContent = false;
        private bool _rpwsChatMessage = false;
        private string _rpwsCallMessage = string.Empty;
        private bool _rpwsPresentationRightMessage = false;
        private bool _rpwsAudioInputMuted = false;

        private bool _isChatViewVisible = false;
        private bool _isMusicViewVisible = false;
        private bool _isSettingInCallViewVisible = false;
        private bool _isDTMFViewVisible = false;
        private bool _isFECCViewVisible = false;
        private bool _isShareAppsViewVisible = false;

        private string _duringTime = "00:00:00";
        /// <summary>
        /// Null while no duration is being counted; startCallDuringTimer and stopCallDuringTimer
        /// test this to decide whether to create or dispose a timer.
        /// </summary>
        private Timer _callDuringTimer = null;
        private DateTime _callStartTime;
        /// <summary>
        /// Guards _callDuringTimer and _callStartTime, which the UI thread and the timer's
        /// thread-pool callback both touch.
        /// </summary>
        private readonly object _timerLock = new object();

        /// <summary>
        /// The three tooltips start with the texts for the unmuted state, matching the false start
        /// values of their flags.
        /// </summary>
        private string _micTooltip = StringUtils.GetString("RPD_TOOLBAR_MUTEMIC");
        private string _videoTooltip = StringUtils.GetString("RPD_TOOLBAR_CLOSEVIDEO");
        private string _localViewTooltip = StringUtils.GetString("RPD_TOOLBAR_HIDELOCALVIEW");

        /// <summary>
        /// The one instance both toolbars bind to.
        /// </summary>
        public static TalkingViewToolbarViewModel SharedInstance()
        {
            if (singleVM == null)
            {
                // The second null check inside the lock stops two threads that both saw null from
                // each building an instance.
                lock (lockObj)
                {
                    if (singleVM == null)
                    {
                        singleVM = new TalkingViewToolbarViewModel();
                    }
                }
            }
            return singleVM;
        }

        /// <summary>
        /// Protected, so outside code reaches the instance only through SharedInstance.
        /// </summary>
        protected TalkingViewToolbarViewModel()
        {
            // Goes through SetVideoMuteState rather than IsVideoMute, so the stored choice is
            // shown without executing the video-mute command; _isVideoMute is still false here, so
            // an unreadable preference leaves the camera shown as on.
            SetVideoMuteState(StoredVideoMute());

            // Must be assigned before registerEvents below, which subscribes to this retriever's
            // events.
            _avRetriever = ModuleContext.Instance.AvailableAvInputOutputRetriever;
            // Read once here; later changes arrive through AVMuteStatusChanged.
            _audioOutputMuted = _avRetriever.AudioOutputMuted;

            registerEvents();
        }

        #region Registration

        /// <summary>
        /// Each handler is removed before it is added, so calling this more than once leaves
        /// exactly one subscription per event.
        /// </summary>
        protected override void registerEvents()
        {
            _avRetriever.AVMuteStatusChanged -= avRetriever_AVMuteStatusChanged;
            _avRetriever.AVMuteStatusChanged += avRetriever_AVMuteStatusChanged;
            _avRetriever.AVAecStatusChanged -= avRetriever_AVAecStatusChanged;
            _avRetriever.AVAecStatusChanged += avRetriever_AVAecStatusChanged;

            MediaController.Instance().SpeakerMuteStatusChanged -= MediaController_SpeakerMuteStatusChanged;
            MediaController.Instance().SpeakerMuteStatusChanged += MediaController_SpeakerMuteStatusChanged;
            MediaController.Instance().SpeakerVolumeChanged -= MediaController_SpeakerVolumeChanged;
            MediaController.Instance().SpeakerVolumeChanged += MediaController_SpeakerVolumeChanged;

            // When the stored video-mute preference changes, from this toolbar or elsewhere, the
            // handler reloads IsVideoMute from it.
            RPDCommandVideoMute videoMuteCmd = RPDCommandManager.Instance.VideoMute;
            videoMuteCmd.PreferenceItemChanged -= videoMuteCmd_PreferenceItemChanged;
            videoMuteCmd.PreferenceItemChanged += videoMuteCmd_PreferenceItemChanged;

            base.registerEvents();
            // Runs after the base registration so the first session's media events are followed
            // from the start.
            WatchSession(CurrentCallSession);
        }

        protected override void callSessions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The watched session is switched before the base handler runs, so the media handlers
            // already point at the new first session.
            WatchSession(CurrentCallSession);
            base.callSessions_CollectionChanged(sender, e);
        }

        /// <summary>
        /// Follows the media events of the first call session.
        /// </summary>
        private void WatchSession(ICallSession session)
        {
            // Same session, or still none: nothing to resubscribe, and the shown state is left as
            // it is.
            if (_watchedSession == session)
            {
                return;
            }

            // The old session's handlers are removed first, so a session that has left the list
            // can no longer change the toolbar.
            if (_watchedSession != null && _watchedSession.mediaSession != null)
            {
                IMediaSession media = _watchedSession.mediaSession;
                media.CallMuteStatusChanged -= mediaSession_CallMuteStatusChanged;
                media.LocalViewHideStatusStatusChanged -= mediaSession_LocalViewHideStatusChanged;
                media.SendContentChanged -= mediaSession_SendContentChanged;
                media.CommandStatusChanged -= mediaSession_CommandStatusChanged;
            }

            _watchedSession = session;

            if (_watchedSession != null && _watchedSession.mediaSession != null)
            {
                IMediaSession media = _watchedSession.mediaSession;
                media.CallMuteStatusChanged += mediaSession_CallMuteStatusChanged;
                media.LocalViewHideStatusStatusChanged += mediaSession_LocalViewHideStatusChanged;
                media.SendContentChanged += mediaSession_SendContentChanged;
                media.CommandStatusChanged += mediaSession_CommandStatusChanged;

                // A call not yet connected keeps the microphone choice made on the toolbar;
                // ResetMicMute applies it once the call connects.
                if (_watchedSession.callStatus == CallStatus.connected)
                {
                    SetMicMuteState(media.IsMute);
                }
                // The self-view state is taken from the session whatever its call status.
                SetLocalViewHideState(media.IsLocalViewHide);
                // A new session's sending flag is provisional until the engine reports a content
                // status.
                IsSendContent = media.CurrentContentStatus != ContentStatus.CONTENT_STATUS_UNDEFINED && media.IsSendingContent;
            }
            else
            {
                // With no session or no media session nothing can be sent.
                IsSendContent = false;
            }
            // Recomputed on every switch, including a switch to no session, which sets both flags
            // to false.
            UpdateContentChannelState();
        }

        #endregion

        #region Model event handlers

        /// <summary>
        /// Reports from the call use SetMicMuteState, which updates the flag and tooltip without
        /// executing the mute command again.
        /// </summary>
        private void mediaSession_CallMuteStatusChanged(object sender, EventArgs e)
        {
            IMediaSession media = sender as IMediaSession;
            if (media != null)
            {
                SetMicMuteState(media.IsMute);
            }
        }

        private void mediaSession_LocalViewHideStatusChanged(object sender, EventArgs e)
        {
            IMediaSession media = sender as IMediaSession;
            if (media != null)
            {
                SetLocalViewHideState(media.IsLocalViewHide);
            }
        }

        private void mediaSession_SendContentChanged(object sender, EventArgs e)
        {
            IMediaSession media = sender as IMediaSession;
            if (media != null)
            {
                // Unlike WatchSession, this takes the flag as reported, since the event itself is
                // the engine's report.
                IsSendContent = media.IsSendingContent;
            }
        }

        /// <summary>
        /// Command status changes can move the content status, so both content flags are
        /// recomputed.
        /// </summary>
        private void mediaSession_CommandStatusChanged(object sender, EventArgs e)
        {
            UpdateContentChannelState();
        }

        /// <summary>
        /// Reloading through StoredVideoMute keeps the shown value when the new preference cannot
        /// be read.
        /// </summary>
        private void videoMuteCmd_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            SetVideoMuteState(StoredVideoMute());
        }

        /// <summary>
        /// The stored video-mute choice; the state shown now when none is stored or it is
        /// unreadable.
        /// </summary>
        private bool StoredVideoMute()
        {
            // The current _isVideoMute is passed as the default, so a missing or unreadable value
            // changes nothing.
            return ReadBool(ModuleContext.Instance.UserPreferenceRetriever, PreferenceKey.VIDEO_MUTE, _isVideoMute);
        }

        private void avRetriever_AVMuteStatusChanged(object sender, AVMuteStatusChangedEventArgs e)
        {
            // Every device report except the microphone updates AudioOutputMuted; the microphone
            // state is taken from the call session instead.
            if (e.Device != SystemMuteDevice.MUTE_DEV_AUDIO_IN)
            {
                AudioOutputMuted = e.Muted;
            }
        }

        /// <summary>
        /// Any status other than OK means the echo canceller works badly; the indicator shows it
        /// during a connected call.
        /// </summary>
        private void avRetriever_AVAecStatusChanged(object sender, AVAecStatusChangedEventArgs e)
        {
            _aecBad = e.Status != AECStatus.OK;
            ResetAECBtnVisibility();
        }

        private void MediaController_SpeakerMuteStatusChanged(object sender, EventArgs e)
        {
            // IsSpeakerMute and SpeakerTooltip are read from MediaController with no stored field,
            // so the change must be announced here for bindings to reread them.
            OnPropertyChanged("IsSpeakerMute");
            OnPropertyChanged("SpeakerTooltip");
        }

        private void MediaController_SpeakerVolumeChanged(object sender, EventArgs e)
        {
            // SpeakerVolume has no local field either; a volume change made outside the toolbar
            // reaches the bindings only through this notification.
            OnPropertyChanged("SpeakerVolume");
        }

        /// <summary>
        /// The content channel (BFCP) is up once the call reports a content status other than
        /// not available; the negotiation succeeded when the connected call carries video.
        /// </summary>
        private void UpdateContentChannelState()
        {
            // Works from the watched session, not CurrentCallSession, so it agrees with the
            // session whose events drive it.
            ICallSession session = _watchedSession;
            if (session == null || session.mediaSession == null)
            {
                BFCPConnected = false;
                NegotiatedSucceed = false;
                return;
            }

            ContentStatus contentStatus = session.mediaSession.CurrentContentStatus;
            // For example, NA or UNDEFINED gives false; any other status counts as a content
            // channel.
            BFCPConnected = contentStatus != ContentStatus.CONTENT_STATUS_NA && contentStatus != ContentStatus.CONTENT_STATUS_UNDEFINED;
            // For example, a connected audio-only call gives false, and so does a video call that
            // is still ringing.
            NegotiatedSucceed = session.callStatus == CallStatus.connected && !session.mediaSession.AudioOnlyFlag;
        }

        /// <summary>
        /// A camera choice made while the call was still ringing is applied once it connects.
        /// </summary>
        protected override void onCallStatusChanged(ICallSession session)
        {
            // The base handler runs first so the call status it records is in place before the
            // content flags and the camera are updated.
            base.onCallStatusChanged(session);
            UpdateContentChannelState();

            if (session.callStatus == CallStatus.connected)
            {
                // For example, if the preference says camera on but the user chose camera off
                // while ringing, IsVideoMute is true, so Execute(false) runs and the command
                // stores true; when the two already agree, no command runs.
                if (StoredVideoMute() != IsVideoMute && RPDCommandManager.Instance.VideoMute.CanExecute(null))
                {
                    // The command takes the current state and stores its inverse.
                    RPDCommandManager.Instance.VideoMute.Execute(!IsVideoMute);
                }
            }
        }

        /// <summary>
        /// On close the toolbar forgets the call: the web-call flags, the content state and the
        /// duration go back to their start values.
        /// </summary>
        protected override void resetViewModel()
        {
            // Stopping the timer before resetting DuringTime means the next startCallDuringTimer
            // counts from zero.
            base.resetViewModel();
            stopCallDuringTimer();
            DuringTime = "00:00:00";
            IsSendContent = false;
            RPWSChatMessage = false;
            RPWSCallMessage = string.Empty;
            RPWSPresentationRightMessage = false;
            RPWSAudioInputMuted = false;
            IsSupportRpwsContent = false;
            // Recomputed from the watched session, which is false for both flags once no session
            // remains.
            UpdateContentChannelState();
        }

        #endregion

        #region Methods called by the views

        /// <summary>
        /// Applies the microphone state shown on the toolbar to the call, for a mute chosen before
        /// the call connected.
        /// </summary>
        public void ResetMicMute()
        {
            // No session or no media session makes this do nothing; the toolbar keeps its choice.
            ICallSession session = CurrentCallSession;
            if (session != null && session.mediaSession != null && session.mediaSession.IsMute != IsMicMute)
            {
                LogManager.Debug("TalkingViewToolbarViewModel::ResetMicMute - MuteCall({0})", IsMicMute);
                // Calls the media session directly rather than the MicMute command, and only when
                // the call's state differs from the toolbar's.
                session.mediaSession.MuteCall(IsMicMute);
            }
        }

        /// <summary>
        /// The echo-canceller warning is shown only during a connected call with a bad report.
        /// </summary>
        public void ResetAECBtnVisibility()
        {
            // The check is repeated on each call, because a bad report that came in before the
            // call connected must not show the warning until this is called again.
            bool connected = CurrentCallSession != null && CurrentCallSession.callStatus == CallStatus.connected;
            AECBtnVisibility = (connected && _aecBad) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Counts the call's duration from now, updating DuringTime every second.
        /// </summary>
        public void startCallDuringTimer()
        {
            lock (_timerLock)
            {
                // A second start while the timer runs is ignored, so the count is not restarted.
                if (_callDuringTimer != null)
                {
                    return;
                }
                _callStartTime = DateTime.Now;
                DuringTime = "00:00:00";
                // The first tick comes one second after start, then one every second.
                _callDuringTimer = new Timer(OnCallDuringTimerTick, null, 1000, 1000);
            }
        }

        public void stopCallDuringTimer()
        {
            lock (_timerLock)
            {
                if (_callDuringTimer != null)
                {
                    // Disposing and clearing under the lock means a tick that takes the lock
                    // afterwards finds null and returns.
                    _callDuringTimer.Dispose();
                    _callDuringTimer = null;
                }
            }
        }

        private void OnCallDuringTimerTick(object state)
        {
            TimeSpan elapsed;
            lock (_timerLock)
            {
                // A tick queued just before stopCallDuringTimer disposed the timer sees null here
                // and leaves DuringTime alone.
                if (_callDuringTimer == null)
                {
                    return;
                }
                // Elapsed time is taken from the start time rather than counted per tick, so late
                // or skipped ticks do not add up to drift.
                elapsed = DateTime.Now - _callStartTime;
            }
            // Runs outside the lock on the timer's thread-pool thread, so the property change is
            // raised from that thread.
            DuringTime = FormatDuration(elapsed);
        }

        /// <summary>
        /// Hours, minutes and seconds with two digits each, for example 01:02:03.
        /// </summary>
        public static string FormatDuration(TimeSpan elapsed)
        {
            if (elapsed < TimeSpan.Zero)
            {
                // A negative span, as when the system clock is set back, is shown as 00:00:00.
                elapsed = TimeSpan.Zero;
            }
            // Hours come from TotalHours, so they keep growing past a day: 25 hours and 4 minutes
            // gives "25:04:00", and 100 hours gives "100:00:00" because 00 sets only a minimum
            // width.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
        }

        /// <summary>
        /// Lets a view announce a property whose value changed outside this view model, such as
        /// the window's full-screen state.
        /// </summary>
        public void notifyPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
            if (propertyName == "IsFullScreen")
            {
                // FullScreenTooltip is computed from IsFullScreen, so announcing one must announce
                // the other.
                OnPropertyChanged("FullScreenTooltip");
            }
        }

        /// <summary>
        /// Called when the side bar shows another panel: the side toolbar's buttons follow which
        /// panel is shown.
        /// </summary>
        public void SiderBar_PanelVisibilityChanged(object sender, EventArgs e)
        {
            // The chat button counts as open when any of the three chat panels is shown.
            IsChatViewVisible = ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.ChatView.ToString())
                || ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.ChatInputView.ToString())
                || ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.ChatSelectView.ToString());
            IsMusicViewVisible = ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.MusicView.ToString());
            IsSettingInCallViewVisible = ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.SettingInCallView.ToString());
            IsDTMFViewVisible = ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.SendDTMFView.ToString());
            IsFECCViewVisible = ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.SendFECCView.ToString());
            IsShareAppsViewVisible = ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.ShareAppsView.ToString());
        }

        #endregion

        #region Mute states

        /// <summary>
        /// The Set*State methods change only the flag and its tooltip, with no command; handlers
        /// for model events use them so a report does not turn into a new command.
        /// </summary>
        private void SetMicMuteState(bool value)
        {
            if (_isMicMute != value)
            {
                _isMicMute = value;
                // The tooltip names the action the button would take next: unmute when muted, mute
                // when not.
                MicTooltip = StringUtils.GetString(value ? "RPD_TOOLBAR_UNMUTEMIC" : "RPD_TOOLBAR_MUTEMIC");
                OnPropertyChanged("IsMicMute");
            }
        }

        private void SetVideoMuteState(bool value)
        {
            if (_isVideoMute != value)
            {
                _isVideoMute = value;
                VideoTooltip = StringUtils.GetString(value ? "RPD_TOOLBAR_OPENVIDEO" : "RPD_TOOLBAR_CLOSEVIDEO");
                OnPropertyChanged("IsVideoMute");
            }
        }

        private void SetLocalViewHideState(bool value)
        {
            if (_isLocalViewHide != value)
            {
                _isLocalViewHide = value;
                LocalViewTooltip = StringUtils.GetString(value ? "RPD_TOOLBAR_SHOWLOCALVIEW" : "RPD_TOOLBAR_HIDELOCALVIEW");
                OnPropertyChanged("IsLocalViewHide");
            }
        }

        /// <summary>
        /// A change made here mutes or unmutes the call when it can be muted; before that the
        /// choice is kept and applied by ResetMicMute once the call connects.
        /// </summary>
        public bool IsMicMute
        {
            get { return _isMicMute; }
            set
            {
                // Returning on an equal value stops a binding write-back of the same value from
                // reaching the command.
                if (_isMicMute == value)
                {
                    return;
                }
                SetMicMuteState(value);

                ICallSession session = CurrentCallSession;
                // The command runs only when the call's own state differs. For example, with the
                // toolbar set to true and the call unmuted, Execute(false) runs and the command
                // mutes the call.
                if (session != null && session.mediaSession != null && session.mediaSession.IsMute != value
                    && RPDCommandManager.Instance.MicMute.CanExecute(null))
                {
                    // The command takes the current state and inverts it.
                    RPDCommandManager.Instance.MicMute.Execute(!value);
                }
            }
        }

        /// <summary>
        /// A change made here during a connected call is stored in the video-mute preference,
        /// which stops or starts the camera; before the call connects the choice is only kept.
        /// </summary>
        public bool IsVideoMute
        {
            get { return _isVideoMute; }
            set
            {
                if (_isVideoMute == value)
                {
                    return;
                }
                // The flag and tooltip change at once, even when no command runs, so the choice
                // shows while the call is ringing.
                SetVideoMuteState(value);

                ICallSession session = CurrentCallSession;
                // Only a connected call sends the command; before that onCallStatusChanged
                // compares the choice with the stored preference when the call connects.
                if (session != null && session.callStatus == CallStatus.connected
                    && RPDCommandManager.Instance.VideoMute.CanExecute(null))
                {
                    // The command takes the current state and stores its inverse.
                    RPDCommandManager.Instance.VideoMute.Execute(!value);
                }
            }
        }

        /// <summary>
        /// Hides or shows the self view of a connected call.
        /// </summary>
        public bool IsLocalViewHide
        {
            get { return _isLocalViewHide; }
            set
            {
                if (_isLocalViewHide == value)
                {
                    return;
                }
                SetLocalViewHideState(value);

                // Unlike the microphone and camera, this is sent whenever the command can execute,
                // without looking at the session.
                if (RPDCommandManager.Instance.ShowPIP.CanExecute(null))
                {
                    // The command takes the wanted visibility of the self view.
                    RPDCommandManager.Instance.ShowPIP.Execute(!value);
                }
            }
        }

        /// <summary>
        /// Read-only here; the SpeakerMute command changes it, and the SpeakerMuteStatusChanged
        /// handler announces the change.
        /// </summary>
        public bool IsSpeakerMute
        {
            get { return MediaController.Instance().SpeakerMute; }
        }

        /// <summary>
        /// The speaker volume from 0 to 100.
        /// </summary>
        public int SpeakerVolume
        {
            get { return MediaController.Instance().SpeakerVolume; }
            set
            {
                // Writes straight through to MediaController; nothing is stored in this class.
                if (MediaController.Instance().SpeakerVolume != value)
                {
                    MediaController.Instance().SpeakerVolume = value;
                    OnPropertyChanged("SpeakerVolume");
                }
            }
        }

        /// <summary>
        /// The system mute of the speaker device.
        /// </summary>
        public bool AudioOutputMuted
        {
            get { return _audioOutputMuted; }
            set
            {
                if (_audioOutputMuted != value)
                {
                    _audioOutputMuted = value;
                    OnPropertyChanged("AudioOutputMuted");
                }
            }
        }

        public Visibility AECBtnVisibility
        {
            get { return _aecBtnVisibility; }
            set
            {
                if (_aecBtnVisibility != value)
                {
                    _aecBtnVisibility = value;
                    OnPropertyChanged("AECBtnVisibility");
                }
            }
        }

        #endregion

        #region Tooltips

        public string MicTooltip
        {
            get { return _micTooltip; }
            set
            {
                if (_micTooltip != value)
                {
                    _micTooltip = value;
                    OnPropertyChanged("MicTooltip");
                }
            }
        }

        public string VideoTooltip
        {
            get { return _videoTooltip; }
            set
            {
                if (_videoTooltip != value)
                {
                    _videoTooltip = value;
                    OnPropertyChanged("VideoTooltip");
                }
            }
        }

        public string LocalViewTooltip
        {
            get { return _localViewTooltip; }
            set
            {
                if (_localViewTooltip != value)
                {
                    _localViewTooltip = value;
                    OnPropertyChanged("LocalViewTooltip");
                }
            }
        }

        /// <summary>
        /// Follows the speaker state; the setter only takes the write-back of the toolbar's
        /// TwoWay binding.
        /// </summary>
        public string SpeakerTooltip
        {
            // The text names the next action: unmute when the speaker is muted, mute when it is
            // not.
            get { return StringUtils.GetString(IsSpeakerMute ? "RPD_TOOLBAR_UNMUTESPEAKER" : "RPD_TOOLBAR_MUTESPEAKER"); }
            set { }
        }

        /// <summary>
        /// Follows the full-screen state; the setter only takes the binding's write-back.
        /// </summary>
        public string FullScreenTooltip
        {
            // Uses IsFullScreen, which is false when no main window exists.
            get { return StringUtils.GetString(IsFullScreen ? "RPD_TOOLBAR_EXITFULLSCREEN" : "RPD_TOOLBAR_FULLSCREEN"); }
            set { }
        }

        #endregion

        #region Layout and content

        /// <summary>
        /// The main window's full-screen state.
        /// </summary>
        public bool IsFullScreen
        {
            get
            {
                // No window yet, or no longer one, counts as not full screen.
                View.WPFWindow window = ViewUtils.WPFWindow();
                return window != null && window.IsFullScreen;
            }
        }

        public Visibility UIVisibility
        {
            get { return _uiVisibility; }
            set
            {
                if (_uiVisibility != value)
                {
                    _uiVisibility = value;
                    OnPropertyChanged("UIVisibility");
                }
            }
        }

        /// <summary>
        /// Set from WatchSession, the SendContentChanged handler and resetViewModel; the public
        /// setter only stores the value and issues no command.
        /// </summary>
        public bool IsSendContent
        {
            get { return _isSendContent; }
            set
            {
                if (_isSendContent != value)
                {
                    _isSendContent = value;
                    OnPropertyChanged("IsSendContent");
                }
            }
        }

        public bool BFCPConnected
        {
            get { return _bfcpConnected; }
            // Private: only UpdateContentChannelState sets this flag and NegotiatedSucceed.
            private set
            {
                if (_bfcpConnected != value)
                {
                    _bfcpConnected = value;
                    OnPropertyChanged("BFCPConnected");
                }
            }
        }

        public bool NegotiatedSucceed
        {
            get { return _negotiatedSucceed; }
            private set
            {
                if (_negotiatedSucceed != value)
                {
                    _negotiatedSucceed = value;
                    OnPropertyChanged("NegotiatedSucceed");
                }
            }
        }

        #endregion

        #region Web call (RPWS)

        /// <summary>
        /// Whether the web meeting lets this client share content.
        /// </summary>
        public bool IsSupportRpwsContent
        {
            get { return _isSupportRpwsContent; }
            set
            {
                if (_isSupportRpwsContent != value)
                {
                    _isSupportRpwsContent = value;
                    OnPropertyChanged("IsSupportRpwsContent");
                }
            }
        }

        /// <summary>
        /// A group-chat message arrived that the user has not seen.
        /// </summary>
        public bool RPWSChatMessage
        {
            get { return _rpwsChatMessage; }
            set
            {
                if (_rpwsChatMessage != value)
                {
                    _rpwsChatMessage = value;
                    OnPropertyChanged("RPWSChatMessage");
                }
            }
        }

        /// <summary>
        /// The notice shown about the meeting, such as who has the presentation right.
        /// </summary>
        public string RPWSCallMessage
        {
            get { return _rpwsCallMessage; }
            set
            {
                if (_rpwsCallMessage != value)
                {
                    _rpwsCallMessage = value;
                    OnPropertyChanged("RPWSCallMessage");
                }
            }
        }

        public bool RPWSPresentationRightMessage
        {
            get { return _rpwsPresentationRightMessage; }
            set
            {
                if (_rpwsPresentationRightMessage != value)
                {
                    _rpwsPresentationRightMessage = value;
                    OnPropertyChanged("RPWSPresentationRightMessage");
                }
            }
        }

        /// <summary>
        /// The web meeting muted this participant's microphone.
        /// </summary>
        public bool RPWSAudioInputMuted
        {
            get { return _rpwsAudioInputMuted; }
            set
            {
                if (_rpwsAudioInputMuted != value)
                {
                    _rpwsAudioInputMuted = value;
                    OnPropertyChanged("RPWSAudioInputMuted");
                }
            }
        }

        #endregion

        #region Side bar panels

        public bool IsChatViewVisible
        {
            get { return _isChatViewVisible; }
            set
            {
                if (_isChatViewVisible != value)
                {
                    _isChatViewVisible = value;
                    OnPropertyChanged("IsChatViewVisible");
                }
            }
        }

        public bool IsMusicViewVisible
        {
            get { return _isMusicViewVisible; }
            set
            {
                if (_isMusicViewVisible != value)
                {
                    _isMusicViewVisible = value;
                    OnPropertyChanged("IsMusicViewVisible");
                }
            }
        }

        public bool IsSettingInCallViewVisible
        {
            get { return _isSettingInCallViewVisible; }
            set
            {
                if (_isSettingInCallViewVisible != value)
                {
                    _isSettingInCallViewVisible = value;
                    OnPropertyChanged("IsSettingInCallViewVisible");
                }
            }
        }

        public bool IsDTMFViewVisible
        {
            get { return _isDTMFViewVisible; }
            set
            {
                if (_isDTMFViewVisible != value)
                {
                    _isDTMFViewVisible = value;
                    OnPropertyChanged("IsDTMFViewVisible");
                }
            }
        }

        public bool IsFECCViewVisible
        {
            get { return _isFECCViewVisible; }
            set
            {
                if (_isFECCViewVisible != value)
                {
                    _isFECCViewVisible = value;
                    OnPropertyChanged("IsFECCViewVisible");
                }
            }
        }

        public bool IsShareAppsViewVisible
        {
            get { return _isShareAppsViewVisible; }
            set
            {
                if (_isShareAppsViewVisible != value)
                {
                    _isShareAppsViewVisible = value;
                    OnPropertyChanged("IsShareAppsViewVisible");
                }
            }
        }

        #endregion

        #region Call duration

        /// <summary>
        /// Written by the timer callback on a thread-pool thread, and set to 00:00:00 by
        /// startCallDuringTimer and resetViewModel.
        /// </summary>
        public string DuringTime
        {
            get { return _duringTime; }
            set
            {
                if (_duringTime != value)
                {
                    _duringTime = value;
                    OnPropertyChanged("DuringTime");
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The toolbar's buttons bind to the same command instances that the mute setters above
        /// execute, so both paths share one command state.
        /// </summary>
        public ICommand MicMute
        {
            get { return RPDCommandManager.Instance.MicMute; }
        }

        public ICommand SpeakerMute
        {
            get { return RPDCommandManager.Instance.SpeakerMute; }
        }

        public ICommand HangUp
        {
            get { return RPDCommandManager.Instance.HangUp; }
        }

        #endregion
    }
}
