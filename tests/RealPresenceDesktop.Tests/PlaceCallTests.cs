/*
 * Each test gets its own data folder and model start, made ready to call with H.323 and SIP
 * provisioned and a default rate of 768. Calls are placed through the PlaceCallAssistant the model
 * built. The tests then check the requests the loopback call-control engine recorded and the
 * sessions the call manager holds. Place places one call and clears the session, so several calls
 * fit in one test.
 */
using System;
using System.Linq;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.Startup;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;
using RealPresenceDesktop.XMLAPI.schema;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// What PlaceCallAssistant makes of a dial string or a contact's addresses: the call the
    /// call manager places and the dial request the call-control engine receives.
    /// </summary>
    public class PlaceCallTests : IDisposable
    {
        /// <summary>
        /// Read from ModuleContext after start-up, so it sees the provisioned values and
        /// preferences the constructor sets.
        /// </summary>
        private readonly IPlaceCallAssistant _assistant;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts a fresh model in a fresh
        /// data folder. Start must come first: the preferences and provision data set here live in
        /// the managers it builds.
        /// </summary>
        public PlaceCallTests()
        {
            ModelHarness.Start();
            ModelHarness.ReadyToCall();
            // Both call types are enabled in the provision data; the refusal test switches SIP off
            // the same way.
            ModelHarness.Provision(PreferenceKey.ENABLE_H323, "True");
            ModelHarness.Provision(PreferenceKey.ENABLE_SIP, "True");
            // Read as the dial rate: with this value the first dial asks for 768.
            ModelHarness.SetPreference(PreferenceKey.DEFAULT_CALL_RATE, "CALLRATE768");
            _assistant = ModuleContext.Instance.PlaceCallAssistant;
        }

        /// <summary>
        /// Runs after each test and puts the process-wide client state back for other test classes.
        /// </summary>
        public void Dispose()
        {
            ModelHarness.Finish();
        }

        /// <summary>
        /// Places one call and returns what the engine was asked to dial; the call ends at once so
        /// the next one may be placed (the call manager allows one call).
        /// </summary>
        private DialTerminalReq Place(CallType callType, string dialString)
        {
            // Only this call's requests remain, so exactly one DialTerminalReq is expected.
            ModelHarness.CallControl.Reset();
            Assert.Equal(DialTerminalResult.OK.ToString(), _assistant.PlaceCall(callType, dialString, "Ada"));
            // Empties the call manager's sessions so the next PlaceCall is not refused while a
            // call is up.
            ModuleContext.Instance.CallManager.callSessions.Clear();
            // Assert.Single fails if the assistant dialled more or less than once, and returns the
            // one request.
            return Assert.Single(ModelHarness.CallControl.RequestsOf<DialTerminalReq>());
        }

        [Fact]
        public void ADialStringIsDialledWithTheAddressTypeItIsAndTheDefaultRate()
        {
            // With the request list empty, index 0 and 1 are this call's CreateCallReq and
            // DialTerminalReq.
            ModelHarness.CallControl.Reset();
            Assert.Equal(DialTerminalResult.OK.ToString(), _assistant.PlaceCall(CallType.H323, "1002##45", "Ada"));

            // A call is created first, then its terminal dialled.
            Assert.IsType<CreateCallReq>(ModelHarness.CallControl.Requests[0]);
            // The loopback engine answers CreateCallReq with a new "call-N" id; the dial carries
            // it, and it is the session's callId checked below.
            DialTerminalReq dial = Assert.IsType<DialTerminalReq>(ModelHarness.CallControl.Requests[1]);
            Assert.Equal(CallType.H323, dial.callType);
            Assert.Equal(AddressType.E_164_NUMBER, dial.addressType);
            Assert.Equal("1002##45", dial.address);
            Assert.Equal(768, dial.rate);
            Assert.Equal(CallMode.h320, dial.callMode);
            ICallSession call = Assert.Single(ModuleContext.Instance.CallManager.callSessions);
            Assert.Equal(dial.callId, call.callId);
            Assert.Equal(CallStatus.dialPending, call.callStatus);
            Assert.Equal("Ada", call.remoteAddressInfo.displayName);
            ModuleContext.Instance.CallManager.callSessions.Clear();

            // The address type follows the string's form: an IPv4 address with "##" extension is
            // IP_ADDRESS, name@domain is TELEPHONE_NUMBER over SIP and H323_URL over H.323, a bare
            // name is H323_ID.
            Assert.Equal(AddressType.IP_ADDRESS, Place(CallType.SIP, "172.24.191.123##2231").addressType);
            Assert.Equal(AddressType.TELEPHONE_NUMBER, Place(CallType.SIP, "ada@corp.example").addressType);
            Assert.Equal(AddressType.H323_URL, Place(CallType.H323, "room1@corp.example").addressType);
            Assert.Equal(AddressType.H323_ID, Place(CallType.H323, "Boardroom").addressType);

            // Rates stored under names that are no rate any more are mapped to one.
            ModelHarness.SetPreference(PreferenceKey.DEFAULT_CALL_RATE, "CALLRATE64");
            // CALLRATE64 dials at 64 with call mode h323, where 768 gave h320.
            DialTerminalReq audio = Place(CallType.SIP, "ada@corp.example");
            Assert.Equal(64, audio.rate);
            Assert.Equal(CallMode.h323, audio.callMode);
            ModelHarness.SetPreference(PreferenceKey.DEFAULT_CALL_RATE, "CALLRATE192");
            // CALLRATE192 is dialled at 256.
            Assert.Equal(256, Place(CallType.SIP, "ada@corp.example").rate);
        }

        [Fact]
        public void AContactIsDialledAtTheAddressItsProtocolPrefers()
        {
            // Over H.323 the E.164 number "2001" is chosen before the other addresses.
            AddressInfos room = new AddressInfos("2001", "room1", "room1@corp.example", "sip:room1@corp.example", "10.1.2.3");

            ModelHarness.CallControl.Reset();
            Assert.Equal(DialTerminalResult.OK.ToString(), _assistant.PlaceCall(CallType.H323, room, "Room 1"));
            DialTerminalReq dial = Assert.Single(ModelHarness.CallControl.RequestsOf<DialTerminalReq>());
            Assert.Equal("2001", dial.address);
            Assert.Equal(AddressType.E_164_NUMBER, dial.addressType);
            ModuleContext.Instance.CallManager.callSessions.Clear();

            // Absent addresses are kept as "(null)"; with no registered SIP server the IP address
            // goes before the URI.
            AddressInfos noE164 = new AddressInfos("(null)", "room1", "(null)", "sip:room1@corp.example", "10.1.2.3");
            ModelHarness.CallControl.Reset();
            // Without an E.164 number the H.323 dial falls to the second address, "room1".
            _assistant.PlaceCall(CallType.H323, noE164, "Room 1");
            Assert.Equal("room1", ModelHarness.CallControl.RequestsOf<DialTerminalReq>().Single().address);
            ModuleContext.Instance.CallManager.callSessions.Clear();
            ModelHarness.CallControl.Reset();
            _assistant.PlaceCall(CallType.SIP, noE164, "Room 1");
            DialTerminalReq sip = ModelHarness.CallControl.RequestsOf<DialTerminalReq>().Single();
            Assert.Equal("10.1.2.3", sip.address);
            Assert.Equal(AddressType.IP_ADDRESS, sip.addressType);
        }

        [Fact]
        public void AnUnreachedCallIsDialledAgainOverTheOtherProtocol()
        {
            // The engine turns the H.323 dial down; the recall then dials the room's SIP address.
            ModelHarness.CallControl.Answer<DialTerminalReq>(request => new DialTerminalResp
            {
                terminalId = request.callType == CallType.H323 ? "exception:UNREACHABLE" : "terminal-sip",
            });
            AddressInfos room = new AddressInfos("2001", "(null)", "(null)", "sip:room1@corp.example", "(null)");

            // PlaceCall still reports OK although the first dial was turned down, since the recall
            // over SIP is placed within the same call.
            Assert.Equal(DialTerminalResult.OK.ToString(), _assistant.PlaceCall(CallType.H323, room, "Room 1", true));

            DialTerminalReq[] dials = ModelHarness.CallControl.RequestsOf<DialTerminalReq>().ToArray();
            Assert.Equal(2, dials.Length);
            Assert.Equal(CallType.H323, dials[0].callType);
            Assert.Equal("2001", dials[0].address);
            Assert.Equal(CallType.SIP, dials[1].callType);
            Assert.Equal("sip:room1@corp.example", dials[1].address);
            // The recall dials the SIP URI, typed TELEPHONE_NUMBER like other SIP addresses with
            // an "@".
            Assert.Equal(AddressType.TELEPHONE_NUMBER, dials[1].addressType);
            // The unreached call was ended with the engine and dropped; the recall is the call.
            Assert.Equal(dials[0].callId, Assert.Single(ModelHarness.CallControl.RequestsOf<CallOverReq>()).callId);
            ICallSession call = Assert.Single(ModuleContext.Instance.CallManager.callSessions);
            Assert.Equal(dials[1].callId, call.callId);
            // After the recall the assistant no longer needs one and marks itself as in recall.
            Assert.False(_assistant.NeedRecall);
            Assert.True(_assistant.InRecall);

            // A dial the engine takes, then closes before the call is reached, is recalled too.
            ModuleContext.Instance.CallManager.callSessions.Clear();
            ModelHarness.CallControl.Reset();
            Assert.Equal(DialTerminalResult.OK.ToString(), _assistant.PlaceCall(CallType.H323, room, "Room 1", true));
            string callId = ModelHarness.CallControl.RequestsOf<DialTerminalReq>().Single().callId;
            // The engine's notification that the dialled terminal closed, for the call id just
            // dialled.
            TerminalStatusChangedReq closed = new TerminalStatusChangedReq { Call = new RealPresenceDesktop.XMLAPI.schema.Call { callId = callId }, terminalStatus = TerminalStatus.TSClosed };
            ModelHarness.Events.RaiseTo(ModuleContext.Instance.CallManager, "terminalStatusChanged", null, new TerminalStatusChangedEventArgs(closed));
            Assert.Equal(callId, Assert.Single(ModelHarness.CallControl.RequestsOf<CallOverReq>()).callId);
            // Index 1 is the recall, as the request list was reset before this second call.
            Assert.Equal(CallType.SIP, ModelHarness.CallControl.RequestsOf<DialTerminalReq>()[1].callType);
            Assert.NotEqual(callId, Assert.Single(ModuleContext.Instance.CallManager.callSessions).callId);
        }

        [Fact]
        public void ADialStringTheAssistantRefusesNeverReachesTheEngine()
        {
            // An empty dial string is refused, and so is an H.323 call to a contact whose only
            // address is a SIP URI.
            Assert.Equal(DialTerminalResult.ILLEGAL_ADDRESS_INFO.ToString(), _assistant.PlaceCall(CallType.H323, string.Empty, "Ada"));
            Assert.Equal(DialTerminalResult.ILLEGAL_ADDRESS_INFO.ToString(), _assistant.PlaceCall(CallType.H323, new AddressInfos("(null)", "", null, "sip:ada@corp.example", "(null)"), "Ada"));

            // Switching SIP off in the provision data disables the call type, so a SIP dial string
            // is refused.
            ModelHarness.Provision(PreferenceKey.ENABLE_SIP, "False");
            Assert.False(_assistant.IsCallTypeEnable(CallType.SIP));
            Assert.Equal(DialTerminalResult.ILLEGAL_ADDRESS_INFO.ToString(), _assistant.PlaceCall(CallType.SIP, "ada@corp.example", "Ada"));

            // Calls are refused while post-start-up is still running.
            ModuleContext.Instance.PostStartupStatus = StartupStatus.Startuping;
            Assert.Equal(DialTerminalResult.ILLEGAL_ADDRESS_INFO.ToString(), _assistant.PlaceCall(CallType.H323, "1002", "Ada"));

            // The constructor's ReadyToCall reset the request list, so an empty list proves no
            // refusal created a call or a dial.
            Assert.Empty(ModelHarness.CallControl.Requests);
            Assert.Empty(ModuleContext.Instance.CallManager.callSessions);
        }

        [Fact]
        public void APlacedCallTakesTheGeneralPagesMutesForPlacedCalls()
        {
            // The mute values in effect when a call is placed are the ones the assistant keeps;
            // each Place below reads the current pair.
            ModelHarness.SetPreference(PreferenceKey.AUTO_AUDIO_MUTE_DIAL_IN, "True");
            ModelHarness.SetPreference(PreferenceKey.AUTO_VIDEO_MUTE_DIAL_IN, "False");
            Place(CallType.H323, "1002");
            Assert.True(_assistant.DialInAudioMute);
            Assert.False(_assistant.DialInVideoMute);

            ModelHarness.SetPreference(PreferenceKey.AUTO_AUDIO_MUTE_DIAL_IN, "False");
            ModelHarness.SetPreference(PreferenceKey.AUTO_VIDEO_MUTE_DIAL_IN, "True");
            Place(CallType.SIP, "ada@corp.example");
            Assert.False(_assistant.DialInAudioMute);
            Assert.True(_assistant.DialInVideoMute);
        }
    }
}
