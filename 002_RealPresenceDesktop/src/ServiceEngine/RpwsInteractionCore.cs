/*
 * Controls a remote endpoint through a JavaScript page hosted in a WPF WebBrowser: requests are
 * formatted as script text and evaluated in the page, and the page reports back as JSON strings
 * through ResponseForJsCallback. ProcessResponse parses each reply, moves the shared pair status
 * held by CCEStatusManager and often sends the next request, so pairing and joining run as chains
 * of request and response steps rather than single calls. latestRequestType and latestRequestObj
 * remember the last request sent; most response branches act only when that request matches, and
 * retries resend it. Two timers limit how long pairing and joining may take, and results, errors
 * and meeting events reach the rest of the program only through CCEResponseReceived.
 */
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Model.CCE.AssistEvent;
using RealPresenceDesktop.Model.CCE.RpwsRequest;
using RealPresenceDesktop.Model.CCE.RpwsRequest.Auth;
using RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl;
using RealPresenceDesktop.Model.CCE.RpwsRequest.Location;
using RealPresenceDesktop.Model.CCE.RpwsRequest.MeetingCollab;
using RealPresenceDesktop.Model.CCE.RpwsResponse;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Auth;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Location;
using RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab;
using RealPresenceDesktop.Utilities;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Timers.Timer;
namespace RealPresenceDesktop.ServiceEngine
{
    [ComVisibleAttribute(true)] // allow program call this method between JS and C#
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]

    public class RpwsInteractionCore
    {
        /// <summary>
        /// Single outlet to the rest of the program: parsed non-log responses, ErrorInfo messages,
        /// pair history and meeting-ended or drop events all travel through it, so listeners must
        /// tell them apart by the object carried in the event args.
        /// </summary>
        public event EventHandler<CCEResponseReceivedEventArgs> CCEResponseReceived;


        /// <summary>
        /// Every request is run as script in this control, and a WPF control must be used from its
        /// owning thread, which is why the timer handlers marshal their work through the
        /// dispatcher.
        /// </summary>
        private WebBrowser webBrowser;
        private string userName;
        /// <summary>
        /// Kept until the service checks pass and Login runs; an empty value makes Login use the
        /// SSO request instead of username and password.
        /// </summary>
        private string password;
        /// <summary>
        /// Starts equal to locationID in PrePair and is replaced by the epId of the device found at
        /// that location once the lookup succeeds.
        /// </summary>
        private string endpointID;
        private string locationID;
        /// <summary>
        /// Null until a successful login response fills it; DisconnectEndPoint sends nothing while
        /// it is null, so cancelling before login sends no disconnect.
        /// </summary>
        private string userID;
        /// <summary>
        /// Written only after a request has been handed to the page, so it names the last request
        /// actually sent; response branches compare it to ignore replies that arrive out of
        /// sequence, and retries resend this type with latestRequestObj.
        /// </summary>
        private RPWS_REQUEST_TYPE latestRequestType;
        private object latestRequestObj;
        /// <summary>
        /// Only ever set when a JoinResponse arrives; the privileges branch acts only once it holds
        /// that type, so privileges are not handled before a join has answered.
        /// </summary>
        private Type latestCriticalResponseType;

        private string currentMeetingID;
        private string currentMeetingPassword;
        private string currentDialString;
        private JOIN_TYPE currentJoinType;

        private Timer pairingTimeOutTimer;
        private Timer joiningTimeOutTimer;

        /// <summary>
        /// Destination the endpoint reports it is currently calling, or empty when it is in no
        /// call; it is cleared on connect and decides whether JoinMeeting and CancelJoining must
        /// hang up the endpoint first.
        /// </summary>
        private string alreadyJoinedDialString;
        /// <summary>
        /// Set when an invalid-meeting error makes the code retry with a direct click-to-join; the
        /// next successful click-to-join then marks the call as point to point.
        /// </summary>
        private Boolean isTryToP2PCall = false;
        /// <summary>
        /// Read only through IsInP2PCall, which reports it only while the status is JOINED.
        /// </summary>
        private Boolean isP2PCall = false;

        public JOIN_TYPE CurrentJoinType
        {
            get { return currentJoinType; }
        }

        /// <summary>
        /// Only stores the browser and builds the timers; nothing starts until PrePair or
        /// JoinMeeting.
        /// </summary>
        public RpwsInteractionCore(WebBrowser browser)
        {
            webBrowser = browser;

            // System.Timers intervals are in milliseconds, giving 30 seconds for pairing and 60
            // seconds for joining; both repeat by default, so each handler stops its timer before
            // acting.
            pairingTimeOutTimer = new Timer(30000);
            joiningTimeOutTimer = new Timer(60000);
        }

        #region public or packaged method
        /// <summary>
        /// Stores the credentials and location for the pairing chain that ProcessResponse drives,
        /// and starts the pairing timeout; the status is expected to be PAIRING by the time
        /// responses arrive, since every pairing branch checks for it.
        /// </summary>
        public void PrePair(string userName, string password, string locationID)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug(String.Format("[RPWS] Prepair parameter username = {0}, locationID = {1}", userName, locationID));

            this.userName = userName;
            this.password = password;
            this.locationID = locationID;
            // The location ID serves as the endpoint ID until the device lookup returns the real
            // epId.
            this.endpointID = locationID;

            // Removing before adding keeps exactly one subscription, so calling PrePair repeatedly
            // does not make the handler run several times per tick.
            pairingTimeOutTimer.Elapsed -= new ElapsedEventHandler(PairingTimeOutTimer_Elapsed);
            pairingTimeOutTimer.Elapsed += new ElapsedEventHandler(PairingTimeOutTimer_Elapsed);
            pairingTimeOutTimer.Start();

            LogManager.DebugMethodEnter();
        }

        /// <summary>
        /// Runs on a thread-pool thread when 30 seconds pass; if pairing has not reached PAIRED by
        /// then it cancels pairing and reports a timeout.
        /// </summary>
        private void PairingTimeOutTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            LogManager.DebugMethodEnter();

            // Invoke blocks until the action has run on the UI thread, where the WebBrowser can
            // safely be called by CancelPairing.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                pairingTimeOutTimer.Stop();

                // A successful connect sets PAIRED and stops the timer, so a tick that still sees
                // PAIRING means the chain stalled or a step failed without cancelling.
                if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING)
                {
                    LogManager.Debug("[RPWS] Pairing time out");
                    CancelPairing();
                    ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_PAIR_TIME_OUT"));
                }
            }));

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Starts a join of the given meeting: records its details, marks JOINING and either joins
        /// the meeting session directly or first hangs up a different call the endpoint is already
        /// in, letting the hang-up notification resume the join.
        /// </summary>
        public void JoinMeeting(string vmrCode, string password, string dialString)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug(String.Format("[RPWS] JoinMeeting parameter vmrCode = {0}, password = ***, dialString = {1}", vmrCode, dialString));

            // Same single-subscription pattern as in PrePair.
            joiningTimeOutTimer.Elapsed -= new ElapsedEventHandler(JoiningTimeOutTimer_Elapsed);
            joiningTimeOutTimer.Elapsed += new ElapsedEventHandler(JoiningTimeOutTimer_Elapsed);
            // Stopping before starting restarts the full 60-second window, so a new join attempt
            // is not cut short by time left over from an earlier one.
            joiningTimeOutTimer.Stop();
            joiningTimeOutTimer.Start();
            LogManager.Debug("[RPWS] Join timer start!");

            currentMeetingID = vmrCode;
            currentMeetingPassword = password;
            currentDialString = dialString;

            // The status must be JOINING before the hang-up is sent, because the
            // DialedEpLeftNotification and StatusChangeIndication branches continue the join only
            // in this state.
            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.JOINING;

            // Both flags are cleared so a point-to-point result from an earlier attempt is not
            // carried into this one.
            isTryToP2PCall = false;
            isP2PCall = false;

            // A hang-up is needed only when a call is recorded and it is neither the same dial
            // string (ignoring case) nor the same meeting room; for example, a recorded
            // "abc:1234@xyz" with vmrCode "1234" counts as the same room and skips the hang-up.
            if (!String.IsNullOrEmpty(alreadyJoinedDialString) && !alreadyJoinedDialString.Equals(dialString, StringComparison.InvariantCultureIgnoreCase) && !IsSameVMR(alreadyJoinedDialString, vmrCode))
            {
                LogManager.Debug(String.Format("[RPWS] Hangup Ep, the already joined DialString is {0}", alreadyJoinedDialString));
                HangupEndPoint(userID, endpointID);
            }
            else
            {
                // No conflicting call, so the meeting session is joined at once; the privileges
                // notification that follows decides whether to dial out or click to join.
                JoinMeetingCollab(currentMeetingID, currentMeetingPassword);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Fires 60 seconds after JoinMeeting; if the join has not reached JOINED or been turned
        /// back to PAIRED by an error branch, it leaves the meeting session and reports a failed
        /// join.
        /// </summary>
        private void JoiningTimeOutTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            LogManager.DebugMethodEnter();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                joiningTimeOutTimer.Stop();

                // Error branches set PAIRED without stopping this timer, so this check is what
                // keeps a later tick from acting on a join that has already ended.
                if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                {
                    LogManager.Debug("[RPWS] Joining time out");
                    LeaveMeeting();
                    ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_JOIN_FAILED"));                    
                }
            }));

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Leaves any meeting in progress, then disconnects the endpoint; the status is set to
        /// UNPAIRED at once rather than when the DisconnectResponse arrives.
        /// </summary>
        public void Unpair()
        {
            LogManager.DebugMethodEnter();

            // Only a joining or joined session has a meeting to leave.
            if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINED ||
                CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
            {
                DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_LEAVE);
            }

            // UNPAIRING is set while the disconnect is sent, so an RpwsDisconnected reply arriving
            // in this window is taken as expected and raises no error.
            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRING;
            this.DisconnectEndPoint(userID);
            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRED;

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Stops the pairing timeout and, only while still PAIRING, returns to UNPAIRED and
        /// disconnects; in any later state it changes nothing but the timer.
        /// </summary>
        public void CancelPairing()
        {
            LogManager.DebugMethodEnter();

            pairingTimeOutTimer.Stop();

            if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING)
            {
                CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRED;
                // Skipped inside DisconnectEndPoint when login has not yet produced a userID.
                this.DisconnectEndPoint(userID);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Sends one endpoint-control set request carrying a single mute item for the logged-in
        /// user; the SetResponse that follows is only forwarded to listeners.
        /// </summary>
        public void MuteAudio(bool isMute)
        {
            LogManager.DebugMethodEnter();

            SetRequestData requestData = new SetRequestData(userID);
            MuteAudioRequestObject muteAudio = new MuteAudioRequestObject();
            muteAudio.isMute = isMute;
            requestData.requests.Add(muteAudio);

            DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_SET_REQUEST, requestData);

            LogManager.DebugMethodExit();
        }

        public void MuteVideo(bool isMute)
        {
        }

        /// <summary>
        /// True starts recording and false stops it; neither request carries data, so the page is
        /// expected to act on the current meeting session.
        /// </summary>
        public void DoRecording(bool isRecording)
        {
            LogManager.DebugMethodEnter();

            if (isRecording)
            {
                DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_START_RECORDING);
            }
            else
            {
                DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_STOP_RECORDING);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Same set-request shape as MuteAudio, carrying the volume level unchanged; no range check
        /// is made here.
        /// </summary>
        public void SetVolume(int volumeValue)
        {
            LogManager.DebugMethodEnter();

            SetRequestData requestData = new SetRequestData(userID);
            SetVolumeRequestObject setVolume = new SetVolumeRequestObject();
            setVolume.volumeLevel = volumeValue;
            requestData.requests.Add(setVolume);

            DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_SET_REQUEST, requestData);

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Ends the endpoint's call in the way matching the join type, leaves the meeting session,
        /// returns to PAIRED and tells listeners the meeting ended, all without waiting for any
        /// reply.
        /// </summary>
        public void HangUp()
        {
            LogManager.DebugMethodEnter();

            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNJOINING;
            HangupEndPoint(userID, endpointID);

            // LeaveMeeting itself ends in PAIRED; the assignment after it keeps that state
            // explicit before MeetingEndedEventArgs is raised.
            LeaveMeeting();
            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRED;
            RaiseEvent(new MeetingEndedEventArgs());
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Sends the leave request with UNJOINING set only around the send, and ends in PAIRED
        /// immediately, not when the page confirms.
        /// </summary>
        public void LeaveMeeting()
        {
            LogManager.DebugMethodEnter();

            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNJOINING;
            DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_LEAVE);
            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRED;

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Abandons a join in progress; if the endpoint's recorded call already targets the
        /// requested dial string or meeting ID only the meeting session is left, otherwise the
        /// endpoint is hung up first.
        /// </summary>
        public void CancelJoining()
        {
            LogManager.DebugMethodEnter();

            // Both comparisons ignore case, so "ABC" and "abc" count as the same target.
            if (alreadyJoinedDialString.Equals(currentDialString, StringComparison.InvariantCultureIgnoreCase) ||
                alreadyJoinedDialString.Equals(currentMeetingID, StringComparison.InvariantCultureIgnoreCase))
            {
                LeaveMeeting();
            }
            else
            {
                CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNJOINING;
                HangupEndPoint(userID, endpointID);

                LeaveMeeting();
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Returns the point-to-point flag only while JOINED and false in every other state.
        /// </summary>
        public Boolean IsInP2PCall()
        {
            Boolean result = false;
            if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINED)
            {
                result = isP2PCall;
            }
            return result;
        }

        /// <summary>
        /// Entry point for replies from the page; the JSON text is passed unchanged to
        /// ProcessResponse.
        /// </summary>
        public void ResponseForJsCallback(string jsResponse)
        {
            ProcessResponse(jsResponse);
        }

        #endregion

        #region private method

        /// <summary>
        /// Parses one JSON reply, picks its concrete type from its source and event fields, runs
        /// the matching state step and then forwards the parsed object to listeners; any exception
        /// in parsing or handling is logged and swallowed, so a bad reply never reaches the page's
        /// callback.
        /// </summary>
        private void ProcessResponse(string data)
        {
            try
            {
                RpwsRootResponse rootResponse = RpwsUtils.ParseRootResponse(data);
                // The response type chosen here selects the branch below; a pair of source and
                // event the helper does not map falls through every branch.
                Type responseType = RpwsUtils.GetResponseType(rootResponse.source, rootResponse.@event);

                // Log messages from the page go under a separate prefix so they can be told apart
                // from protocol traffic.
                if (responseType != typeof(LogResponse))
                {
                    LogManager.Debug(String.Format("[RPWS] : {0}", data));
                }
                else
                {
                    LogManager.Debug(String.Format("[WebView] : {0}", data));
                }

                // Every detail type is handled through IResponse, so IsOK and GetError are
                // available before any cast.
                IResponse innerResponse = (IResponse)RpwsUtils.ParseDetailResponse(data, responseType);

                // First step of the pairing chain: once the page is initialised, the log level is
                // set and the version is requested.
                if (responseType == typeof(RpwsInitResponse)) //RPWS_INIT_RESPONSE
                {
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING)
                    {
                        LogManager.Debug("[BYOD performance check point] init complete");
                        // Sent before GetVersion, so by the time the version reply arrives
                        // latestRequestType is RPWS_GET_VERSION and the next check passes.
                        SetLogLevel();
                        if (innerResponse.IsOK())
                        {
                            GetVersion();                            
                        }
                        else
                        {
                            LogManager.Error(innerResponse.GetError());
                        }
                    }
                }
                else if (responseType == typeof(RpwsVersionResponse)) //RPWS_VERSION_RESPONSE
                {
                    // Accepted only during pairing and only as a reply to the version request; any
                    // other case is logged as an error status.
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING &&
                        latestRequestType == RPWS_REQUEST_TYPE.RPWS_GET_VERSION)
                    {
                        LogManager.Debug("[BYOD performance check point] getVersion complete");
                        // The service list is requested whether or not the version reply is OK; a
                        // failed reply is only logged.
                        GetServiceList();

                        if (innerResponse.IsOK())
                        {
                        }
                        else
                        {
                            LogManager.Error(innerResponse.GetError());
                        }
                    }
                    else
                    {
                        LogManager.Error("[RPWS] Error status.");
                    }
                }
                else if (responseType == typeof(RpwsServiceListResponse)) //RPWS_SERVICE_LIST_RESPONSE
                {
                    // The service list must contain every required service before their versions
                    // are checked; a missing one ends pairing with a disconnect message.
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING &&
                        latestRequestType == RPWS_REQUEST_TYPE.RPWS_SERVICE_LIST_REQUEST)
                    {
                        LogManager.Debug("[BYOD performance check point] getservicelist complete");
                        if (innerResponse.IsOK())
                        {
                            // CheckServiceVersion sends one version request per service, and each
                            // reply returns to the next branch.
                            if (ServiceVersionHelper.Instance.IsAllServiceExist((RpwsServiceListResponse)innerResponse))
                            {
                                CheckServiceVersion();
                            }
                            else
                            {
                                CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRED;
                                ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_EP_DISCONNECT"));
                            }
                        }
                        else
                        {
                            LogManager.Error(innerResponse.GetError());
                        }
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(ServiceVersionResponse)) // RPWS_SERVICE_VERSION_RESPONSE
                {
                    // Each service version reply is checked on its own; latestRequestType stays
                    // RPWS_SERVICE_VERSION_REQUEST because all the checks use that same type.
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING &&
                        latestRequestType == RPWS_REQUEST_TYPE.RPWS_SERVICE_VERSION_REQUEST)
                    {
                        ServiceVersionResponse response = (ServiceVersionResponse)innerResponse;
                        if (ServiceVersionHelper.Instance.CheckOneServiceValid(response))
                        {
                            // Login starts only once every service has reported a valid status, so
                            // replies arriving before the last one only record their result in the
                            // helper.
                            if (ServiceVersionHelper.Instance.IsAllServiceStatusOK())
                            {
                                Login(userName, password);
                            }
                        }
                        else
                        {
                            // One invalid service ends pairing without an error message here; the
                            // pairing timer check finds the status already changed.
                            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRED;
                        }
                    }
                }
                else if (responseType == typeof(RpwsDisconnected)) // RPWS_DISCONNECTED
                {
                    // The page lost its connection to the endpoint; nothing happens if pairing was
                    // never active.
                    if (CCEStatusManager.Instance.PairStatus != CCE_PAIR_STATUS.UNPAIRED &&
                        CCEStatusManager.Instance.PairStatus != CCE_PAIR_STATUS.UNKNOWN)
                    {
                        // During an unpair the loss is expected, so the error message is shown
                        // only for a connection that drops on its own.
                        if (CCEStatusManager.Instance.PairStatus != CCE_PAIR_STATUS.UNPAIRING)
                        {
                            ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_EP_DISCONNECT"));
                        }
                        // Passing through UNPAIRING before UNPAIRED follows the same order as
                        // Unpair.
                        CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRING;
                        CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRED;
                    }
                }
                else if (responseType == typeof(LoginResponse)) // RPWS_LOGIN_RESPONSE
                {
                    // A successful login stores the user ID needed by every endpoint-control
                    // request and moves on to finding the device at the stored location.
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING &&
                        latestRequestType == RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN)
                    {
                        LogManager.Debug("[BYOD performance check point] login complete");
                        if (innerResponse.IsOK())
                        {
                            // Every later request that takes userID depends on this value.
                            userID = ((LoginResponse)innerResponse).value.userId;
                            GetEpIDListByLocationID(locationID);
                        }
                        else
                        {
                            LogManager.Error(innerResponse.GetError());
                        }
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(DevicesFoundAtLocation)) // RPWS_DEVICES_FOUND_AT_LOCATION
                {
                    // Pairing proceeds only when the location maps to exactly one device; zero or
                    // several leave the status at PAIRING until the pairing timeout cancels it.
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING &&
                        latestRequestType == RPWS_REQUEST_TYPE.RPWS_LOCATION_FIND_DEVICES_BY_LOCATION)
                    {
                        LogManager.Debug("[BYOD performance check point] FindDevicesByLocation complete");
                        if (innerResponse.IsOK())
                        {
                            // With Count == 1 the single entry is used, and its epId becomes the
                            // endpoint for every later request.
                            if (((DevicesFoundAtLocation)innerResponse).value.locations.Count == 1)
                            {
                                Location ep = ((DevicesFoundAtLocation)innerResponse).value.locations[0];
                                this.endpointID = ep.epInfo.epId;
                                // int.Parse inside ConnectEndPoint throws on a non-numeric epId;
                                // the catch in this method then logs it and the pair history below
                                // is not raised.
                                this.ConnectEndPoint(endpointID);

                                PairHistoryInfo pairHistory = new PairHistoryInfo(ep);
                                // The pair history is reported as soon as the connect request is
                                // sent, before the connect reply.
                                if (CCEResponseReceived != null)
                                {
                                    CCEResponseReceived(this, new CCEResponseReceivedEventArgs(pairHistory));
                                }
                            }
                            else
                            {
                            }
                        }
                        else
                        {
                            // A failed lookup means the location ID matched no device, so pairing
                            // is cancelled and reported as an invalid ID.
                            CancelPairing();
                            ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_PAIR_INVALID_ID"));
                        }
                    }
                }
                else if (responseType == typeof(ConnectResponse)) // RPWS_CONNECT_RESPONSE
                {
                    // Final pairing step: a successful connect marks PAIRED, stops the pairing
                    // timeout and fixes the join type for later meetings.
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING &&
                        latestRequestType == RPWS_REQUEST_TYPE.RPWS_EPCTRL_CONNECT_REQUEST)
                    {
                        LogManager.Debug("[BYOD performance check point] connect complete");
                        if (innerResponse.IsOK())
                        {
                            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRED;
                            // Stopping here means a later timer tick cannot cancel a pairing that
                            // has already succeeded.
                            pairingTimeOutTimer.Stop();

                            // A fresh pairing starts with no recorded call until the status reply
                            // says otherwise.
                            alreadyJoinedDialString = string.Empty;

                            // When endpoint control exists, meetings are joined by having the
                            // endpoint dial itself, and its current call status is asked for at
                            // once; otherwise the meeting dials out to the endpoint.
                            if (((ConnectResponse)innerResponse).value.epCtrlExists)
                            {
                                this.currentJoinType = JOIN_TYPE.CLICK_TO_JOIN;
                                this.EpctrlStatusRequest(userID);
                            }
                            else
                            {
                                this.currentJoinType = JOIN_TYPE.DIAL_OUT;
                            }
                        }
                        else
                        {
                            LogManager.Error(innerResponse.GetError());
                        }

                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(DisconnectResponse))
                {
                    // Any disconnect reply, OK or not, leaves the session UNPAIRED; only the error
                    // is logged.
                    CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRED;
                    if (innerResponse.IsOK())
                    {
                    }
                    else
                    {
                        LogManager.Error(innerResponse.GetError());
                    }
                }
                else if (responseType == typeof(ClickToJoinResponse)) // RPWS_EPCTRL_CLICK_TO_JOIN_RESPONSE
                {

                    // A successful click-to-join completes a join still in JOINING; in other
                    // states the reply is only forwarded.
                    if (innerResponse.IsOK())
                    {
                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                        {
                            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.JOINED;

                            joiningTimeOutTimer.Stop();

                            // The point-to-point flag is set only when this click-to-join was the
                            // fallback after an invalid-meeting error.
                            if (isTryToP2PCall)
                            {
                                isP2PCall = true;
                            }
                        }
                    }
                    else
                    {
                        // Recoverable errors resend the last request after a pause, but only while
                        // still joining and only if that last request was the click-to-join
                        // itself.
                        if (((ClickToJoinResponse)innerResponse).IsRecoverableError())
                        {
                            if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING &&
                                latestRequestType == RPWS_REQUEST_TYPE.RPWS_EPCTRL_CLICK_TO_JOIN_REQUEST)
                            {
                                // Sleep blocks the thread that delivered this reply for one
                                // second; each recoverable error leads to one more resend.
                                Thread.Sleep(1000);
                                DoRequest(latestRequestType, latestRequestObj);
                            }
                        }
                        else if (((ClickToJoinResponse)innerResponse).IsAlreadyInAnotherCallError())
                        {
                            // Busy and other failures both return to PAIRED; the running join
                            // timer then does nothing, since its handler acts only in JOINING.
                            ThrowErrorMessage(StringUtils.GetString("RPD_PPCIP_FAREND_BUSY"));
                            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRED;
                            LogManager.Error(innerResponse.GetError());
                        }
                        else
                        {
                            ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_JOIN_FAILED"));
                            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRED;
                            LogManager.Error(innerResponse.GetError());
                        }
                    }
                }
                else if (responseType == typeof(SetResponse)) // RPWS_EPCTRL_SET_RESPONSE
                {
                    if (innerResponse.IsOK())
                    {
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(RecordingStatus)) // RPWS_MEETING_COLLAB_RECORDINGS_STATUS
                {
                    if (innerResponse.IsOK())
                    {
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(JoinResponse)) // RPWS_MEETING_COLLAB_JOIN_RESPONSE
                {
                    // Recorded so the privileges notification that follows knows the meeting
                    // session has answered the join.
                    latestCriticalResponseType = responseType;
                    if (innerResponse.IsOK())
                    {
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(Disconnected)) // RPWS_MEETING_COLLAB_DISCONNECTED
                {
                    // The meeting session dropped; only a joined session reacts, by leaving and
                    // raising a drop event with a reason.
                    if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINED)
                    {
                        alreadyJoinedDialString = string.Empty;
                        this.LeaveMeeting();
                        string errorInfo = ((Disconnected)innerResponse).GetDisconnecReason();
                        // The reason text is compared ignoring case; this one value maps to a
                        // duplicate-login drop, and every other reason is reported as unknown.
                        if (errorInfo.Equals("MEA_STATUS_ATTENDEE_WITH_SAME_ADDRESS_JOINED", StringComparison.InvariantCultureIgnoreCase))
                        {
                            RaiseEvent(new DropDownEventArgs(DROP_DOWM_REASON.DUPLICATE_USER_LOGIN));
                        }
                        else
                        {
                            RaiseEvent(new DropDownEventArgs(DROP_DOWM_REASON.UNKNOWN));
                        }
                    }
                }
                else if (responseType == typeof(StatusResponse)) // RPWS_EPCTRL_STATUS_RESPONSE
                {
                    // Reply to the status request sent after connect; each call status item
                    // records the endpoint's current call, and inactivity items may wake the
                    // endpoint.
                    if (innerResponse.IsOK())
                    {
                        foreach (BasicStatusResponse res in ((StatusResponse)innerResponse).value.responses)
                        {
                            object responseObj = res.GetExplicitResponseObject();
                            if (responseObj != null)
                            {
                                if (responseObj.GetType() == typeof(CallStatusResponse))
                                {
                                    // An active call stores its destination, which JoinMeeting
                                    // later compares against the requested meeting; no active call
                                    // clears it.
                                    if (((CallStatusResponse)responseObj).callInfo.isInCall)
                                    {
                                        alreadyJoinedDialString = ((CallStatusResponse)responseObj).callInfo.destinationCall;
                                    }
                                    else
                                    {
                                        alreadyJoinedDialString = string.Empty;
                                    }
                                }
                                else if (responseObj.GetType() == typeof(EpInactivityResponse))
                                {
                                    // Inactivity is handled the same way here and in the change
                                    // indication branch.
                                    ProcessEpInactivityResponse((EpInactivityResponse)responseObj);
                                }
                            }
                        }
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(StatusChangeIndication))// RPWS_EPCTRL_STATUS_CHANGE_INDICATION
                {
                    if (innerResponse.IsOK())
                    {
                        // Unprompted status changes from the endpoint; call-status items either
                        // record a new call or handle a call that has ended.
                        foreach (StatusChangeIndicationResponse res in ((StatusChangeIndication)innerResponse).value.responses)
                        {
                            object responseObj = res.GetExplicitResponseObject();
                            if (responseObj != null)
                            {
                                if (responseObj.GetType() == typeof(CallStatusResponse))
                                {
                                    if (((CallStatusResponse)responseObj).callInfo.isInCall)
                                    {
                                        alreadyJoinedDialString = ((CallStatusResponse)responseObj).callInfo.destinationCall;
                                    }
                                    else
                                    {
                                        // A call ending while joining or joined is either the
                                        // expected hang-up of the previous call or the end of the
                                        // meeting itself.
                                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINED ||
                                            CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                                        {
                                            string dialString = ((CallStatusResponse)responseObj).callInfo.destinationCall;
                                            // The ended call matches the recorded one if its
                                            // destination is empty, equal or in the same room; for
                                            // example, recorded "1234" and ended "abc:1234@xyz"
                                            // match, because the room part extracted is "1234".
                                            if (string.IsNullOrEmpty(dialString) || alreadyJoinedDialString.Equals(dialString) || this.IsSameVMR(dialString, alreadyJoinedDialString))
                                            {
                                                alreadyJoinedDialString = string.Empty;
                                                // When the hang-up command sent by JoinMeeting was
                                                // the last request and the join is still pending,
                                                // the old call is gone, so the meeting session join
                                                // proceeds.
                                                if (latestRequestType == RPWS_REQUEST_TYPE.RPWS_EPCTRL_COMMAND_REQUEST && CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                                                {
                                                    JoinMeetingCollab(currentMeetingID, currentMeetingPassword);
                                                }
                                            }
                                            else
                                            {
                                                // A call other than the recorded one ended, which is
                                                // treated as the meeting ending: the session is left
                                                // and listeners are told.
                                                alreadyJoinedDialString = string.Empty;
                                                this.LeaveMeeting();
                                                this.RaiseEvent(new MeetingEndedEventArgs());
                                            }
                                        }
                                        else
                                        {
                                            // Outside a meeting the end of a call only clears the
                                            // record.
                                            alreadyJoinedDialString = string.Empty;
                                        }
                                    }
                                }
                                else if (responseObj.GetType() == typeof(EpInactivityResponse))
                                {
                                    ProcessEpInactivityResponse((EpInactivityResponse)responseObj);
                                }
                            }
                        }
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(StatusIndication)) // RPWS_EPCTRL_STATUS_INDICATION
                {
                    if (innerResponse.IsOK())
                    {
                    }
                    else
                    {
                    }
                }
                else if (responseType == typeof(RpwsEpctrlCommandResponse))
                {
                }
                else if (responseType == typeof(MeetingStatusNotification))
                {
                    // Meeting notifications wrap one concrete object, and its runtime type picks
                    // the step below.
                    object responseObj = ((MeetingStatusNotification)innerResponse).value.GetExplicitResponseObject();
                    Type responseObjType = responseObj.GetType();
                    if (responseObjType == typeof(PrivilegesNotification))
                    {
                        // Privileges are acted on only straight after joining the meeting session,
                        // when the join was the last request and its reply was the last critical
                        // response.
                        if (latestRequestType == RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN &&
                            latestCriticalResponseType == typeof(JoinResponse))
                        {
                            if (this.currentJoinType == JOIN_TYPE.DIAL_OUT)
                            {
                                // Dial-out needs the room-control dial privilege; without it the
                                // join fails and returns to PAIRED.
                                bool allowDialOut = ((PrivilegesNotification)responseObj).value.RoomCtrlDial;
                                if (allowDialOut)
                                {
                                    // The location is set to the endpoint before the dial request,
                                    // and both are sent back to back, so latestRequestType ends as
                                    // the dial-to-endpoint request.
                                    SetMyLocationRequestData setLocationRequestInfo = new SetMyLocationRequestData(endpointID.ToString());
                                    DoRequest(RPWS_REQUEST_TYPE.RPWS_LOCATION_SET_MY_LOCATION, setLocationRequestInfo);
                                    EpData epData = new EpData(endpointID.ToString());
                                    DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_DIAL_TO_EP_REQUEST, epData);
                                }
                                else
                                {
                                    CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRED;
                                    ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_JOIN_FAILED"));
                                    LogManager.Debug("[RPWS] Current does not has priviledge to do Dialout!");
                                }
                            }
                            else if (this.currentJoinType == JOIN_TYPE.CLICK_TO_JOIN)
                            {
                                // In click-to-join mode the endpoint is told to dial the meeting's
                                // dial string with the stored PIN.
                                ClickToJoin(userID, currentDialString, currentMeetingPassword);
                            }
                        }
                    }
                    else if (responseObjType == typeof(DialedEpJoinedNotification))
                    {
                        // The meeting has dialled the endpoint in, which completes a dial-out
                        // join.
                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                        {
                            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.JOINED;
                            joiningTimeOutTimer.Stop();
                        }
                    }
                    else if (responseObjType == typeof(DialedEpLeftNotification))
                    {
                        // After a hang-up sent for a new join, the endpoint leaving lets the join
                        // continue; after a hang-up during unjoining, the meeting session is left.
                        if (latestRequestType == RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_HANG_UP_EP_REQUEST)
                        {
                            if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                            {
                                JoinMeetingCollab(currentMeetingID, currentMeetingPassword);
                            }
                            else if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.UNJOINING)
                            {
                                DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_LEAVE);
                            }
                        }
                        else
                        {
                            // An endpoint leaving without a hang-up request ends the meeting for a
                            // session that is joining or joined.
                            if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINED ||
                                CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                            {
                                alreadyJoinedDialString = string.Empty;
                                this.LeaveMeeting();
                                this.RaiseEvent(new MeetingEndedEventArgs());
                            }
                        }
                    }
                    else if (responseObjType == typeof(RestartNeededNotification))
                    {

                    }
                }
                else if (responseType == typeof(Unpair))
                {
                    // The endpoint side ended the pairing, so the status moves through UNPAIRING
                    // to UNPAIRED and the user is told.
                    CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRING;
                    CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.UNPAIRED;
                    ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_EP_DISCONNECT"));
                }
                else if (responseType == typeof(Error))
                {
                    // Error replies are sorted by key; most branches act only in a specific pair
                    // state and otherwise just forward the error.
                    RPWS_ERROR_KEY_TYPE errorCode = ((Error)innerResponse).GetErrorKeyType();

                    if (errorCode == RPWS_ERROR_KEY_TYPE.MEA_ERROR_INVALID_MEETING_PIN ||
                        errorCode == RPWS_ERROR_KEY_TYPE.MEA_ERROR_MISSING_MEETING_PIN)

                    {
                        // A missing or wrong PIN during the join stops the join timer and hands
                        // the error to listeners, who can ask for the PIN and join again.
                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING &&
                            latestRequestType == RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN)
                        {
                            joiningTimeOutTimer.Stop();
                            if (CCEResponseReceived != null)
                            {
                                CCEResponseReceived(this, new CCEResponseReceivedEventArgs(innerResponse));
                            }
                            // Returning here skips the forward at the end of the method, so
                            // listeners do not receive this error twice.
                            return;
                        }
                    }
                    else if (errorCode == RPWS_ERROR_KEY_TYPE.MEA_ERROR_INVALID_MEETING)
                    {
                        // An invalid meeting ID is retried as a direct call in click-to-join mode;
                        // in dial-out mode it ends the join with an invalid-ID message.
                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                        {
                            if (currentJoinType == JOIN_TYPE.CLICK_TO_JOIN)
                            {
                                // Set before the call so a successful ClickToJoinResponse can mark
                                // this as a point-to-point call.
                                isTryToP2PCall = true;
                                ClickToJoin(userID, currentDialString, currentMeetingPassword);
                            }
                            else
                            {
                                // Only a rejection of the join request itself ends the join; the
                                // same error after other requests is only forwarded.
                                if (latestRequestType == RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN)
                                {
                                    joiningTimeOutTimer.Stop();
                                    LeaveMeeting();
                                    ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_JOIN_INVALID_ID"));
                                }
                            }
                        }
                    }
                    else if (errorCode == RPWS_ERROR_KEY_TYPE.MEA_ERROR_RECOVERABLE)
                    {
                        // Any request other than one made while JOINED is resent after one second,
                        // whatever its type.
                        if (CCEStatusManager.Instance.PairStatus != CCE_PAIR_STATUS.JOINED)
                        {
                            // Resends latestRequestType and latestRequestObj as they stand, so the
                            // resend repeats the exact last request.
                            Thread.Sleep(1000);
                            DoRequest(latestRequestType, latestRequestObj);
                        }
                    }
                    else if (errorCode == RPWS_ERROR_KEY_TYPE.MEA_ERROR_SSO_AUTHENTICATION_FAILED)
                    {
                        // SSO failure during pairing stops the timeout, cancels pairing and
                        // reports an authentication error.
                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.PAIRING)
                        {
                            pairingTimeOutTimer.Stop();
                            CancelPairing();
                            ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_SSO_AUTH"));
                        }
                    }
                    else if (errorCode == RPWS_ERROR_KEY_TYPE.MEA_STATUS_EP_ALREADY_IN_ANOTHER_CALL)
                    {
                        // The endpoint is busy in another call, so the join stops and returns to
                        // PAIRED without leaving the meeting session.
                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                        {
                            joiningTimeOutTimer.Stop();
                            ThrowErrorMessage(StringUtils.GetString("RPD_PPCIP_FAREND_BUSY"));
                            CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRED;
                        }
                    }
                    else
                    {
                        // Any other error during a join ends it: the timer is stopped, the meeting
                        // session is left and a generic failure is reported.
                        if (CCEStatusManager.Instance.PairStatus == CCE_PAIR_STATUS.JOINING)
                        {
                            joiningTimeOutTimer.Stop();
                            LeaveMeeting();
                            ThrowErrorMessage(StringUtils.GetString("RPD_CCE_ERROR_JOIN_FAILED"));
                        }
                    }
                }
                else if (responseType == typeof(LogResponse))
                {
                }

                // Every reply except page log messages is forwarded after its state step has run,
                // so listeners see the updated pair status.
                if (responseType != typeof(LogResponse))
                {
                    RaiseEvent(innerResponse);
                }
            }
            catch (Exception e)
            {
                // A parse failure or handler exception is logged only; the reply is then neither
                // acted on nor forwarded.
                LogManager.Exception(e);
            }
        }

        /// <summary>
        /// Builds the script for a request by inserting the JSON of requestObj into the format for
        /// its type, logs it with secrets masked, evaluates it in the page and records it as the
        /// latest request.
        /// </summary>
        private bool DoRequest(RPWS_REQUEST_TYPE requestType, object requestObj = null)
        {
            bool result = false;

            try
            {
                // A type with no format is only logged and not sent, and the latest request is
                // left unchanged.
                string methodFormat = RpwsUtils.GetRequestMethodFormat(requestType);
                if (!String.IsNullOrEmpty(methodFormat))
                {
                    string paramStr = String.Empty;
                    if (requestObj != null)
                    {
                        paramStr = RpwsUtils.ConvertToJson(requestObj);
                    }
                    // With no requestObj the placeholder is filled with an empty string.
                    String request = String.Format(methodFormat, paramStr);

                    // Only the username and password login is masked by building a separate copy;
                    // the SSO login object takes the plain log branch.
                    if (requestType == RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN &&
                        (requestObj.GetType() == typeof(LoginRequestData)))
                    {
                        LoginRequestData maskedLogin = new LoginRequestData();
                        maskedLogin.username = ((LoginRequestData)requestObj).username;
                        maskedLogin.password = "******";
                        string paramStr2 = String.Format(methodFormat, RpwsUtils.ConvertToJson(maskedLogin));
                        LogManager.Debug(String.Format("[RPWS] : {0}", paramStr2));
                    }
                    else if (requestType == RPWS_REQUEST_TYPE.RPWS_EPCTRL_CLICK_TO_JOIN_REQUEST ||
                             requestType == RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN)
                    {
                        string paramStr2 = request;
                        // The PIN is masked only in the logged copy; the request sent to the page
                        // is left unchanged.
                        if (request.IndexOf("meetingPin", StringComparison.InvariantCultureIgnoreCase) > -1)
                        {
                            string[] strArr = request.Split(new Char[] { ':' });
                            if (strArr.Length > 0)
                            {
                                // Takes the text after the last colon, for example "4321"}}, and
                                // replaces every occurrence of it in the log copy with a masked
                                // value.
                                string pin = strArr[strArr.Length - 1];
                                paramStr2 = request.Replace(pin, "\"******\"}}");
                            }
                        }

                        LogManager.Debug(String.Format("[RPWS] : {0}", paramStr2));
                    }
                    else
                    {
                        LogManager.Debug(String.Format("[RPWS] : {0}", request));
                    }

                    // InvokeScript calls the page's eval function with the request text as its
                    // argument, so the request runs as JavaScript in the page.
                    webBrowser.InvokeScript("eval", new object[] { request });
                    // Recorded only after the script call returns without throwing, so a failed
                    // send does not change what the response branches expect.
                    latestRequestType = requestType;
                    latestRequestObj = requestObj;
                }
                else
                {
                    LogManager.Debug(String.Format("[RPWS] Unsupported request type [{0}]", requestType.ToString()));
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }
            return result;
        }

        /// <summary>
        /// Ends the endpoint's call according to the join type fixed at connect: a hang-up command
        /// for click-to-join, or a hang-up through the meeting for dial-out; any other join type
        /// sends nothing.
        /// </summary>
        private void HangupEndPoint(string userID, string epID)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug(String.Format("[RPWS] HangupEndPoint parameter userID = {0}, epID = {1}", userID, epID));

            // The two routes produce different follow-up replies, a status change indication or a
            // DialedEpLeftNotification, and both are handled in ProcessResponse.
            if (currentJoinType == JOIN_TYPE.CLICK_TO_JOIN)
            {
                CommandRequestData commandReuest = new CommandRequestData(userID);
                HangUpCommandObject hangupCommand = new HangUpCommandObject();
                commandReuest.commands.Add(hangupCommand);
                DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_COMMAND_REQUEST, commandReuest);
            }
            else if (currentJoinType == JOIN_TYPE.DIAL_OUT)
            {
                EpData epData = new EpData(epID);
                DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_HANG_UP_EP_REQUEST, epData);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Joins the meeting session by ID; an empty or null PIN is left out of the request
        /// entirely.
        /// </summary>
        private void JoinMeetingCollab(String meetingID, String meetingPinCode)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug(String.Format("[RPWS] JoinMeetingCollab paramater meetingID = {0}, meetingPinCode = ***", meetingID));

            LogManager.Debug("[BYOD performance check point] join start");

            MeetingCollabJoinRequestData requestData = new MeetingCollabJoinRequestData();
            requestData.meetingID = meetingID;
            // Leaving the PIN unset means the request carries no PIN field, so the PIN masking in
            // DoRequest finds nothing to mask.
            if (!String.IsNullOrEmpty(meetingPinCode))
            {
                requestData.meetingPin = meetingPinCode;
            }

            DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN, requestData);

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Asks which devices sit at the location; the DevicesFoundAtLocation branch continues
        /// pairing from the reply.
        /// </summary>
        private void GetEpIDListByLocationID(String locationID)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug(String.Format("[RPWS] GetEpIDListByLocationID parameter locationID = {0}", locationID));

            LogManager.Debug("[BYOD performance check point] FindDevicesByLocation start");
            LocationInfo locationInfo = new LocationInfo(locationID);
            DoRequest(RPWS_REQUEST_TYPE.RPWS_LOCATION_FIND_DEVICES_BY_LOCATION, locationInfo);

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Sends the connect request for the device found during pairing; the reply is handled in
        /// the ConnectResponse branch.
        /// </summary>
        private void ConnectEndPoint(String epID)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug(String.Format("[RPWS] ConnectEndPoint parameter epID = {0}", epID));

            LogManager.Debug("[BYOD performance check point] connect start");

            ConnectRequestData requestData = new ConnectRequestData();
            // The ID is sent as a number, so a non-numeric ID throws here instead of being sent.
            requestData.epId = int.Parse(epID);
            DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_CONNECT_REQUEST, requestData);
        }

        /// <summary>
        /// Chooses the login form from the stored password: empty means SSO, otherwise username and
        /// password.
        /// </summary>
        private void Login(String userName, String password)
        {
            LogManager.DebugMethodEnter();

            LogManager.Debug("[BYOD performance check point] login start");
            // An empty password picks the SSO request, which carries no credentials.
            if (String.IsNullOrEmpty(password))
            {
                SsoInfoData requestData = new SsoInfoData();
                DoRequest(RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN, requestData);
            }
            else
            {
                LoginRequestData requestData = new LoginRequestData();
                requestData.username = userName;
                requestData.password = password;
                DoRequest(RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN, requestData);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Requests the list of services the endpoint offers; the reply is checked in the
        /// RpwsServiceListResponse branch.
        /// </summary>
        private void GetServiceList()
        {
            LogManager.Debug("[BYOD performance check point] getservicelist start");
            DoRequest(RPWS_REQUEST_TYPE.RPWS_SERVICE_LIST_REQUEST);
        }

        /// <summary>
        /// Requests the version; the reply moves on to GetServiceList.
        /// </summary>
        private void GetVersion()
        {
            LogManager.Debug("[BYOD performance check point] getVersion start");
            DoRequest(RPWS_REQUEST_TYPE.RPWS_GET_VERSION);
        }

        /// <summary>
        /// Asks the endpoint for its current status, which fills alreadyJoinedDialString and may
        /// trigger a wake-up.
        /// </summary>
        private void EpctrlStatusRequest(string userID)
        {
            StatusRequestObject statusRequestObj = new StatusRequestObject(userID);
            DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_STATUS_REQUEST, statusRequestObj);
        }

        /// <summary>
        /// Sends a disconnect for the user only when one is logged in; before login it logs and
        /// returns.
        /// </summary>
        private void DisconnectEndPoint(String userID)
        {
            LogManager.DebugMethodEnter();

            if (userID != null)
            {
                LogManager.Debug(String.Format("[RPWS] DisconnectEndPoint parameter userID = {0}", userID));
                // The request is built from the field, which holds the same value as the parameter
                // at every call here.
                DisconnectRequestData requestData = new DisconnectRequestData(this.userID);
                DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_DISCONNECT_REQUEST, requestData);
            }
            else
            {
                LogManager.Debug(String.Format("[RPWS] DisconnectEndPoint parameter userID = null, not run this method."));
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Resets the helper's per-service results before asking every service for its version, so
        /// results from an earlier pairing do not count.
        /// </summary>
        private void CheckServiceVersion()
        {
            // Must run before the requests go out, because each reply records its result in the
            // helper.
            ServiceVersionHelper.Instance.ReInitialize();

            foreach (ServiceObject serviceObj in ServiceVersionHelper.Instance.GetServiceObjectListForCheck())
            {
                DoRequest(RPWS_REQUEST_TYPE.RPWS_SERVICE_VERSION_REQUEST, serviceObj);
            }
        }

        /// <summary>
        /// Has the endpoint dial the given dial string itself with the PIN; used both after
        /// privileges arrive and as the point-to-point fallback.
        /// </summary>
        private void ClickToJoin(string userID, string dialString, string meetingPin)
        {
            LogManager.Debug("[BYOD performance check point] ClickToJoin start");
            ClickToJoinRequestData requestData = new ClickToJoinRequestData(userID, dialString, meetingPin);
            DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_CLICK_TO_JOIN_REQUEST, requestData);
        }

        /// <summary>
        /// Asks the page to log every level named in this list; sent once during pairing, right
        /// after init.
        /// </summary>
        private void SetLogLevel()
        {
            LogLevelData requestData = new LogLevelData("error,info,trace,debug");
            DoRequest(RPWS_REQUEST_TYPE.RPWS_SET_LOG_LEVEL, requestData);
        }

        /// <summary>
        /// Sends a select-view request with a default data object.
        /// </summary>
        private void SetSelectView()
        {
            SelectViewData setSelectViewRequestInfo = new SelectViewData();
            DoRequest(RPWS_REQUEST_TYPE.RPWS_SELECT_VIEW, setSelectViewRequestInfo);
        }

        /// <summary>
        /// Wakes an inactive endpoint only while some pairing state is active, neither UNPAIRED nor
        /// UNKNOWN.
        /// </summary>
        private void ProcessEpInactivityResponse(EpInactivityResponse response)
        {
            if (response.isInactive)
            {
                if (CCEStatusManager.Instance.PairStatus != CCE_PAIR_STATUS.UNPAIRED &&
                    CCEStatusManager.Instance.PairStatus != CCE_PAIR_STATUS.UNKNOWN)
                {
                    WakeUp();
                    return;
                }
            }
        }

        /// <summary>
        /// Sends the wake request for the logged-in user's endpoint.
        /// </summary>
        private void WakeUp()
        {
            WakeUpEpData wakeUpRequest = new WakeUpEpData(userID);
            DoRequest(RPWS_REQUEST_TYPE.RPWS_EPCTRL_WAKE_EP, wakeUpRequest);
        }

        /// <summary>
        /// Delivers the text to listeners as an ErrorInfo through CCEResponseReceived; nothing is
        /// thrown, and with no subscriber the message is dropped.
        /// </summary>
        private void ThrowErrorMessage(String error)
        {
            if (CCEResponseReceived != null)
            {
                ErrorInfo errorInfo = new ErrorInfo();
                errorInfo.errorDescription = error;

                CCEResponseReceived(this, new CCEResponseReceivedEventArgs(errorInfo));
            }
        }

        /// <summary>
        /// Wraps any object in the event args and raises CCEResponseReceived; with no subscriber
        /// nothing happens.
        /// </summary>
        private void RaiseEvent(object obj)
        {
            if (CCEResponseReceived != null)
            {
                CCEResponseReceived(this, new CCEResponseReceivedEventArgs(obj));
            }
        }

        /// <summary>
        /// Extracts the room part of a dial string: the text after the first colon and before the
        /// first following at-sign; for example "abc:1234@xyz" gives "1234", "1234" stays "1234",
        /// and null or empty gives an empty string.
        /// </summary>
        private string GetVMRFromDialString(string dialStr)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(dialStr))
            {
                int firstIndex = dialStr.IndexOf(':');
                if (firstIndex >= 0)
                {
                    dialStr = dialStr.Substring(firstIndex + 1);
                }
                int secondIndex = dialStr.IndexOf('@');
                if (secondIndex >= 0)
                {
                    dialStr = dialStr.Substring(0, secondIndex);
                }
                result = dialStr;
            }
            return result;
        }

        /// <summary>
        /// True when Vmr equals the room part of dialString ignoring case; for example Vmr "1234"
        /// and dialString "ABC:1234@xyz" match.
        /// </summary>
        private bool IsSameVMR(string dialString, string Vmr)
        {
            bool result = false;
            if (Vmr.Equals(GetVMRFromDialString(dialString), StringComparison.InvariantCultureIgnoreCase))
            {
                result = true;
            }
            return result;
        }
        #endregion
    }
}
