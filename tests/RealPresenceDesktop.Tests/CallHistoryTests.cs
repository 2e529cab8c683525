/*
 * These tests drive the call manager the way the engine does: by raising incomingCallEvent or
 * calling dialTerminal, and then setting callStatus values in order on each session. A
 * CallSessionRecorder, attached through the CollectionChanged handler in the constructor, sees
 * every session that joins callSessions and records the calls. The history manager, obtained by
 * reflection from CallHistoryManager.Instance, then groups calls by caller and direction. The
 * harness is started in the constructor and finished in Dispose.
 */
using System;
using System.Linq;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.schema;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// Calls recorded from their sessions' status changes (CallSessionRecorder) and listed by the
    /// call history manager.
    /// </summary>
    public class CallHistoryTests : IDisposable
    {
        /// <summary>
        /// This is read through ModelHarness.Static from the static Instance member, not created by
        /// the test.
        /// </summary>
        private readonly ICallHistoryManager _history;

        public CallHistoryTests()
        {
            ModelHarness.Start();
            ModelHarness.ReadyToCall();
            _history = (ICallHistoryManager)ModelHarness.Static("RealPresenceDesktop.Model.CallHistory.CallHistoryManager", "Instance");
            // A recorder for each session that joins the call manager's list, as CallHistoryRecorder
            // attaches it; that class reads App.CallCommand, and App has fields of WPF view types.
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged += (sender, e) =>
            {
                // NewItems is null when sessions are removed, so the empty array skips those
                // events.
                foreach (object session in e.NewItems ?? new object[0])
                {
                    ModelHarness.New("RealPresenceDesktop.Model.CallHistory.CallSessionRecorder", session);
                }
            };
        }

        public void Dispose()
        {
            ModelHarness.Finish();
        }

        /// <summary>
        /// The engine's IncomingCallReq, as the call manager receives it from the event dispatcher.
        /// </summary>
        private static ICallSession IncomingCall(string callId, string caller, string sipAddress, string e164)
        {
            IncomingCallReq request = new IncomingCallReq();
            request.Call = new RealPresenceDesktop.XMLAPI.schema.Call { callId = callId };
            request.TerminalInfo = new TerminalInfo
            {
                terminalId = "terminal-" + callId,
                callType = CallType.SIP,
                callRate = 768,
                srcDisplayName = caller,
                sipAddress = sipAddress,
                e164Number = e164,
                h323Alias = string.Empty,
                ipAddress = "10.0.0.9",
            };
            // The event is raised by name on the call manager, with a null sender.
            ModelHarness.Events.RaiseTo(ModuleContext.Instance.CallManager, "incomingCallEvent", null, new IncomingCallEventArgs(request));
            // Single throws unless exactly one session has this callId.
            return ModuleContext.Instance.CallManager.callSessions.Single(s => s.callId == callId);
        }

        private static ICallSession Placed(CallType callType, AddressType addressType, string address, string name)
        {
            // The rate of 512 is the value later expected as CallRate on the placed call.
            Assert.Equal("OK", ModuleContext.Instance.CallManager.dialTerminal(callType, addressType, address, name, 512));
            // Single() needs the list to be empty before dialling; earlier closed calls have
            // already left it.
            return ModuleContext.Instance.CallManager.callSessions.Single();
        }

        /// <summary>
        /// The statuses HandleTerminalStatusChanged gives a session on the engine's TSConnected
        /// and TSDisconnected notices (disconnected, then closed once the call is over); that
        /// method names WPF's Thickness for the video area and cannot run here.
        /// </summary>
        private static void Status(ICallSession session, params CallStatus[] statuses)
        {
            foreach (CallStatus status in statuses)
            {
                // The property is set through the session's runtime type, one status at a time, so
                // the recorder sees each change.
                session.GetType().GetProperty("callStatus").SetValue(session, status);
            }
        }

        [Fact]
        public void AnsweredCallsAreRecordedOnceEachAndListedUnderTheirCaller()
        {
            foreach (string callId in new[] { "in-1", "in-2" })
            {
                ICallSession call = IncomingCall(callId, "Ada Lovelace", "sip:ada@corp.example", "1002");
                call.acceptCall();
                // Accepting only moves the session to acceptPending; connected is set afterwards.
                Assert.Equal(CallStatus.acceptPending, call.callStatus);
                Status(call, CallStatus.connected, CallStatus.disconnected, CallStatus.closed);
                // A further status after the call ended records nothing more.
                Status(call, CallStatus.disconnected);
            }
            // Each closed call left the call manager's list.
            Assert.Empty(ModuleContext.Instance.CallManager.callSessions);

            // Both calls share the caller and the direction, so they form one group with two
            // details.
            CallHistoryGroupInfo group = Assert.Single(_history.GetGroupInfo());
            Assert.Equal("Ada Lovelace", group.DisplayName);
            Assert.Equal(CallType.SIP, group.CallType);
            Assert.Equal(CallDirection.IncomingCall, group.Direction);
            Assert.Equal(2, _history.NumberOfDetailInfoInGroup(group));
            CallHistoryDetailInfo[] calls = _history.GetDetailInfoOfGroup(group);
            Assert.Equal(2, calls.Length);
            foreach (CallHistoryDetailInfo call in calls)
            {
                Assert.Equal("sip:ada@corp.example", call.SIPURI);
                Assert.Equal("1002", call.H323E164);
                Assert.Equal("10.0.0.9", call.IPAddress);
                Assert.Equal(768, call.CallRate);
                // Connection and closing happen at almost the same moment, so only a non-negative
                // duration is checked.
                Assert.True(call.Duration >= 0);
            }
        }

        [Fact]
        public void MissedPlacedAndUnreachedCallsAreListedApartUntilTheHistoryIsCleared()
        {
            ICallSession missed = IncomingCall("in-3", "Alan Turing", "sip:alan@corp.example", string.Empty);
            // Disconnected without ever being connected makes this incoming call a missed call,
            // with duration 0.
            Status(missed, CallStatus.disconnected, CallStatus.closed);

            ICallSession placed = Placed(CallType.H323, AddressType.E_164_NUMBER, "2001", "Room 1");
            Status(placed, CallStatus.ringing, CallStatus.connected, CallStatus.disconnected, CallStatus.closed);

            ICallSession unanswered = Placed(CallType.SIP, AddressType.IP_ADDRESS, "10.0.0.7", "Room 2");
            // Ringing and then disconnected without connecting places this outgoing call in
            // OutgoingCallUnreachable.
            Status(unanswered, CallStatus.ringing, CallStatus.disconnected, CallStatus.closed);

            CallHistoryGroupInfo[] groups = _history.GetGroupInfo();
            // The three calls differ in direction, so each forms its own group.
            Assert.Equal(3, groups.Length);
            Assert.Equal("Room 2", groups.Single(g => g.Direction == CallDirection.OutgoingCallUnreachable).DisplayName);
            CallHistoryGroupInfo missedGroup = groups.Single(g => g.Direction == CallDirection.IncomingCallMissed);
            Assert.Equal("Alan Turing", missedGroup.DisplayName);
            Assert.Equal(0, Assert.Single(_history.GetDetailInfoOfGroup(missedGroup)).Duration);
            CallHistoryGroupInfo placedGroup = groups.Single(g => g.Direction == CallDirection.OutgoingCall);
            Assert.Equal("Room 1", placedGroup.DisplayName);
            CallHistoryDetailInfo placedCall = Assert.Single(_history.GetDetailInfoOfGroup(placedGroup));
            Assert.Equal(CallType.H323, placedCall.CallType);
            Assert.Equal("2001", placedCall.H323E164);
            Assert.Equal(512, placedCall.CallRate);

            // DeleteRecord clears every group and every detail.
            _history.DeleteRecord();
            Assert.Empty(_history.GetGroupInfo());
            // A group the list still shows after the history was cleared has no calls left.
            Assert.Equal(0, _history.NumberOfDetailInfoInGroup(placedGroup));
            Assert.Empty(_history.GetDetailInfoOfGroup(placedGroup));
        }
    }
}
