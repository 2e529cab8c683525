/*
 * Backs the in-call toolbar with bindable state: call status, content sharing, mic and video mute
 * with their tooltips, and the H.323 display name. Field initializers read the current state of
 * the first call session and of the smart-pairing content player. The constructor then loads the
 * video-mute preference and the display name before registerEvents subscribes to the session
 * collection, each session and its media session, the video-mute command and the content player.
 * From then on, handlers copy model state into properties whose setters raise PropertyChanged for
 * the bindings. UnRegisterEvents detaches the session, command and content-player handlers.
 */
using System;
using System.Windows.Input;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Specialized;

using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.ViewModel.PPCIP;
using M = RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.TalkingToolbar
{
    public class AppToolBarViewModel : ViewModelBase
    {
        #region Fields

        private string _h323DisplayName;
        private ISettingRetriever _preferenceManager;
        /// <summary>
        /// This shared instance is read in IsPPCIPPlaying and used for the content-player
        /// subscription.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        private CallStatus status = CallStatus.idle;
        private bool isApplicationContentClosed = false;

        /// <summary>
        /// Starts true if the content player is Playing or ContentCovered, or if a first call
        /// session exists and is sending content. The Count test keeps an empty collection from
        /// being indexed.
        /// </summary>
        private bool isSendContent = 
            SmartPairingUIManager.SharedInstance().SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.Playing ||
            SmartPairingUIManager.SharedInstance().SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.ContentCovered ||
            (ModuleContext.Instance.CallManager.callSessions.Count > 0 && ModuleContext.Instance.CallManager.callSessions[(int)M.Call.CallIndex.FIRSTCALL].mediaSession.IsSendingContent == true);
        private bool isVideoMute = false;
        /// <summary>
        /// With no call sessions the mic starts unmuted; otherwise it copies the first session's
        /// mute state. micTooltip starts with the mute text and changes only when IsMicMute is
        /// later set to a different value.
        /// </summary>
        private bool isMicMute = ModuleContext.Instance.CallManager.callSessions.Count == 0 ? false : ModuleContext.Instance.CallManager.callSessions[(int)M.Call.CallIndex.FIRSTCALL].mediaSession.IsMute;
        private bool isWhiteBoardVisiable = false;
        private bool _isPPCIPPlaying = false;
        /// <summary>
        /// This matches isVideoMute's initial false; the constructor's IsVideoMute assignment swaps
        /// the text when the stored preference is true.
        /// </summary>
        private string videoTooltip = StringUtils.GetString("RPD_TOOLBAR_CLOSEVIDEO");
        private string micTooltip = StringUtils.GetString("RPD_TOOLBAR_MUTEMIC");
        /// <summary>
        /// Reads the main window's toolbar mic control once, at construction, and gives false if
        /// that toolbar does not exist yet.
        /// </summary>
        private bool _audioInputEnabled = ViewUtils.WPFWindow().talkingtoolbar != null && ViewUtils.WPFWindow().talkingtoolbar.micMute.IsEnabled;
        private string hideConfTooltip = StringUtils.GetString("RPD_TOOLBAR_HIDECONFWINDOW");
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: registerEvents runs last because it reads _preferenceManager for the
        /// display-name preference item. The video-mute state comes from ModuleContext's
        /// UserPreferenceRetriever, not from val.
        /// </summary>
        public AppToolBarViewModel(ISettingRetriever val)
        {
            LogManager.Debug("AppToolBarViewModel::AppToolBarViewModel constructor enter");

            string isVideoMutestr = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.VIDEO_MUTE);

            // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding
            // whitespace. Any other stored text, or null, throws and ends construction.
            IsVideoMute = Boolean.Parse(isVideoMutestr);

            _preferenceManager = val;
            H323DisplayName = _preferenceManager.GetPreferenceValue(PreferenceKey.H323_DISPLAYNAME);
            registerEvents();
            LogManager.Debug("AppToolBarViewModel::AppToolBarViewModel constructor exit");
        }
        #endregion

        #region Private Methods

        // handler DisplayName PreferenceItemChanged
        private void DisplayNamePreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            // Re-reads the stored value instead of using the event args; the setter ignores an
            // unchanged name.
            H323DisplayName = _preferenceManager.GetPreferenceValue(PreferenceKey.H323_DISPLAYNAME);
        }

        /// <summary>
        /// register events from both model layer and view models.
        /// </summary>
        private void registerEvents()
        {
            // Remove-then-add is used throughout this method. Delegates to the same method on the
            // same instance compare equal, so -= drops any earlier subscription and repeated calls
            // leave exactly one handler.
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged -= new NotifyCollectionChangedEventHandler(onCallSessionCollectionChanged);
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged += new NotifyCollectionChangedEventHandler(onCallSessionCollectionChanged);
            #region CallSession and MediaSession events.
            // Sessions that exist at construction are hooked here; sessions added later are hooked
            // by onCallSessionCollectionChanged.
            if (ModuleContext.Instance.CallManager.callSessions != null && ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                LogManager.Debug(">>>>>>register event");
                foreach (ICallSession session in ModuleContext.Instance.CallManager.callSessions)
                {
                    //CallStatus Changed.
                    session.callStatusChanged -= new EventHandler(callSession_CallStatusChanged);
                    session.callStatusChanged += new EventHandler(callSession_CallStatusChanged);

                    session.mediaSession.SendContentChanged -= new EventHandler(mediaSession_SendContentChanged);
                    session.mediaSession.SendContentChanged += new EventHandler(mediaSession_SendContentChanged);

                    session.mediaSession.CallMuteStatusChanged -= new EventHandler(mediaSession_CallMuteStatusChanged);
                    session.mediaSession.CallMuteStatusChanged += new EventHandler(mediaSession_CallMuteStatusChanged);

                    session.mediaSession.AppContentFileChanged -= new EventHandler(mediaSession_AppContentFileChanged);
                    session.mediaSession.AppContentFileChanged += new EventHandler(mediaSession_AppContentFileChanged);
                }
            }

            #endregion
            #region VideoMute Command preference change event.
            // The cast assumes the shared VideoMute command is an RPDCommandVideoMute and throws
            // InvalidCastException otherwise.
            RPDCommandVideoMute videoMuteCmd = (RPDCommandVideoMute)VideoMute;
            videoMuteCmd.PreferenceItemChanged -= new EventHandler<PreferenceValueChangedEventArgs>(videoMuteCmd_PreferenceItemChanged);
            videoMuteCmd.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(videoMuteCmd_PreferenceItemChanged);
            #endregion
            #region DisplayName preference change event
            // Keeps H323DisplayName in step with later changes to the stored display-name
            // preference.
            this._preferenceManager.GetPreferenceItem(PreferenceKey.H323_DISPLAYNAME).PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(DisplayNamePreferenceItemChanged);
            #endregion
            smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= new EventHandler<PlayContentStatusChangedEventArgs>(PPCIP_PlayContentStatusChanged);
            smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged += new EventHandler<PlayContentStatusChangedEventArgs>(PPCIP_PlayContentStatusChanged);

        }
        private void PPCIP_PlayContentStatusChanged(object sender, PlayContentStatusChangedEventArgs e)
        {
            // Playing and ContentCovered both count as sending content; any other status clears
            // IsSendContent. This can override a value set by mediaSession_SendContentChanged,
            // because whichever event arrives last wins.
            if (e.PlayContentStatus == PlayContentStatus.Playing ||
                e.PlayContentStatus == PlayContentStatus.ContentCovered){
                    IsSendContent = true;
                }else{
                    IsSendContent = false;
                }
            // IsPPCIPPlaying has no setter, so this notification is raised by hand to make
            // bindings run its getter again.
            this.OnPropertyChanged("IsPPCIPPlaying");
        }


        /// <summary> 
        /// Unregister events from model layer and view models.
        /// </summary>
        public void UnRegisterEvents()
        {
            // Mirrors registerEvents. Removing a handler that was never added has no effect, so
            // calling this again does nothing further.
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged -= new NotifyCollectionChangedEventHandler(onCallSessionCollectionChanged);
            if (ModuleContext.Instance.CallManager.callSessions != null && ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                foreach (ICallSession session in ModuleContext.Instance.CallManager.callSessions)
                {
                    //CallStatus Changed.
                    session.callStatusChanged -= new EventHandler(callSession_CallStatusChanged);

                    session.mediaSession.SendContentChanged -= new EventHandler(mediaSession_SendContentChanged);

                    session.mediaSession.CallMuteStatusChanged -= new EventHandler(mediaSession_CallMuteStatusChanged);

                    session.mediaSession.AppContentFileChanged -= new EventHandler(mediaSession_AppContentFileChanged);
                }
            }

            // Uses the same cast as registerEvents, with the same InvalidCastException if
            // VideoMute is another command type.
            RPDCommandVideoMute videoMuteCmd = (RPDCommandVideoMute)VideoMute;
            videoMuteCmd.PreferenceItemChanged -= new EventHandler<PreferenceValueChangedEventArgs>(videoMuteCmd_PreferenceItemChanged);
            smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= new EventHandler<PlayContentStatusChangedEventArgs>(PPCIP_PlayContentStatusChanged);
        }

        /// <summary>
        /// Do work while callSessions collection changed,
        /// update its CallStatus and SendContentStatus properties accordingly.
        /// </summary>
        /// <param name="sender">The CallSession collection.</param>
        /// <param name="e">The NotifyCollectionChanged event args.</param>
        private void onCallSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LogManager.Debug("AppToolBarViewModel::onCallSessionCollectionChanged enter");
            // Added sessions get the same four handlers as in registerEvents, with the same
            // remove-then-add guard. A Reset event carries neither NewItems nor OldItems, so it
            // hooks and unhooks nothing.
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (object newItem in e.NewItems)
                {
                    ICallSession session = (ICallSession)newItem;
                    //CallStatus Changed.
                    session.callStatusChanged -= new EventHandler(callSession_CallStatusChanged);
                    session.callStatusChanged += new EventHandler(callSession_CallStatusChanged);

                    session.mediaSession.SendContentChanged -= new EventHandler(mediaSession_SendContentChanged);
                    session.mediaSession.SendContentChanged += new EventHandler(mediaSession_SendContentChanged);

                    session.mediaSession.CallMuteStatusChanged -= new EventHandler(mediaSession_CallMuteStatusChanged);
                    session.mediaSession.CallMuteStatusChanged += new EventHandler(mediaSession_CallMuteStatusChanged);

                    session.mediaSession.AppContentFileChanged -= new EventHandler(mediaSession_AppContentFileChanged);
                    session.mediaSession.AppContentFileChanged += new EventHandler(mediaSession_AppContentFileChanged);
                }
            }

            // A Replace event carries both lists, so the old session is detached and the new one
            // attached in one call.
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (object oldItem in e.OldItems)
                {
                    ICallSession session = (ICallSession)oldItem;
                    //CallStatus Changed.
                    session.callStatusChanged -= new EventHandler(callSession_CallStatusChanged);

                    session.mediaSession.SendContentChanged -= new EventHandler(mediaSession_SendContentChanged);

                    session.mediaSession.CallMuteStatusChanged -= new EventHandler(mediaSession_CallMuteStatusChanged);

                    session.mediaSession.AppContentFileChanged -= new EventHandler(mediaSession_AppContentFileChanged);
                }
            }
            LogManager.Debug("AppToolBarViewModel::onCallSessionCollectionChanged exit");
        }

        private void mediaSession_AppContentFileChanged(object sender, EventArgs e)
        {
            LogManager.Debug(">>>>>>add app content file changed event handler in app toolbar viewmodel");
            // Every app-content-file event from any session sets this flag. Nothing in this class
            // sets it back to false.
            IsApplicationContentClosed = true;
        }

        private void videoMuteCmd_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            // Re-reads the stored preference instead of using the event args; the Boolean.Parse
            // rule from the constructor applies here too.
            string isVideoMutestr = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.VIDEO_MUTE);

            IsVideoMute = Boolean.Parse(isVideoMutestr);
        }

        /// <summary>
        /// Update CallStatus property while callSessions[0]'s CallStatus changed.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void callSession_CallStatusChanged(object sender, EventArgs e)
        {
            LogManager.Debug("AppToolBarViewModel::callSession_callStatusChanged enter");

            // Any session's status change is copied to CallStatus, so with several sessions the
            // last one to report wins.
            ICallSession session = sender as ICallSession;

            // A sender that is not an ICallSession is only logged, and CallStatus keeps its old
            // value.
            if (session == null)
            {
                LogManager.Error("AppToolBarViewModel::callSession_CallStatusChanged callSession is null.");
            }
            else
            {
                LogManager.Debug("callSession_CallStatusChanged, call status = {0}", session.callStatus.ToString());
                this.CallStatus = session.callStatus;
                LogManager.Debug("AppToolBarViewModel::callSession_callStatusChanged exit");
            }
        }

        /// <summary>
        /// Update IsMicMute property while callSessions[0]'s CallMuteStatus changed.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void mediaSession_CallMuteStatusChanged(object sender, EventArgs e)
        {
            LogManager.Debug("AppToolBarViewModel::mediaSession_CallMuteStatusChanged enter" + "\n" + " Invoke updateUIForMuteChanged...");
            // Unlike the status handler, this ignores the sender and always reads the first
            // session. It assumes at least one session exists.
            this.IsMicMute = ModuleContext.Instance.CallManager.callSessions[(int)M.Call.CallIndex.FIRSTCALL].mediaSession.IsMute;
            LogManager.Debug("AppToolBarViewModel::mediaSession_CallMuteStatusChanged exit");
        }

        /// <summary>
        /// Update IsSendContent property while callSessions[0]'s SendContentStatus changed.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void mediaSession_SendContentChanged(object sender, EventArgs e)
        {
            LogManager.Debug("AppToolBarViewModel::mediaSession_SendContentChanged enter" + "\n" + " Invoke updateUIForSendContentChanged");
            LogManager.Debug(">>>>>>IsSendingContent:{0}", ModuleContext.Instance.CallManager.callSessions[(int)M.Call.CallIndex.FIRSTCALL].mediaSession.IsSendingContent);
            // Like the mute handler, this reads the first session whatever the sender.
            this.IsSendContent = ModuleContext.Instance.CallManager.callSessions[(int)M.Call.CallIndex.FIRSTCALL].mediaSession.IsSendingContent;
            LogManager.Debug("AppToolBarViewModel::mediaSession_SendContentChanged exit");
        }
        #endregion

        #region Public Properties

        public CallStatus CallStatus
        {
            get
            {
                return this.status;
            }

            set
            {
                // Most setters in this class share this equality guard, so assigning the current
                // value raises no PropertyChanged.
                if (this.status != value)
                {
                    this.status = value;
                    OnPropertyChanged("CallStatus");
                }
            }
        }

        /// <summary>
        /// If the content source is called, it will return true, others false.
        /// </summary>
        public bool IsSendContent
        {
            get
            {
                return this.isSendContent;
            }

            set
            {
                if (this.isSendContent != value)
                {
                    this.isSendContent = value;
                    OnPropertyChanged("IsSendContent");
                }
            }
        }

        /// <summary>
        /// Computed on each read from SmartPairingManager.PlayContentStatus, not from the PPCIP
        /// status used elsewhere. Only Playing counts, so ContentCovered gives false here while
        /// IsSendContent is true.
        /// </summary>
        public bool IsPPCIPPlaying
        {
            get
            {
                // The field is overwritten on every read and serves only as the return value.
                _isPPCIPPlaying = smartPairingUIMgr.SmartPairingManager.PlayContentStatus == PlayContentStatus.Playing;
                return _isPPCIPPlaying;
            }
        }

        public bool IsVideoMute
        {
            get { return this.isVideoMute; }
            set
            {
                if (this.isVideoMute != value)
                {
                    this.isVideoMute = value;
                    // A muted state shows the open-video text and an unmuted state the close-video
                    // text. The tooltip is keyed to the opposite of the current state.
                    if(this.isVideoMute)
                    {
                        VideoTooltip = StringUtils.GetString("RPD_TOOLBAR_OPENVIDEO");
                    }
                    else
                    {
                        VideoTooltip = StringUtils.GetString("RPD_TOOLBAR_CLOSEVIDEO");
                    }
                    // Both notifications are raised whenever the mute state changes.
                    // VideoTooltip's own setter has already notified if the text differed.
                    OnPropertyChanged("IsVideoMute");
                    OnPropertyChanged("VideoTooltip");
                }
            }
        }

        public string VideoTooltip
        {
            get { return videoTooltip; }
            set
            {
                if(videoTooltip != value)
                {
                    videoTooltip = value;
                    OnPropertyChanged("VideoTooltip");
                }
            }
        }

        public string MicTooltip
        {
            get { return micTooltip; }
            set
            {
                if (micTooltip != value)
                {
                    micTooltip = value;
                    OnPropertyChanged("MicTooltip");
                }
            }
        }

        public bool IsMicMute
        {
            get { return this.isMicMute; }
            set
            {
                if (this.isMicMute != value)
                {
                    this.isMicMute = value;
                    // Works like IsVideoMute: muted shows the unmute text, and unmuted shows the
                    // mute text.
                    if(isMicMute)
                    {
                        MicTooltip = StringUtils.GetString("RPD_TOOLBAR_UNMUTEMIC");
                    }
                    else
                    {
                        MicTooltip = StringUtils.GetString("RPD_TOOLBAR_MUTEMIC");
                    }
                    OnPropertyChanged("IsMicMute");
                    OnPropertyChanged("MicTooltip");
                }
            }
        }

        /// <summary>
        /// Nothing in this class sets this after construction; its value starts from the toolbar's
        /// mic control.
        /// </summary>
        public bool AudioInputEnabled
        {
            get { return _audioInputEnabled; }
            set
            {
                if (value != _audioInputEnabled)
                {
                    _audioInputEnabled = value;
                    OnPropertyChanged("AudioInputEnabled");
                }
            }
        }

        public bool IsWhiteBoardVisiable
        {
            get { return this.isWhiteBoardVisiable; }
            set
            {
                if (this.isWhiteBoardVisiable != value)
                {
                    this.isWhiteBoardVisiable = value;
                    OnPropertyChanged("IsWhiteBoardVisiable");
                }
            }
        }

        /// <summary>
        /// Starts with the localized hide-window text; no code here changes it.
        /// </summary>
        public string HideConfTooltip
        {
            get { return hideConfTooltip; }
            set
            {
                if(hideConfTooltip != value)
                {
                    hideConfTooltip = value;
                    OnPropertyChanged("HideConfTooltip");
                }
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// There is no equality guard here, so every assignment raises PropertyChanged, even when
        /// the flag is already true.
        /// </summary>
        public bool IsApplicationContentClosed
        {
            get { return isApplicationContentClosed; }
            set
            {
                this.isApplicationContentClosed = value;
                OnPropertyChanged("IsApplicationContentClosed");
            }
        }

        /// <summary>
        /// Each command getter returns whatever RPDCommandManager.Instance holds when the binding
        /// reads it.
        /// </summary>
        public ICommand SendContent
        {
            get { return RPDCommandManager.Instance.SendContent; }
        }

        /// <summary>
        /// registerEvents and UnRegisterEvents cast this to RPDCommandVideoMute to reach its
        /// PreferenceItemChanged event.
        /// </summary>
        public ICommand VideoMute
        {
            get { return RPDCommandManager.Instance.VideoMute; }
        }

        public ICommand MicMute
        {
            get { return RPDCommandManager.Instance.MicMute; }
        }

        /// <summary>
        /// Set by the constructor and by DisplayNamePreferenceItemChanged, both from the
        /// H323_DISPLAYNAME preference.
        /// </summary>
        public string H323DisplayName
        {
            get { return _h323DisplayName; }
            set
            {
                if (value != _h323DisplayName)
                {
                    _h323DisplayName = value;
                    this.OnPropertyChanged("H323DisplayName");
                }
            }
        }
        #endregion
    }
}
