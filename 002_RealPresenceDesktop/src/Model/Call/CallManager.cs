/*
 * Keeps the list of live call sessions and routes engine events to them. Terminal status events
 * are matched to a session by call id. Incoming calls create sessions that are kept or hung up
 * depending on room-device and CCE pairing state, and outgoing dials create at most one session.
 * Each session's status and unreached events come back here, where closed or unreached sessions
 * are ended in the engine, unsubscribed, disposed and removed from the shared collection. Status
 * changes also drive audio device selection, the HID handler and the face-lighten engine, and the
 * call type is saved as a preference when a call rings or connects.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Telstar;

using System.Windows;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.Model.Call
{
    class CallManager: ICallManager
    {
        /// <summary>
        /// Shared by the event handlers and dialTerminal and exposed as callSessions;
        /// ObservableCollection raises CollectionChanged on every add and remove, so observers see
        /// each session come and go.
        /// </summary>
        private ObservableCollection<ICallSession> _callSessions;
        private RealPresenceDesktop.ServiceEngine.ICallEventDispatcher _callEventDispatcher;
        private RealPresenceDesktop.ServiceEngine.ICallEngine _callEngine;
        private RealPresenceDesktop.ServiceEngine.IMediaEventDispatcher _mediaEventDispatcher;
        private RealPresenceDesktop.ServiceEngine.IMediaEngine _mediaEngine;

        /// <summary>
        /// Only dialTerminal checks this cap; incoming calls are added without comparing against
        /// it.
        /// </summary>
        private readonly int _maxSessionNumber = 1;// initially, we only want to support ONE call
        /// <summary>
        /// Guards the collection in FindReqTargetSession and in the incoming-call add.
        /// </summary>
        private object _callSessionCollectionChangeLock = new object();

        private ISmartPairingManager smartPairingMgr = SmartPairingManager.SharedInstance();

        /// <summary>
        /// Set on each dialTerminal call and saved as the last used type when a session reports
        /// TSConnected, so it holds the type of the most recent dial.
        /// </summary>
        private CallType _callType;

        public CallManager(ICallEventDispatcher callEventDispatcher,
                           IMediaEventDispatcher mediaEventDispatcher,
                           ICallEngine callEngine,
                           IMediaEngine mediaEngine)
        {
            _callSessions = new ObservableCollection<ICallSession>();

            _callEventDispatcher = callEventDispatcher;
            _callEngine = callEngine;
            _mediaEventDispatcher = mediaEventDispatcher;
            _mediaEngine = mediaEngine;

            // Engine events enter only through these three handlers; every other path here starts
            // from them or from dialTerminal.
            _callEventDispatcher.terminalStatusChanged += new EventHandler<TerminalStatusChangedEventArgs>(onTerminalStatusChanged);
            _callEventDispatcher.incomingCallEvent += new EventHandler<IncomingCallEventArgs>(onIncomingCallEvent);
            _callEventDispatcher.BadSpeakerNotifyRecieved += new EventHandler(onBadSpeakerNotifyRecieved);
        }

        private void onBadSpeakerNotifyRecieved(object sender, EventArgs e)
        {
            // Only the first session is told, which matches the one-session cap on outgoing calls.
            if (callSessions != null && callSessions.Count > 0)
            {
                callSessions[0].HandleSpeakerBadNotify();
            }
        }

        // find the terminalStatusChanged request 
        private CallSession FindReqTargetSession(String id)
        {
            // Linear search by call id under the collection lock; returns null when no session
            // matches, and the caller then drops the event.
            CallSession targetSession = null;
            lock (_callSessionCollectionChangeLock)
            {
                foreach (CallSession session in _callSessions)
                {
                    if (session.callId.Equals(id))
                    {
                        targetSession = session;
                        break;
                    }
                }
            }
            return targetSession;
        }
        private void onTerminalStatusChanged(object sender, TerminalStatusChangedEventArgs args)
        {
            TerminalStatusChangedReq request = args.TerminalStatus;
            LogManager.Debug("CallManager handle TerminalStatusChanged {0}", request.terminalStatus.ToString());
            CallSession reqTargetSession = FindReqTargetSession(request.Call.callId);
            // Events for call ids with no session here are ignored.
            if (reqTargetSession != null)
            {
                //this check is used for recall callrate. While if h323 call unreached and sip call reached
                // sip call rate will crash immediately. asume if h323 call unreached, dont try other call protocal.
                if (reqTargetSession.callStatus == CallStatus.dialPending && request.terminalStatus == TerminalStatus.TSClosed && ModuleContext.Instance.PlaceCallAssistant.NeedRecall)
                {
                    // While PlaceCallAssistant.NeedRecall is set, a dialPending call that closes
                    // is torn down here without passing TSClosed to the session, and CallUnreached
                    // lets the listener try again. The order is: end the call in the engine,
                    // unsubscribe so later status events from it are not handled, dispose, then
                    // remove it.
                    _callEngine.callOver(reqTargetSession.callId);
                    reqTargetSession.callStatusChanged -= new EventHandler(onCallStatusChanged);
                    reqTargetSession.Dispose();
                    _callSessions.Remove(reqTargetSession);
                    if (CallUnreached != null)
                        CallUnreached(this, null);
                    return;
                }

                // TSConnected records the type chosen at the last dialTerminal, and TSRinging
                // records the type reported in the terminal info; other statuses save nothing.
                if (request.terminalStatus == TerminalStatus.TSConnected)
                {
                    // Each call may be smartpoarling call, pc-based call.
                    SaveLastUsedCallType( _callType);
                }
                else if (request.terminalStatus == TerminalStatus.TSRinging)
                {
                    SaveLastUsedCallType(request.TerminalInfo.callType);
                }

                // Every status, including the two above, is then passed on to the session.
                reqTargetSession.HandleTerminalStatusChanged(request);
            }
        }

        private void onIncomingCallEvent(object sender, IncomingCallEventArgs args)
        {
            IncomingCallReq request = args.IncomingCall;
            // The session is built and fed the request before the pairing check, so a rejected
            // call is hung up through its own session; only accepted sessions join the collection.
            CallSession newSession = new CallSession(request.Call.callId, _callEngine, _mediaEventDispatcher, _mediaEngine);
            if (newSession != null)
            {
                //add callSession Change handler
                newSession.callStatusChanged += new EventHandler(onCallStatusChanged);
                newSession.HandleIncomingCallReq(request);

                // Incoming calls are rejected while the room device is in any state other than
                // Disconnected, or while CCE pairing is neither UNKNOWN nor UNPAIRED.
                if (smartPairingMgr.ConnectionStatus != RoomDeviceConnectionStatus.Disconnected
                    || (ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNKNOWN && ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNPAIRED))
                {
                    newSession.hangUp();
                }
                else
                {
                    //add to call session collection
                    lock (_callSessionCollectionChangeLock)
                    {
                        _callSessions.Add(newSession);
                    }
                }
            }
        }

        public string dialTerminal(CallType callType, AddressType adressType, string address, string callerName, int rate)
        {
            // Returned unchanged when the session cap is reached. For example, with one session
            // already listed, 1 < 1 fails and the caller gets "FAILED".
            string result = DialTerminalResult.FAILED.ToString();

            _callType = callType;
            // With a room device connected, the call is handed to room control and the address
            // itself is returned instead of a result code; no local session is created.
            if (smartPairingMgr.ConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                smartPairingMgr.RoomControl.sendCallCommand(address);
                return address;
            }

            if (_callSessions.Count < _maxSessionNumber)
            {
                // The engine allocates the call id first, so the session is keyed by it for later
                // terminal status events.
                string newId = _callEngine.createCall();
                CallSession newSession = new CallSession(newId, _callEngine, _mediaEventDispatcher, _mediaEngine);
                if (newSession != null)
                {
                    newSession.callStatusChanged += onCallStatusChanged;
                    newSession.callUnreached += newCall_callUnreached;
                    // Added before dialing so that terminal status events for this id can be
                    // matched as soon as the dial starts.
                    _callSessions.Add(newSession);
                    result = newSession.dialTerminal(callType, adressType, address, callerName, rate);
                }
            }
            return result;
        }

        // This will remove the unreached call
        void newCall_callUnreached(object sender, EventArgs e)
        {
            // Raised by a session whose dial failed. The teardown mirrors the recall case in
            // onTerminalStatusChanged, and CallUnreached is raised even when the sender is not a
            // CallSession.
            CallSession callSession = sender as CallSession;
            // if dial has some error, please remove it.
            if (callSession != null)
            {
                _callEngine.callOver(callSession.callId);
                callSession.callStatusChanged -= onCallStatusChanged;
                callSession.Dispose();
                _callSessions.Remove(callSession);
            }

            if (CallUnreached != null)
                CallUnreached(this, null);
        }

        private void SaveLastUsedCallType( CallType type)
        {
            // Stores the enum name; for example, CallType.H323 is saved as "H323".
            PreferenceItem oPref = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.LAST_USED_CALL_TYPE);
            oPref.ChangeValueAndNotify(type.ToString(), null);
        }

        public ObservableCollection<ICallSession> callSessions { get { return _callSessions; } }

        public bool Callbar { get; set; } = true;

        /// <summary>
        /// The target's "sip:" or "h323:" prefix picks the protocol; a target without one is
        /// dialled as SIP, the protocol of the web client's meetings.
        /// </summary>
        public string MakePolyRpwsCall(View.RPWS.MakeCallCmdParameter param)
        {
            // A missing or blank target fails at once with ILLEGAL_ADDRESS_INFO and never reaches
            // PlaceCall.
            if (param == null || string.IsNullOrWhiteSpace(param.OriginalTarget))
            {
                return DialTerminalResult.ILLEGAL_ADDRESS_INFO.ToString();
            }

            string target = param.OriginalTarget.Trim();
            CallType callType = CallType.SIP;
            // The prefix checks ignore case and the remainder is trimmed again. For example, "
            // H.323: room42 " dials H323 to "room42", while "sip:room7" and a bare "room7" both
            // dial SIP to "room7".
            if (target.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
            {
                target = target.Substring(4).Trim();
            }
            else if (target.StartsWith("h323:", StringComparison.OrdinalIgnoreCase))
            {
                callType = CallType.H323;
                target = target.Substring(5).Trim();
            }
            else if (target.StartsWith("h.323:", StringComparison.OrdinalIgnoreCase))
            {
                callType = CallType.H323;
                target = target.Substring(6).Trim();
            }

            LogManager.Debug("CallManager::MakePolyRpwsCall {0} call to {1}", callType, target);
            // A null CallName is passed as an empty string, and the last PlaceCall argument is
            // false on every call from here.
            return ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, target, param.CallName ?? string.Empty, false);
        }

        /// <summary>
        /// Raised with null args after an unreached session is removed, both from the recall path
        /// and from a session's callUnreached event.
        /// </summary>
        public event EventHandler CallUnreached;

        private void onCallStatusChanged(object sender, EventArgs args)
        {
            CallSession callSession = sender as CallSession;
            if (callSession != null)
            {
                // when call is active, apply audio input and output by preference.
                string usePPCIP = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.ENABLE_PPCIP);
                // Boolean.Parse throws FormatException unless the text is a boolean literal such
                // as "True" or "false", so both PPCIP preferences must hold one.
                bool bUsePPCIP = Boolean.Parse(usePPCIP);
                string autoDetectPPCIP = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.ENABLE_PPCIP_AUTO_DETECT);
                bool bAutoDetectPPCIP = Boolean.Parse(autoDetectPPCIP);
                // Audio input and output are re-applied from preferences only when both PPCIP
                // settings are on and the call is in one of the four states from dialing to
                // connected.
                if (bUsePPCIP && bAutoDetectPPCIP)
                {
                    if (callSession.callStatus == CallStatus.dialPending
                    || callSession.callStatus == CallStatus.ringing
                    || callSession.callStatus == CallStatus.incomingCall
                    || callSession.callStatus == CallStatus.connected)
                    {
                        ModuleContext.Instance.AVInputOutputManager.SetAudioInputByPreference();
                        ModuleContext.Instance.AVInputOutputManager.SetAudioOutputByPreference();
                    }
                }

                //remove session if it is closed.
                if (callSession.callStatus == CallStatus.closed)
                {
                    // The session is unsubscribed first so that any later status event from it is
                    // not handled here, then disposed and removed from the shared collection.
                    callSession.callStatusChanged -= onCallStatusChanged;
                    callSession.Dispose();
                    _callSessions.Remove(callSession);
                }
                // send call status changes to Telestar.
                HIDHandler.GetInstance().hidRecvMsgFromRPDCallStatus(callSession.callStatus);
                // Face brightening and video fencing follow the call.
                ServiceEngineFactory.Instance().GetFaceLightenEngine().onCallStatusChanged(sender, args);
            }
        }
    }
}
