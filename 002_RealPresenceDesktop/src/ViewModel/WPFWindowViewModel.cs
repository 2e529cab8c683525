using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.SoftwareUpdate;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// State of the main window: the panel shown in its centre, the call's layout (full screen,
    /// self view, preview) and which video pictures arrived, the bad-speaker notice and the
    /// software-update notice.
    /// </summary>
    public class WPFWindowViewModel : CallSessionViewModelBase
    {
        private const string PIP_VIDEO_STREAM = "pip_video";
        private const string REMOTE_PEOPLE_STREAM = "remote_people";
        private const string REMOTE_CONTENT_STREAM = "remote_content";

        private UIElement _centralPanel = null;
        private UIElement _needsToRestoredCentralPanel = null;
        private DispatcherTimer _autoDismissTimer = null;

        private bool _isShowPIP = false;
        private bool _isFullScreen = false;
        private bool _isOriginalFullScreen = false;
        private bool _inPreviewMode = false;
        private bool _audioOnly = false;
        private bool _isPipVideoArrived = false;
        private bool _isRemoteVideoArrived = false;
        private bool _isContentVideoArrived = false;
        private bool _isShowNoneUpdateNotify = false;
        private CallStatus _contentOnlyCallStatus = CallStatus.idle;

        /// <summary>
        /// The session whose media events are followed; the first one in the call manager.
        /// </summary>
        private ICallSession _watchedSession = null;

        public WPFWindowViewModel()
        {
            registerEvents();
        }

        #region Events

        /// <summary>
        /// Raised on the UI thread when the engine reports that the selected speaker does not
        /// play.
        /// </summary>
        public event EventHandler BadSpeakerNotifyReceived;

        #endregion

        #region Registration

        protected override void registerEvents()
        {
            ModuleContext.Instance.SoftUpdateManager.SoftwareUpdateNotify += SoftUpdateManager_SoftwareUpdateNotify;

            base.registerEvents();
        }

        /// <summary>
        /// Besides the call status, the first session's media events are followed so the window
        /// knows which pictures arrived and whether the call is audio only.
        /// </summary>
        protected override void callSessions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    ICallSession session = item as ICallSession;
                    if (session != null)
                    {
                        session.BadSpeakerNotifyRecieved += callSession_BadSpeakerNotifyRecieved;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    ICallSession session = item as ICallSession;
                    if (session != null)
                    {
                        session.BadSpeakerNotifyRecieved -= callSession_BadSpeakerNotifyRecieved;
                    }
                }
            }

            WatchSession(CurrentCallSession);

            base.callSessions_CollectionChanged(sender, e);
        }

        private void WatchSession(ICallSession session)
        {
            if (_watchedSession == session)
            {
                return;
            }

            if (_watchedSession != null && _watchedSession.mediaSession != null)
            {
                _watchedSession.mediaSession.streams.CollectionChanged -= streams_CollectionChanged;
                _watchedSession.mediaSession.AudioOnlyChanged -= mediaSession_AudioOnlyChanged;
            }

            _watchedSession = session;

            if (_watchedSession != null && _watchedSession.mediaSession != null)
            {
                _watchedSession.mediaSession.streams.CollectionChanged += streams_CollectionChanged;
                _watchedSession.mediaSession.AudioOnlyChanged += mediaSession_AudioOnlyChanged;
            }

            UpdateVideoArrival();
            UpdateAudioOnly();
        }

        #endregion

        #region Call handling

        /// <summary>
        /// At the start of a call the current full-screen state is kept so the call's end can put
        /// it back.
        /// </summary>
        protected override void onCallStatusChanged(ICallSession session)
        {
            CallStatus previous = CallStatus;
            CallStatus next = session.callStatus;

            if (previous == CallStatus.idle &&
                (next == CallStatus.dialPending || next == CallStatus.incomingCall || next == CallStatus.ringing))
            {
                IsOriginalFullScreen = IsFullScreen;
            }

            base.onCallStatusChanged(session);
        }

        /// <summary>
        /// Called when the call is closed: the call's pictures and flags are cleared.
        /// </summary>
        protected override void resetViewModel()
        {
            base.resetViewModel();
            ContentOnlyCallStatus = CallStatus.idle;
            WatchSession(CurrentCallSession);
        }

        private void streams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateVideoArrival();
        }

        private void mediaSession_AudioOnlyChanged(object sender, EventArgs e)
        {
            UpdateAudioOnly();
        }

        private void UpdateVideoArrival()
        {
            bool pip = false;
            bool remote = false;
            bool content = false;

            ICallSession session = _watchedSession;
            if (session != null && session.mediaSession != null)
            {
                foreach (VideoStream stream in session.mediaSession.streams)
                {
                    if (stream == null || stream.name == null)
                    {
                        continue;
                    }
                    if (stream.name == PIP_VIDEO_STREAM)
                    {
                        pip = true;
                    }
                    else if (stream.name == REMOTE_PEOPLE_STREAM)
                    {
                        remote = true;
                    }
                    else if (stream.name == REMOTE_CONTENT_STREAM)
                    {
                        content = true;
                    }
                }
            }

            IsPipVideoArrived = pip;
            IsRemoteVideoArrived = remote;
            IsContentVideoArrived = content;
        }

        private void UpdateAudioOnly()
        {
            ICallSession session = _watchedSession;
            AudioOnly = session != null && session.mediaSession != null && session.mediaSession.AudioOnlyFlag;
        }

        private void callSession_BadSpeakerNotifyRecieved(object sender, EventArgs e)
        {
            LogManager.Warn("WPFWindowViewModel::callSession_BadSpeakerNotifyRecieved - the speaker is reported bad");
            RunOnUIThread(() =>
            {
                EventHandler handler = BadSpeakerNotifyReceived;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }

        #endregion

        #region Software update

        /// <summary>
        /// The answer to an update check: a newer version is offered (or, when required,
        /// installed); when there is none, the user is told so only after asking from the menu.
        /// </summary>
        private void SoftUpdateManager_SoftwareUpdateNotify(object sender, SoftwareUpdateNotifyUIEventArgs e)
        {
            RunOnUIThread(() =>
            {
                bool userAsked = IsShowNoneUpdateNotify;
                IsShowNoneUpdateNotify = false;

                if (e == null || string.IsNullOrEmpty(e.Path))
                {
                    LogManager.Info("WPFWindowViewModel::SoftwareUpdateNotify - no update available");
                    if (userAsked)
                    {
                        CustomMessageBoxHelper.Show(StringUtils.GetString("RPD_UPDATE_NO_NEW_VERSION"),
                            StringUtils.GetString("RPD_MENU_CHECK_UPGRADE"), MessageBoxButton.OK);
                    }
                    return;
                }

                LogManager.Info("WPFWindowViewModel::SoftwareUpdateNotify - version {0} at {1}, required {2}", e.NewVersion, e.Path, e.IsRequired);
                if (e.IsRequired)
                {
                    CustomMessageBoxHelper.Show(string.Format(StringUtils.GetString("RPD_UPDATE_REQUIRED_MESSAGE"), e.NewVersion),
                        StringUtils.GetString("RPD_MENU_CHECK_UPGRADE"), MessageBoxButton.OK);
                    StartUpdateProcedure(e.Path);
                }
                else
                {
                    MessageBoxResult result = CustomMessageBoxHelper.Show(string.Format(StringUtils.GetString("RPD_UPDATE_AVAILABLE_MESSAGE"), e.NewVersion),
                        StringUtils.GetString("RPD_MENU_CHECK_UPGRADE"), MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        StartUpdateProcedure(e.Path);
                    }
                    else
                    {
                        ModuleContext.Instance.SoftUpdateManager.SendSoftwareUpdateStatus(SoftwareUpdateManager.SOFTWARE_UPDATE_STATUS_SKIP);
                    }
                }
            });
        }

        /// <summary>
        /// Downloads and starts the installer found at the given address. While the update window
        /// is open, incoming calls are declined.
        /// </summary>
        public void StartUpdateProcedure(string updateUrl)
        {
            LogManager.Info("WPFWindowViewModel::StartUpdateProcedure - {0}", updateUrl);
            if (string.IsNullOrEmpty(updateUrl))
            {
                LogManager.Error("WPFWindowViewModel::StartUpdateProcedure - no update address");
                return;
            }

            RunOnUIThread(() =>
            {
                isInUpdating = true;
                UpdateWindow updateWindow = new UpdateWindow(updateUrl);
                updateWindow.Closed += (s, args) => { isInUpdating = false; };
                updateWindow.Show();
            });
        }

        /// <summary>
        /// Set when the user asks for an update check, so an answer of "no update" is shown;
        /// cleared by the answer.
        /// </summary>
        public bool IsShowNoneUpdateNotify
        {
            get { return _isShowNoneUpdateNotify; }
            set
            {
                if (_isShowNoneUpdateNotify != value)
                {
                    _isShowNoneUpdateNotify = value;
                    OnPropertyChanged("IsShowNoneUpdateNotify");
                }
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// The panel shown over the video area; null when none is.
        /// </summary>
        public UIElement CentralPanel
        {
            get { return _centralPanel; }
            set
            {
                if (_centralPanel != value)
                {
                    _centralPanel = value;
                    OnPropertyChanged("CentralPanel");
                }
            }
        }

        /// <summary>
        /// The panel to show again once the call that hid it is over.
        /// </summary>
        public UIElement NeedsToRestoredCentralPanel
        {
            get { return _needsToRestoredCentralPanel; }
            set
            {
                if (_needsToRestoredCentralPanel != value)
                {
                    _needsToRestoredCentralPanel = value;
                    OnPropertyChanged("NeedsToRestoredCentralPanel");
                }
            }
        }

        /// <summary>
        /// One-shot timer after which the in-call controls hide; the window handles its Tick.
        /// </summary>
        public DispatcherTimer AutoDismissTimer
        {
            get
            {
                if (_autoDismissTimer == null)
                {
                    _autoDismissTimer = new DispatcherTimer();
                    _autoDismissTimer.Interval = TimeSpan.FromMilliseconds(3000d);
                    _autoDismissTimer.Tick += (s, e) => _autoDismissTimer.Stop();
                }
                return _autoDismissTimer;
            }
        }

        /// <summary>
        /// Starts the auto-dismiss countdown again from the given number of milliseconds.
        /// </summary>
        public void RestartAutoDismissTimer(double interval = 3000d)
        {
            DispatcherTimer timer = AutoDismissTimer;
            timer.Stop();
            timer.Interval = TimeSpan.FromMilliseconds(interval);
            timer.Start();
        }

        public bool IsShowPIP
        {
            get { return _isShowPIP; }
            set
            {
                if (_isShowPIP != value)
                {
                    _isShowPIP = value;
                    OnPropertyChanged("IsShowPIP");
                }
            }
        }

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                if (_isFullScreen != value)
                {
                    _isFullScreen = value;
                    OnPropertyChanged("IsFullScreen");
                }
            }
        }

        /// <summary>
        /// The full-screen state the window had when the current call started; the end of the
        /// call puts the window back into it.
        /// </summary>
        public bool IsOriginalFullScreen
        {
            get { return _isOriginalFullScreen; }
            set
            {
                if (_isOriginalFullScreen != value)
                {
                    _isOriginalFullScreen = value;
                    OnPropertyChanged("IsOriginalFullScreen");
                }
            }
        }

        /// <summary>
        /// True while the camera preview of the settings is shown.
        /// </summary>
        public bool InPreviewMode
        {
            get { return _inPreviewMode; }
            set
            {
                if (_inPreviewMode != value)
                {
                    _inPreviewMode = value;
                    OnPropertyChanged("InPreviewMode");
                }
            }
        }

        public bool AudioOnly
        {
            get { return _audioOnly; }
            private set
            {
                if (_audioOnly != value)
                {
                    _audioOnly = value;
                    OnPropertyChanged("AudioOnly");
                }
            }
        }

        public bool IsPipVideoArrived
        {
            get { return _isPipVideoArrived; }
            private set
            {
                if (_isPipVideoArrived != value)
                {
                    _isPipVideoArrived = value;
                    OnPropertyChanged("IsPipVideoArrived");
                }
            }
        }

        public bool IsRemoteVideoArrived
        {
            get { return _isRemoteVideoArrived; }
            private set
            {
                if (_isRemoteVideoArrived != value)
                {
                    _isRemoteVideoArrived = value;
                    OnPropertyChanged("IsRemoteVideoArrived");
                }
            }
        }

        public bool IsContentVideoArrived
        {
            get { return _isContentVideoArrived; }
            private set
            {
                if (_isContentVideoArrived != value)
                {
                    _isContentVideoArrived = value;
                    OnPropertyChanged("IsContentVideoArrived");
                }
            }
        }

        /// <summary>
        /// The state of a content-only web call, which has no call screen of its own.
        /// </summary>
        public CallStatus ContentOnlyCallStatus
        {
            get { return _contentOnlyCallStatus; }
            set
            {
                if (_contentOnlyCallStatus != value)
                {
                    _contentOnlyCallStatus = value;
                    OnPropertyChanged("ContentOnlyCallStatus");
                }
            }
        }

        #endregion
    }
}
