/*
 * Wraps an endpoint-control engine and its event dispatcher, relaying the dispatcher's pair-status
 * and response events out as this manager's own events while keeping a local copy of the current
 * and previous pair status. The commands (pair, unpair, join, mute, record, volume, hang up) call
 * the engine directly, but JoinMeeting and RetryJoinMeeting first check that tracked status, so it
 * is only as fresh as the last status event received. The meeting number and dial string saved by
 * JoinMeeting are reused by RetryJoinMeeting when a PIN is resent. A server disconnect while
 * paired or pairing triggers a cancel or unpair plus a synthesized error response, and the
 * constructor sets the embedded browser emulation level once.
 */
using System;
using System.Linq;
using RealPresenceDesktop.ServiceEngine;


namespace RealPresenceDesktop.Model.CCE
{
    using Model.CCE.RpwsResponse.MeetingCollab;
    using Model.CCE.RpwsResponse.Location;
    using Model.Preference;
    using Model.ServerConnectionManage;
    using Utilities;

    public class CCEManager : ICCEManager
    {
        #region Members

        private const string APPLICATION_NAME = "RealPresenceDesktop.exe";

        public event EventHandler<CCEPairStatusChangedEventArgs> CCEPairStatusChanged;
        public event EventHandler<CCEResponseReceivedEventArgs> CCEResponseReceived;
        public event EventHandler<CCEMeetingPinCodeErrorEventArgs> CCEMeetingPinError;

        private ICCEEngine _cceEngine;              // The instance that connecting CCE feature and modules is EPC and RSP
        private ICCEEngineEventDispatcher _cceEventDispatcher;

        /// <summary>
        /// Updated only by the dispatcher's status event handler; it holds the enum's default value
        /// until the first event arrives.
        /// </summary>
        private CCE_PAIR_STATUS currentPairStatus;
        /// <summary>
        /// Holds the value currentPairStatus had just before the latest status event, as tracked
        /// here rather than the event's own old status.
        /// </summary>
        private CCE_PAIR_STATUS lastPairStatus;

        /// <summary>
        /// Null until the dispatcher delivers a PairHistoryInfo response; after that it holds the
        /// most recent one.
        /// </summary>
        private PairHistoryInfo latestPairedInfo = null;
        /// <summary>
        /// Set by JoinMeeting and reused by RetryJoinMeeting, which receives only a new PIN.
        /// </summary>
        private string currentMeetingNumber;
        private string currentDialString;
        private string currentMeetingName = string.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// Subscribes to the dispatcher and to the server connection status before setting browser
        /// emulation, so engine status and responses are tracked from construction onward.
        /// </summary>
        public CCEManager(ICCEEngine cceEngine, ICCEEngineEventDispatcher cceEventDispatcher)
        {
            _cceEngine = cceEngine;
            _cceEventDispatcher = cceEventDispatcher;

            _cceEventDispatcher.CCEPairStatusChanged += _cceEventDispatcher_CCEPairStatusChanged;
            _cceEventDispatcher.CCEResponseReceived += _cceEventDispatcher_CCEResponseReceived;
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += CMAServerConnectionStatus_ConnectionStatusChanged;

            PrepareWebBrowserVersion();
        }

        private void CMAServerConnectionStatus_ConnectionStatusChanged(object sender, EventArgs e)
        {
            IServerConnectionStatusIndicator serverConnectionStatus = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus;

            // Acts only on a disconnect while a pairing is in progress or established; UNPAIRED
            // and UNKNOWN mean there is nothing to tear down.
            if (serverConnectionStatus.Status == ServerConnectionStatus.Disconnected && currentPairStatus != CCE_PAIR_STATUS.UNPAIRED && currentPairStatus != CCE_PAIR_STATUS.UNKNOWN)
            {
                // A pairing still in progress is cancelled; any other active status, such as
                // PAIRED or JOINING, is unpaired. The tracked status itself is not changed here
                // and follows the next dispatcher event.
                if (currentPairStatus == CCE_PAIR_STATUS.PAIRING)
                    CancelPairing();
                else
                    Unpair();

                // Subscribers get the disconnect as an ordinary ErrorInfo response carrying a
                // localized description, so it reaches them through the same event as engine
                // responses; with no subscribers nothing is built.
                if (this.CCEResponseReceived != null) { 
                    Model.CCE.RpwsResponse.MeetingCollab.ErrorInfo response = new Model.CCE.RpwsResponse.MeetingCollab.ErrorInfo();
                    response.errorDescription = StringUtils.GetString("RPD_CCE_ERROR_EP_DISCONNECT");

                    this.CCEResponseReceived(this, new CCEResponseReceivedEventArgs(response));
                }
            }
        }

