/*
 * Follows one call session's status changes and, when the call disconnects, writes a call history
 * row describing it. The constructor subscribes to callStatusChanged and sets the direction from
 * the starting status. On connected it records the start time and marks the call as answered or
 * reached. On disconnected it unsubscribes, turns an unanswered call into missed or unreachable,
 * and copies rate, type, name and addresses from the session. It adds start time and duration if
 * the call ever connected, then stores the row through DBManager.
 */
using System;
using System.Collections.Generic;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.CallHistory
{
    class CallSessionRecorder
    {
        string _callID;
        ICallSession _callSession;

        DateTime _startTime;
        DateTime _endTime;
        Boolean _isValidDuration;

        Boolean _isAcceptedIncomingCall;
        Boolean _isOutgoingcallReached;

        CallHistoryDetailInfo _detailInfo;

        public string CallID
        {
            get { return _callID; }
            private set { _callID = value; }
        }

        public ICallSession CallSession
        {
            get { return _callSession; }
            private set { _callSession = value; }
        }

        public CallSessionRecorder(ICallSession callSession)
        {
            CallSession = callSession;
            CallID = callSession.callId;
            CallSession.callStatusChanged += onCallStatusChanged;

            _detailInfo = new CallHistoryDetailInfo();
            // Only incomingCall and acceptPending count as incoming here. Every other starting
            // status is taken as outgoing, which the default case below can still turn into
            // incoming.
            if (callSession.callStatus == CallStatus.incomingCall ||
                callSession.callStatus == CallStatus.acceptPending)
            {
                _detailInfo.CallDirection = CallDirection.IncomingCall;
            }
            else
            {
                _detailInfo.CallDirection = CallDirection.OutgoingCall;
            }

            _isAcceptedIncomingCall = false;
            _isOutgoingcallReached = false;
            _isValidDuration = false; 
        }

        void onCallStatusChanged(object sender, EventArgs args)
        {
            // The sender must be the concrete CallSession class, and any other ICallSession sender
            // is logged and ignored. The data below is read from the stored CallSession property
            // instead.
            CallSession callSession = sender as CallSession;
            if (callSession == null)
            {
                LogManager.Error("CallSessionRecorder::onCallStatusChanged session is null.");
                return;
            }

            switch (callSession.callStatus)
            {
                case CallStatus.connected:
                    // A second connected status restarts the clock, so the duration counts only
                    // from the last connect.
                    _startTime = DateTime.Now;
                    _isValidDuration = true;
                    if (_detailInfo.CallDirection == CallDirection.IncomingCall)
                    {
                        _isAcceptedIncomingCall = true;
                    }
                    if (_detailInfo.CallDirection == CallDirection.OutgoingCall)
                    {
                        _isOutgoingcallReached = true;
                    }
                    break;
                case CallStatus.disconnected:
                    // Unsubscribing first keeps a repeated disconnected status from writing a
                    // second history row.
                    CallSession.callStatusChanged -= onCallStatusChanged;
                    _endTime = DateTime.Now;
                    
                    if (_detailInfo.CallDirection == CallDirection.IncomingCall &&
                        _isAcceptedIncomingCall == false)
                    {
                        _detailInfo.CallDirection = CallDirection.IncomingCallMissed;
                    }

                    // An outgoing call that never reached connected is stored as unreachable.
                    if (_detailInfo.CallDirection == CallDirection.OutgoingCall && 
                        _isOutgoingcallReached == false)
                    {
                        _detailInfo.CallDirection = CallDirection.OutgoingCallUnreachable;
                    }

                    CallDirection callDirection = _detailInfo.CallDirection;

                    _detailInfo.CallRate = CallSession.callRate;
                    _detailInfo.CallType = CallSession.callType;

                    // A null display name is skipped, which leaves the field untouched.
                    if (CallSession.remoteAddressInfo.displayName != null)
                    {
                        _detailInfo.DisplayName = CallSession.remoteAddressInfo.displayName;
                    }

                    Dictionary<AddressType, string> addressDict = CallSession.remoteAddressInfo.addressMap;
                    string address = null;

                    // Each address kind is copied only when it is present and non-null, so absent
                    // kinds stay unset in the stored row.
                    if (addressDict.TryGetValue(AddressType.H323_ID, out address) && address != null)
                    {
                        _detailInfo.H323Alias = address;
                    }
                    if (addressDict.TryGetValue(AddressType.E_164_NUMBER, out address) && address != null)
                    {
                        _detailInfo.H323E164 = address;
                    }
                    if (addressDict.TryGetValue(AddressType.H323_URL, out address) && address != null)
                    {
                        _detailInfo.H323URL = address;
                    }
                    if (addressDict.TryGetValue(AddressType.TELEPHONE_NUMBER, out address) && address != null)
                    {
                        _detailInfo.SIPURI = address;
                    }
                    if (addressDict.TryGetValue(AddressType.IP_ADDRESS, out address) && address != null)
                    {
                        _detailInfo.IPAddress = address;
                    }

                    _detailInfo.CallDirection = callDirection;
                    if (_isValidDuration)
                    {
                        _detailInfo.StartTime = _startTime;
                        // Duration is stored in whole seconds, rounded by Convert.ToInt64: 90.4
                        // seconds stores 90 and 90.6 stores 91. A call that never connected keeps
                        // no start time or duration.
                        _detailInfo.Duration = Convert.ToInt64(_endTime.Subtract(_startTime).TotalSeconds);
                    }

                    UpdateCallHistoryTable();
                    break;
                default:
                    // Turns the recorder to incoming when the session later reports incomingCall,
                    // even if it began as outgoing.
                    if (callSession.callStatus == CallStatus.incomingCall)
                        _detailInfo.CallDirection = CallDirection.IncomingCall;
                    break;
            }
        }

        void UpdateCallHistoryTable()
        {
            // The detail row is inserted before the group info is updated from the same object.
            DBManager.Instance.CallHistoryTable.InsertDetailInfo(_detailInfo);
            DBManager.Instance.CallHistoryTable.UpdateGroupInfo(_detailInfo);
        }
    }
}