        public bool IsCCEEnable()
        {

            bool b = false;

            // Reports false when the server is not connected, without reading the preference;
            // otherwise the preference string is parsed, so "True" or "true" yields true and
            // "False" yields false.
            if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected)
                b = bool.Parse(ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.CCE_ENABLE_CCE));

            return b;
        }

        public bool IsIEVersionOK()
        {
            bool b = false;
            // Any major version of 11 or higher passes, for example 11 gives true and 10 gives
            // false.
            int ie_version = IEHelper.GetIEMajorVersion();
            if (ie_version >= 11)
                b = true;
            return b;
        }
        #endregion

        #region Methods that come from ICCEManager interface
        public int StartPair(string roomID)
        {
            // Both start empty; with integrated login the password stays empty and the engine gets
            // only the current Windows user name.
            string strLoginUser = string.Empty;
            string strLoginPassword = string.Empty;

            // 1. Check account infomation
            if (ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo._isIntegratedLogin)
            {
                // use Domain username
                strLoginUser = Environment.UserName;
            }
            else
            {
                string domainName = ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo._username;
                // Strips a domain prefix written with either separator: "CORP\alice" and
                // "CORP/alice" both give "alice", while a name with no separator, or one that
                // splits into more than two parts such as "a\b\c", is passed on whole.
                string[] usernameParts = domainName?.Split('\\');
                if (usernameParts.Count() == 2)
                {
                    strLoginUser = usernameParts[1];
                }
                else
                {
                    usernameParts = domainName?.Split('/');
                    if (usernameParts.Count() == 2)
                    {
                        strLoginUser = usernameParts[1];
                    }
                    else
                    {
                        strLoginUser = domainName;
                    }
                }
                strLoginPassword = ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo._password;
            }

            // 2. Get POD Web URL
            var podWebURL = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.CCE_BYOD_URL);


            // 3. Invoke CCE engine to start pairing
            _cceEngine.StartPair(podWebURL, strLoginUser, strLoginPassword, roomID);

            // Returns 1 whatever happens in the engine; the outcome of the engine call is not
            // reflected in the return value.
            return 1;
        }

        /// <summary>
        /// Returns 1 unconditionally, as Unpair does; both are also called by the disconnect
        /// handler above.
        /// </summary>
        public int CancelPairing()
        {
            _cceEngine.CancelPairing();

            return 1;
        }

        public int Unpair()
        {
            _cceEngine.Unpair();

            return 1;
        }

        /// <summary>
        /// Joins only when the tracked status is PAIRED, returning 1 after handing off to the
        /// engine and -1 otherwise; unlike RetryJoinMeeting it does not pass back the engine's
        /// return code.
        /// </summary>
        public int JoinMeeting(string meetingID, string passCode, string dialString, string meetingName)
        {
            LogManager.DebugMethodEnter();
            int iRetCode = 0;

            if (currentPairStatus == CCE_PAIR_STATUS.PAIRED)
            {
                // Saved before the engine call so RetryJoinMeeting and the Current* properties can
                // use them; the passcode is not kept.
                currentMeetingNumber = meetingID;
                currentDialString = dialString;
                this.currentMeetingName = meetingName;

                _cceEngine.JoinMeeting(meetingID, passCode, dialString);
                iRetCode = 1;
            }
            else
            {
                LogManager.Debug("[RPWS] Current status {0} cannot do JoingMeeting.", currentPairStatus);
                iRetCode = -1;
            }

            LogManager.DebugMethodExit();
            return iRetCode;
        }

        /// <summary>
        /// Allowed only while JOINING, it resends the meeting number and dial string saved by the
        /// last JoinMeeting with the new PIN and returns the engine's code, or -1 in any other
        /// status.
        /// </summary>
        public int RetryJoinMeeting(string meetingPin)
        {
            LogManager.DebugMethodEnter();
            int iRetCode = 0;

            if (currentPairStatus == CCE_PAIR_STATUS.JOINING)
            {
                iRetCode = _cceEngine.JoinMeeting(currentMeetingNumber, meetingPin, currentDialString);
            }
            else
            {
                LogManager.Debug("[RPWS] Current status {0} cannot do JoingMeeting.", currentPairStatus);
                iRetCode = -1;
            }

            LogManager.DebugMethodExit();
            return iRetCode;
        }

        /// <summary>
        /// These controls pass straight to the engine and return its code without checking the
        /// tracked pair status.
        /// </summary>
        public int MuteMicphone(bool isMute)
        {
            return _cceEngine.MuteMicphone(isMute);
        }

        public int DoRecording(bool isRecording)
        {
            return _cceEngine.DoRecording(isRecording);
        }

        public int SetVolume(int volumeValue)
        {
            return _cceEngine.SetVolume(volumeValue);
        }

        public int HangUp()
        {
            return _cceEngine.HangUp();
        }

        public int CancelJoining()
        {
            return _cceEngine.CancelJoining();
        }

        /// <summary>
        /// Maps the engine's join type to a call type: click-to-join becomes P2P_CALL when the
        /// engine reports a point-to-point call and CLICK_TO_JOIN_CALL otherwise, dial-out becomes
        /// DIAL_OUT_CALL, and any other join type stays UNKNOWN.
        /// </summary>
        public CCE_CALL_TYPE GetCCECallType()
        {
            var callType = CCE_CALL_TYPE.UNKNOWN;

            if (_cceEngine.CurrentJoinType == JOIN_TYPE.CLICK_TO_JOIN)
            {
                if (_cceEngine.IsInP2PCall())
                {
                    callType = CCE_CALL_TYPE.P2P_CALL;
                }
                else
                    callType = CCE_CALL_TYPE.CLICK_TO_JOIN_CALL;
            }
            else if (_cceEngine.CurrentJoinType == JOIN_TYPE.DIAL_OUT)
            {
                callType = CCE_CALL_TYPE.DIAL_OUT_CALL;
            }
            return callType;
        }

        #endregion

        #region RaiseEvent
        void _cceEventDispatcher_CCEPairStatusChanged(object sender, CCEPairStatusChangedEventArgs e)
        {
            LogManager.Debug(string.Format("[RPWS] CCEPairStatus changed from {0} to {1}",
                e.OldCCEPairStatus, e.CCEPairStatus));
            // Local state is updated before subscribers are raised, so a handler reading
            // CurrentPairStatus or LastPairStatus sees the new values; the dispatcher's event args
            // are forwarded unchanged with this manager as sender.
            lastPairStatus = currentPairStatus;
            currentPairStatus = e.CCEPairStatus;

            if (this.CCEPairStatusChanged != null)
            {
                this.CCEPairStatusChanged(this, e);
            }
        }

        void _cceEventDispatcher_CCEResponseReceived(object sender, CCEResponseReceivedEventArgs e)
        {
            LogManager.Debug("_cceEventDispatcher_CCEResponseReceived invoked");
            // Every response is forwarded to subscribers first, before the type-specific handling
            // below, so they see it even when it also triggers PIN events or history updates.
            if (this.CCEResponseReceived != null)
            {
                this.CCEResponseReceived(this, e);
            }

            // Types are compared exactly, so a subclass of any of these response types gets no
            // special handling.
            if (e.Response.GetType() == typeof(RpwsResponse.Epctrl.StatusChangeIndication))
            {
                LogManager.Debug("Response type is StatusChangeIndication");
                // Each call status entry in the indication updates the calendar's already-joined
                // flag for its destination; other detail types, and entries with no explicit
                // object, are skipped.
                foreach (RpwsResponse.Epctrl.StatusChangeIndicationResponse response in ((RpwsResponse.Epctrl.StatusChangeIndication)e.Response).value.responses)
                {
                    var detailObj = response.GetExplicitResponseObject();
                    LogManager.Debug(string.Format("Detail response: {0}", detailObj));
                    if (detailObj != null && detailObj.GetType() == typeof(RpwsResponse.Epctrl.CallStatusResponse))
                    {
                        var isInCall = ((RpwsResponse.Epctrl.CallStatusResponse)detailObj).callInfo.isInCall;
                        var meetingInfo = ((RpwsResponse.Epctrl.CallStatusResponse)detailObj).callInfo.destinationCall;
                        LogManager.Debug(string.Format("isInCall -> {0}; meetingInfo -> {1}", isInCall, meetingInfo));
                        ModuleContext.Instance.CalendarManager.SetAlreadyJoinedMeeting(meetingInfo, isInCall);
                    }
                }
            }
            else if (e.Response.GetType() == typeof(Error))
            {
                RPWS_ERROR_KEY_TYPE keyType = ((Error)e.Response).GetErrorKeyType();

                // Only the invalid and missing PIN keys raise CCEMeetingPinError, as
                // WRONG_PIN_CODE and MISSING_PIN_CODE; other error keys are only forwarded.
                if (keyType == RPWS_ERROR_KEY_TYPE.MEA_ERROR_INVALID_MEETING_PIN)
                {
                    if (this.CCEMeetingPinError != null)
                    {
                        this.CCEMeetingPinError(this, new CCEMeetingPinCodeErrorEventArgs(CCE_MEETING_PIN_CODE_ERROR_TYPE.WRONG_PIN_CODE));
                    }
                }
                else if (keyType == RPWS_ERROR_KEY_TYPE.MEA_ERROR_MISSING_MEETING_PIN)
                {
                    if (this.CCEMeetingPinError != null)
                    {
                        this.CCEMeetingPinError(this, new CCEMeetingPinCodeErrorEventArgs(CCE_MEETING_PIN_CODE_ERROR_TYPE.MISSING_PIN_CODE));
                    }
                }
            }
            else if (e.Response.GetType() == typeof(PairHistoryInfo))
            {
                // The latest pairing is kept in memory and also passed to the history manager.
                latestPairedInfo = ((PairHistoryInfo)e.Response);
                HistoryPairManager.UpdatePairInfo((PairHistoryInfo)e.Response);
            }
        }
        #endregion

        #region Property

        /// <summary>
        /// Returns the shared singleton on every read, not a per-manager instance.
        /// </summary>
        public IPairHistoryManager HistoryPairManager
        {
            get
            {
                return PairHistoryManager.Instance;
            }
        }

        public CCE_PAIR_STATUS CurrentPairStatus
        {
            get { return currentPairStatus; }
        }

        public CCE_PAIR_STATUS LastPairStatus
        {
            get
            {
                return lastPairStatus;
            }
        }

        public PairHistoryInfo LatestPairedInfo
        {
            get { return latestPairedInfo; }
        }

        public string CurrentMeetingNumber
        {
            get { return currentMeetingNumber; }
        }

        public string CurrentDialString
        {
            get { return currentDialString; }
        }

        /// <summary>
        /// Also overwritten by JoinMeeting, so a value set here lasts only until the next join.
        /// </summary>
        public string CurrentMeetingName
        {
            get
            {
                return currentMeetingName;
            }
            set
            {
                currentMeetingName = value;
            }
        }

        #endregion

        #region methods
        private void PrepareWebBrowserVersion()
        {
            // Runs once from the constructor, requesting version 11 emulation for the name held in
            // APPLICATION_NAME.
            IEHelper.SetBrowserEmulationVersion(CCEManager.APPLICATION_NAME, BrowserEmulationVersion.Version11);
        }

        public void PrepareTrustedSite()
        {
            // Registers the pairing site URL from preferences in both the trusted sites and local
            // intranet zones.
            string strPodWebURL = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.CCE_BYOD_URL);
            IEHelper.AddTrustedSite(strPodWebURL);
            IEHelper.AddLocalIntranet(strPodWebURL);
        }
        #endregion
    }

    #region Event Args
    /// <summary>
    /// Carries the new and previous pair status; the constructor takes the new status first.
    /// </summary>
    public class CCEPairStatusChangedEventArgs : EventArgs
    {
        #region Members

        #endregion

        #region Constructor

        public CCEPairStatusChangedEventArgs(CCE_PAIR_STATUS newStatus, CCE_PAIR_STATUS oldStatus)
        {
            this.CCEPairStatus = newStatus;
            this.OldCCEPairStatus = oldStatus;
        }
        #endregion

        #region Attribute
        public CCE_PAIR_STATUS CCEPairStatus { get; private set; }
        public CCE_PAIR_STATUS OldCCEPairStatus { get; private set; }
        #endregion
    }

    /// <summary>
    /// Tells subscribers whether a join failed on a wrong PIN or a missing one.
    /// </summary>
    public class CCEMeetingPinCodeErrorEventArgs : EventArgs
    {
        #region Members

        #endregion

        #region Constructor

        public CCEMeetingPinCodeErrorEventArgs(CCE_MEETING_PIN_CODE_ERROR_TYPE errorType)
        {
            this.ErrorType = errorType;
        }
        #endregion

        #region Attribute
        public CCE_MEETING_PIN_CODE_ERROR_TYPE ErrorType { get; private set; }
        #endregion
    }



    #endregion

    #region DataModel
    /// <summary>
    /// Snapshot of one pairing: location, endpoint details and the pairing time, with the same
    /// normalization applied by both constructors.
    /// </summary>
    public class PairHistoryInfo
    {

        public string LocationID { get; set; }
        public string LocationName { get; set; }
        public string EpID { get; set; }
        public string EpIP { get; set; }
        public string EpType { get; set; }
        public string EpName { get; set; }
        public DateTime LastPairTime { get; set; }

        public PairHistoryInfo(Location location)
        {
            LocationID = location.locationId;
            // An empty location name falls back to the ID, e.g. ID "L1" with name "" gives "L1";
            // the endpoint IP, type and name turn null into string.Empty, while both IDs are
            // copied as given.
            LocationName = String.IsNullOrEmpty(location.locationName)? location.locationId: location.locationName;
            EpID = location.epInfo.epId;
            EpIP = String.IsNullOrEmpty(location.epInfo.epIp) ? string.Empty : location.epInfo.epIp;
            EpType = String.IsNullOrEmpty(location.epInfo.epType) ? string.Empty : location.epInfo.epType;
            EpName = String.IsNullOrEmpty(location.epInfo.epName) ? string.Empty : location.epInfo.epName;
            // Stamped with local time at construction, unlike the other constructor, which takes
            // the time from the caller.
            LastPairTime = DateTime.Now;
        }

        public PairHistoryInfo(string locationId, string locationName, string epId, string epIp, string epType, string epName, DateTime latestTime)
        {
            LocationID = locationId;
            LocationName = String.IsNullOrEmpty(locationName) ? locationId : locationName;
            EpID = epId;
            EpIP = String.IsNullOrEmpty(epIp) ? string.Empty : epIp;
            EpType = String.IsNullOrEmpty(epType) ? string.Empty : epType;
            EpName = String.IsNullOrEmpty(epName) ? string.Empty : epName;
            LastPairTime = latestTime;
        }
    }
    #endregion
}
