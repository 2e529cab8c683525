/*
 * Tests of the client's framed TCP wire to the native engines. Each test takes a stub or skeleton
 * from ServiceEngine, or makes one through its static CreateInstance, and connects it to a
 * loopback Peer that is already listening on a port-map port. The test then drives requests or
 * notifications and checks three things: the frames the Peer reads, the typed answers, and the
 * dispatcher events. The reflection helpers T, Get, Call and On reach the client's internal types,
 * and Dispatcher starts the dispatcher's queue thread only once per process. The static
 * constructor runs before every test, so the data folder and XMLUtils' request table are ready
 * before any port or request lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;
using RealPresenceDesktop.XMLAPI.schema;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The client's wire to the native engines: the stubs send requests to the engines' ports and
    /// wait for the answer, the skeletons read the engines' notifications and acknowledge them,
    /// the event dispatcher turns them into events. A loopback listener on the port map's port
    /// plays the engine. Stub, Skeleton, ServiceEngine and the engines are internal: reached by
    /// reflection, wired as ServiceEngine.Start wires them (without starting the native engines).
    /// </summary>
    public class WireTests : IDisposable
    {
        /// <summary>
        /// Every reflective lookup (T, RequestClasses and the XMLUtils patch) goes through this
        /// assembly, the one holding XMLUtils.
        /// </summary>
        private static readonly Assembly App = typeof(XMLUtils).Assembly;
        /// <summary>
        /// The tests compare element names and prefixes as XNames in this namespace, so a frame's
        /// own prefix does not affect a name match.
        /// </summary>
        private static readonly XNamespace Api = "urn:XMLAPI";
        /// <summary>
        /// Guards the check-and-start in Dispatcher, so two callers cannot both see the queue
        /// thread unstarted and both call Start.
        /// </summary>
        private static readonly object DispatcherLock = new object();

        /// <summary>
        /// Runs once, before the first test of the class; the folder gets a fresh GUID in "N" form,
        /// so each run starts from an empty port map and log.
        /// </summary>
        static WireTests()
        {
            // The port map and the logs write under the application data folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "rpd-wire-" + Guid.NewGuid().ToString("N")));
            // GetTypes is called here only to learn whether every type of the client loads; on
            // success XMLUtils can build its own table.
            try
            {
                App.GetTypes();
            }
            catch (ReflectionTypeLoadException)
            {
                // XMLUtils fills its table of request classes on first use from Assembly.GetTypes,
                // which throws here: Mono has no WPF (of PresentationCore and
                // PresentationFramework only the tests' stand-ins), so the views and converters,
                // built on Window, UserControl and IValueConverter, cannot load. The table is set
                // by XMLUtils' rule (the public request classes by name) from the loadable classes.
                typeof(XMLUtils).GetField("_requestTypes", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, RequestClasses().ToDictionary(t => t.Name));
            }
        }

        public void Dispose()
        {
            // The log keeps its file open in this class's data folder: closed, the next test's
            // folder is used.
            LogManager.Stop();
        }

        /// <summary>
        /// Sends one request through ServiceEngine's media-processor stub and checks both the frame
        /// the engine reads and the typed answer built from the nested reply.
        /// </summary>
        [Fact]
        public void RequestThroughServiceEngineArrivesFramedAndAnswerComesBackTyped()
        {
            // Get reads the private field, so the test drives the same stub instance that
            // ServiceEngine itself uses.
            object stub = Get(Engine, "_mediaProcessorStub");
            using (Peer peer = new Peer("UiToMp"))
            {
                // The port comes from the same port map the Peer used, so the stub connects to the
                // listener opened in the Peer constructor just above.
                Call(stub, "ConnectToServer", "127.0.0.1", NetworkUtil.GetPortNumber("UiToMp"));
                try
                {
                    // Serve runs on its own task and is started before the send, so the answer is
                    // written as soon as the request arrives; its answer is cut in two to test the
                    // stub's reassembly.
                    Task<List<Tuple<int, XElement>>> engine = peer.Serve(
                        "<ns2:GetSVCMediaStatisticsResp xmlns:ns2=\"urn:XMLAPI\"><ns2:MediaStatistics>"
                        + "<ns2:MediaStatistics><ns2:channelName>People</ns2:channelName><ns2:packetLoss>2</ns2:packetLoss></ns2:MediaStatistics>"
                        + "<ns2:MediaStatistics><ns2:channelName>Content</ns2:channelName></ns2:MediaStatistics>"
                        + "</ns2:MediaStatistics></ns2:GetSVCMediaStatisticsResp>");

                    // SendMessageToMP returns the answer object; the test expects a
                    // GetSVCMediaStatisticsResp.
                    object answer = Call(Engine, "SendMessageToMP", new GetSVCMediaStatisticsReq { callId = "c-7" });

                    // Single also proves that exactly one frame was sent for the one request.
                    Tuple<int, XElement> request = engine.Result.Single();
                    // The test expects the first request on this connection to carry id 1.
                    Assert.Equal(1, request.Item1);
                    Assert.Equal(Api + "GetSVCMediaStatisticsReq", request.Item2.Name);
                    // The test pins the prefix the stub writes for media-processor requests; the
                    // skeleton's acknowledgement below is expected to use n4.
                    Assert.Equal("n3", request.Item2.GetPrefixOfNamespace(Api));
                    Assert.Equal("c-7", (string)request.Item2.Element(Api + "callId"));
                    MediaStatistics[] statistics = Assert.IsType<GetSVCMediaStatisticsResp>(answer).MediaStatistics;
                    // The outer MediaStatistics element wraps the items, and the array keeps their
                    // document order; the second item has no packetLoss.
                    Assert.Equal(new[] { "People", "Content" }, statistics.Select(s => s.channelName));
                    Assert.Equal("2", statistics[0].packetLoss);
                }
                finally
                {
                    // Stopping in finally means a failed assert does not leave the stub connected
                    // when the next test binds the same port.
                    Call(stub, "Stop");
                }
            }
        }

        [Fact]
        public void NotificationFromEngineRaisesDispatcherEventAndIsAcknowledged()
        {
            // TrySetResult lets a repeated event pass without throwing; only the first one's days
            // and thread name are kept.
            TaskCompletionSource<Tuple<int, string>> raised = new TaskCompletionSource<Tuple<int, string>>();
            object skeleton = Get(Engine, "_mediaProcessorSkeleton");
            using (Peer peer = new Peer("MpToUi"))
            using (On(Dispatcher, "TrialNotificationEvent", e => raised.TrySetResult(Tuple.Create(((TrialNotificationEventArgs)e).Days, Thread.CurrentThread.Name))))
            {
                // The skeleton connects as a client to the listener, just as the stub does, and
                // then reads notifications from it.
                Call(skeleton, "ConnectToServer", "127.0.0.1", NetworkUtil.GetPortNumber("MpToUi"));
                try
                {
                    // Id 42 is arbitrary; it is checked below to show that the acknowledgement
                    // echoes the notification's id.
                    peer.Send(Peer.Frame(42, "<ns1:TrialNotificationReq xmlns:ns1=\"urn:XMLAPI\"><ns1:days>12</ns1:days></ns1:TrialNotificationReq>"));

                    // The five-second wait bounds the test if the dispatcher never raises the
                    // event.
                    Assert.True(raised.Task.Wait(5000), "TrialNotificationEvent not raised");
                    Assert.Equal(12, raised.Task.Result.Item1);
                    // No UIDispatcher under test: handlers run on the dispatcher's own thread.
                    Assert.Equal("UIMessageQueueProcessor", raised.Task.Result.Item2);
                    // Read blocks until the acknowledgement frame arrives, or fails after the
                    // socket's five-second receive timeout.
                    Tuple<int, XElement> ack = peer.Read();
                    Assert.Equal(42, ack.Item1);
                    Assert.Equal(Api + "TrialNotificationResp", ack.Item2.Name);
                    Assert.Equal("n4", ack.Item2.GetPrefixOfNamespace(Api));
                }
                finally
                {
                    Call(skeleton, "Stop");
                }
            }
        }

        [Fact]
        public void CallEngineDialSendsCreateCallThenDialTerminalWithTheReturnedIds()
        {
            // Drives CallEngine's two-step dial over the call-control stub: the callId from the
            // first answer must be sent in the second request.
            object stub = Get(Engine, "_callControlStub");
            // CallEngine is built around the ServiceEngine instance, so its requests go through
            // the stub taken from that engine.
            object callEngine = Activator.CreateInstance(T("CallEngine"), Engine);
            using (Peer peer = new Peer("UiToCallControl"))
            {
                Call(stub, "ConnectToServer", "127.0.0.1", NetworkUtil.GetPortNumber("UiToCallControl"));
                try
                {
                    // Two answers are given in request order: the first answers CreateCallReq and
                    // the second answers DialTerminalReq.
                    Task<List<Tuple<int, XElement>>> engine = peer.Serve(
                        "<CreateCallResp xmlns=\"urn:XMLAPI\"><callId>call-1</callId></CreateCallResp>",
                        "<DialTerminalResp xmlns=\"urn:XMLAPI\"><terminalId>t-9</terminalId></DialTerminalResp>");

                    string callId = (string)Call(callEngine, "createCall");
                    // The callId here is the one returned by createCall, so the dial request below
                    // must carry "call-1".
                    string terminalId = (string)Call(callEngine, "dialTerminal", callId, AddressType.E_164_NUMBER, "5551234", CallType.SIP, 384);

                    Assert.Equal("call-1", callId);
                    Assert.Equal("t-9", terminalId);
                    List<Tuple<int, XElement>> requests = engine.Result;
                    // Ids run 1 then 2 on this connection, one per request.
                    Assert.Equal(new[] { 1, 2 }, requests.Select(r => r.Item1));
                    Assert.Equal(Api + "CreateCallReq", requests[0].Item2.Name);
                    XElement dial = requests[1].Item2;
                    Assert.Equal(Api + "DialTerminalReq", dial.Name);
                    // Element order counts here. callMode is not an argument of dialTerminal, and
                    // the test expects "h320" as written by dialTerminal.
                    Assert.Equal(
                        new[] { "callId=call-1", "address=5551234", "addressType=E_164_NUMBER", "callType=SIP", "rate=384", "callMode=h320" },
                        dial.Elements().Select(x => x.Name.LocalName + "=" + x.Value));
                }
                finally
                {
                    Call(stub, "Stop");
                }
            }
        }

        [Fact]
        public void EveryRequestClassHasTheAnswerClassItsSendersLookUp()
        {
            // ServiceEngine.SendMessageToCC/MP and the skeleton's acknowledgement answer XxxReq
            // with a new XxxResp, and throw where there is none.
            foreach (Type type in RequestClasses())
            {
                // The name loses its 3-character "Req" suffix and gains "Resp"; for example
                // CreateCallReq becomes CreateCall and then CreateCallResp.
                Assert.Equal(type.Name.Substring(0, type.Name.Length - 3) + "Resp", XMLUtils.CreateResponseObjectFromRequest(Activator.CreateInstance(type)).GetType().Name);
            }
        }

        [Fact]
        public void SkeletonSurvivesUnreadableFramesAndJoinsSplitLongFrame()
        {
            TaskCompletionSource<IncomingCallReq> raised = new TaskCompletionSource<IncomingCallReq>();
            // Checks that the call-control skeleton passes over a frame of an unknown type and a
            // frame of broken XML, and then reassembles a frame split across several writes.
            object skeleton = Get(Engine, "_callControlSkeleton");
            // With 3000 one-byte UTF-8 characters, the third frame's body is longer than 3000
            // bytes, so the cut at start+1500 lands inside it.
            string name = new string('x', 3000);
            using (Peer peer = new Peer("CallControlToUi"))
            using (On(Dispatcher, "incomingCallEvent", e => raised.TrySetResult(((IncomingCallEventArgs)e).IncomingCall)))
            {
                Call(skeleton, "ConnectToServer", "127.0.0.1", NetworkUtil.GetPortNumber("CallControlToUi"));
                try
                {
                    byte[] unknown = Peer.Frame(1, "<n:NoSuchReq xmlns:n=\"urn:XMLAPI\"><n:callId>c</n:callId></n:NoSuchReq>");
                    byte[] broken = Peer.Frame(2, "<n:IncomingCallReq xmlns:n=\"urn:XMLAPI\"><n:Call>");
                    byte[] call = Peer.Frame(3, "<n:IncomingCallReq xmlns:n=\"urn:XMLAPI\"><n:Call><n:callId>c-3</n:callId></n:Call>"
                        + "<n:TerminalInfo><n:terminalId>t-3</n:terminalId><n:callType>SIP</n:callType><n:srcDisplayName>" + name + "</n:srcDisplayName></n:TerminalInfo></n:IncomingCallReq>");
                    // start is the offset of the third frame. Its id takes start..start+3 and its
                    // length takes start+4..start+7, so the cut at start+6 splits the length field
                    // after two bytes; the cut at 2 splits the first frame's id.
                    int start = unknown.Length + broken.Length;
                    // Cut inside the first id, inside the long frame's length and inside its body.
                    peer.Send(unknown.Concat(broken).Concat(call).ToArray(), 2, start + 6, start + 1500);

                    Assert.True(raised.Task.Wait(5000), "incomingCallEvent not raised");
                    IncomingCallReq req = raised.Task.Result;
                    Assert.Equal("c-3", req.Call.callId);
                    Assert.Equal("t-3", req.TerminalInfo.terminalId);
                    Assert.Equal(CallType.SIP, req.TerminalInfo.callType);
                    Assert.Equal(name, req.TerminalInfo.srcDisplayName);
                    // Only the readable notification is acknowledged.
                    Tuple<int, XElement> ack = peer.Read();
                    // The first acknowledgement read has id 3, so no acknowledgement for frames 1
                    // or 2 came before it.
                    Assert.Equal(3, ack.Item1);
                    Assert.Equal(Api + "IncomingCallResp", ack.Item2.Name);
                }
                finally
                {
                    Call(skeleton, "Stop");
                }
            }
        }

        [Fact]
        public void StubGivesFailureValuesWhenTheEngineAnswersWronglyOrGoesAway()
        {
            // A standalone stub, not ServiceEngine's, so counting its network errors and leaving
            // it disconnected does not touch the shared engine.
            object stub = T("Stub").GetMethod("CreateInstance").Invoke(null, new object[] { "WireTestStub" });
            int networkErrors = 0;
            using (Peer peer = new Peer("UiToCallControl"))
            using (On(stub, "NetworkErrorEventHandler", e => networkErrors++))
            {
                Call(stub, "ConnectToServer", "127.0.0.1", NetworkUtil.GetPortNumber("UiToCallControl"));

                // An answer of another type is read as no answer.
                Task wrong = peer.Serve("<CallOverResp xmlns=\"urn:XMLAPI\"/>");
                // MethodInfo.Invoke copies by-ref results back into this array, so args[1] shows
                // what sendReqSync left in its answer parameter.
                object[] args = { new CreateCallReq(), new CreateCallResp() };
                // With an answer of the wrong type, the test expects a return of 0 and a null
                // answer.
                Assert.Equal(0, Call(stub, "sendReqSync", args));
                // Waiting for Serve makes sure the wrong answer was fully written before the next
                // exchange begins.
                wrong.Wait(5000);
                Assert.Null(args[1]);

                // The engine dies halfway through its answer: the stub reports a network error
                // and fails instead of waiting for ever.
                Task dying = Task.Run(() =>
                {
                    peer.Read();
                    // Twenty bytes are the 8-byte header, which announces the whole body length,
                    // plus 12 body bytes, so the stub is still waiting for more when the close
                    // arrives.
                    peer.Send(Peer.Frame(2, "<CreateCallResp xmlns=\"urn:XMLAPI\"><callId>c</callId></CreateCallResp>").Take(20).ToArray());
                    peer.Close();
                });
                args = new object[] { new CreateCallReq(), new CreateCallResp() };
                // The call runs on a task so that a stub that hangs shows up as a failed
                // five-second wait rather than a blocked test run.
                Task<object> send = Task.Run(() => Call(stub, "sendReqSync", args));
                Assert.True(send.Wait(5000), "sendReqSync still waiting after the engine closed the connection");
                Assert.Equal(-1, send.Result);
                // Exactly one network error event is expected for the close.
                Assert.Equal(1, networkErrors);
                // Get finds no field of this name and falls back to the property.
                Assert.False((bool)Get(stub, "IsConnected"));
                dying.Wait(5000);

                // Once disconnected, nothing is sent.
                Assert.Equal(-1, Call(stub, "sendReqSync", new object[] { new CreateCallReq(), new CreateCallResp() }));
            }
        }

        [Fact]
        public void SkeletonReportsTheEngineClosingTheConnectionAndEnds()
        {
            // A standalone skeleton, handled like the standalone stub above, so the closed
            // connection does not affect ServiceEngine's skeletons.
            object skeleton = T("Skeleton").GetMethod("CreateInstance").Invoke(null, new object[] { "WireTestSkeleton" });
            ManualResetEventSlim networkError = new ManualResetEventSlim();
            using (Peer peer = new Peer("CallControlToUi"))
            using (On(skeleton, "NetworkErrorEventHandler", e => networkError.Set()))
            {
                Call(skeleton, "ConnectToServer", "127.0.0.1", NetworkUtil.GetPortNumber("CallControlToUi"));
                peer.Send(Peer.Frame(5, "<n:TrialNotificationReq xmlns:n=\"urn:XMLAPI\"><n:days>1</n:days></n:TrialNotificationReq>"));
                // Reading the acknowledgement for id 5 first proves the skeleton was connected and
                // reading before the close.
                Assert.Equal(5, peer.Read().Item1);
                peer.Close();

                Assert.True(networkError.Wait(5000), "engine's close not reported");
                // Join succeeding shows the skeleton's reading thread ended after the close
                // instead of looping.
                Assert.True(((Thread)Get(skeleton, "_workerThread")).Join(5000), "skeleton thread still running");
            }
        }

        [Fact]
        public void WaitingForAnEnginePortEndsWithItsAnswerOrAfterTheTimeout()
        {
            using (Peer peer = new Peer("MpToUi"))
            {
                // While the Peer listens, the wait is expected to succeed well within its 2000 ms
                // limit.
                Assert.True(NetworkUtil.WaitServerPortReady(NetworkUtil.GetPortNumber("MpToUi"), 2000, true));
            }

            // The port from this call is one the test expects nothing to listen on, so the wait
            // can only end by its timeout.
            int freePort = NetworkUtil.CheckIsPortAvailable(0, SocketType.Stream);
            int started = Environment.TickCount;
            Assert.False(NetworkUtil.WaitServerPortReady(freePort, 300, true));
            // TickCount counts milliseconds; the wait must last at least the 300 ms timeout, and
            // 3000 ms leaves slack for a slow machine.
            Assert.InRange(Environment.TickCount - started, 300, 3000);
        }

        #region Reflection into the client

        /// <summary>
        /// These are the same rules the static constructor uses for XMLUtils' table: public classes
        /// of the request namespace that have a parameterless constructor.
        /// </summary>
        private static IEnumerable<Type> RequestClasses()
        {
            Type[] types;
            try
            {
                types = App.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // On a partial load, Types holds null for every class that failed, and the filter
                // below drops those nulls.
                types = e.Types;
            }

            return types.Where(t => t != null && t.Namespace == "RealPresenceDesktop.XMLAPI.request" && t.IsClass && t.IsPublic && t.GetConstructor(Type.EmptyTypes) != null);
        }

        private static Type T(string name)
        {
            // throwOnError makes a wrong name fail at the lookup itself rather than as a null
            // reference later on.
            return App.GetType("RealPresenceDesktop.ServiceEngine." + name, true);
        }

        private static object Engine
        {
            get { return T("ServiceEngine").GetProperty("Instance").GetValue(null); }
        }

        /// <summary>
        /// The event dispatcher, its queue thread started once per process (ServiceEngine.Start
        /// does so in the program).
        /// </summary>
        private static object Dispatcher
        {
            get
            {
                object dispatcher = T("ServiceEngineEventDispatcher").GetProperty("Instance").GetValue(null);
                lock (DispatcherLock)
                {
                    // Only an unstarted thread is started; a thread that has run or is running is
                    // left as it is.
                    if (((Thread)Get(dispatcher, "_messageQueueProcessorThread")).ThreadState.HasFlag(ThreadState.Unstarted))
                    {
                        Call(dispatcher, "Start");
                    }
                }

                return dispatcher;
            }
        }

        /// <summary>
        /// Only instance members are searched, fields first and then properties; an unknown name
        /// ends in a NullReferenceException from the property lookup.
        /// </summary>
        private static object Get(object target, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = target.GetType().GetField(name, all);
            return field != null ? field.GetValue(target) : target.GetType().GetProperty(name, all).GetValue(target);
        }

        private static object Call(object target, string name, params object[] args)
        {
            try
            {
                // GetMethod by name alone finds only public methods and throws
                // AmbiguousMatchException where the name is overloaded.
                return target.GetType().GetMethod(name).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // This rethrows the client's own exception with its stack, so asserts and test
                // output see it rather than the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached. C# requires every path to return or throw, and Throw() is an
                // ordinary void call.
                throw;
            }
        }

        /// <summary>
        /// Subscribes to an event whatever its (internal) argument type; disposing unsubscribes.
        /// </summary>
        private static IDisposable On(object source, string eventName, Action<EventArgs> handler)
        {
            EventInfo info = source.GetType().GetEvent(eventName);
            Sink sink = new Sink { Handler = handler };
            // Parameter contravariance lets Handle(object, EventArgs) bind to any handler type
            // whose argument derives from EventArgs, so internal argument types need not be named.
            Delegate d = Delegate.CreateDelegate(info.EventHandlerType, sink, typeof(Sink).GetMethod("Handle"));
            info.AddEventHandler(source, d);
            // The closure keeps the same delegate d, so Dispose removes exactly the handler added
            // here.
            sink.Unsubscribe = () => info.RemoveEventHandler(source, d);
            return sink;
        }

        private sealed class Sink : IDisposable
        {
            public Action<EventArgs> Handler;
            public Action Unsubscribe;

            public void Handle(object sender, EventArgs e)
            {
                Handler(e);
            }

            public void Dispose()
            {
                Unsubscribe();
            }
        }

        #endregion

        /// <summary>
        /// The native engine's end: listens on 127.0.0.1 at a port of the client's port map,
        /// reads and writes frames (big-endian id, big-endian length, UTF-8 XML).
        /// </summary>
        private sealed class Peer : IDisposable
        {
            private readonly TcpListener _listener;
            private Socket _socket;

            public Peer(string portName)
            {
                // ReuseAddress lets the next test bind the same port-map port while the previous
                // test's socket may still be lingering.
                _listener = new TcpListener(IPAddress.Loopback, NetworkUtil.GetPortNumber(portName));
                _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _listener.Start();
            }

            /// <summary>
            /// Accepts lazily on first use. Poll waits up to 5,000,000 microseconds (five seconds)
            /// for a pending connection, and the receive timeout stops Read from hanging.
            /// </summary>
            private Socket Socket
            {
                get
                {
                    if (_socket == null)
                    {
                        Assert.True(_listener.Server.Poll(5000000, SelectMode.SelectRead), "client did not connect");
                        _socket = _listener.AcceptSocket();
                        _socket.ReceiveTimeout = 5000;
                    }

                    return _socket;
                }
            }

            public static byte[] Frame(int id, string xml)
            {
                byte[] body = Encoding.UTF8.GetBytes(xml);
                // HostToNetworkOrder makes the bytes big-endian; for example, Frame(42, a 10-byte
                // body) begins 00 00 00 2A 00 00 00 0A, followed by the body.
                return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(id))
                    .Concat(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(body.Length))).Concat(body).ToArray();
            }

            /// <summary>
            /// Writes the bytes, in separate writes at the given offsets with a pause between, so
            /// the reader gets them in several reads.
            /// </summary>
            public void Send(byte[] bytes, params int[] cuts)
            {
                // Cuts must be ascending and within the array. For example, Send(b, 2) writes
                // b[0..2), pauses 60 ms, then writes the rest; only writes after the first are
                // preceded by a pause.
                int from = 0;
                foreach (int to in cuts.Concat(new[] { bytes.Length }))
                {
                    if (from > 0)
                    {
                        Thread.Sleep(60);
                    }

                    Socket.Send(bytes, from, to - from, SocketFlags.None);
                    from = to;
                }
            }

            public Tuple<int, XElement> Read()
            {
                // The 8-byte header holds the id and then the body length, both big-endian.
                byte[] header = Receive(8);
                int id = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0));
                byte[] body = Receive(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 4)));
                return Tuple.Create(id, XElement.Parse(Encoding.UTF8.GetString(body)));
            }

            /// <summary>
            /// Answers the next requests in turn, each answer in two writes (cut in its body);
            /// returns the requests read. On a failure the connection is closed, so the stub
            /// waiting for the answer is not left blocked.
            /// </summary>
            public Task<List<Tuple<int, XElement>>> Serve(params string[] answers)
            {
                // Each answer takes the id of the request it answers, so the stub can match it to
                // that request.
                return Task.Run(() =>
                {
                    List<Tuple<int, XElement>> requests = new List<Tuple<int, XElement>>();
                    try
                    {
                        foreach (string answer in answers)
                        {
                            Tuple<int, XElement> request = Read();
                            requests.Add(request);
                            byte[] frame = Frame(request.Item1, answer);
                            // The cut lands in the middle of the body: a 108-byte frame is cut at
                            // 8 + 100/2 = 58.
                            Send(frame, 8 + (frame.Length - 8) / 2);
                        }
                    }
                    catch
                    {
                        // This releases a stub that is blocked waiting for an answer; the rethrow
                        // then fails the task, which shows up when the test reads Result.
                        Close();
                        throw;
                    }

                    return requests;
                });
            }

            public void Close()
            {
                // _socket is null if no client ever connected; the listener stays open until
                // Dispose.
                if (_socket != null)
                {
                    _socket.Close();
                }
            }

            public void Dispose()
            {
                Close();
                _listener.Stop();
            }

            private byte[] Receive(int count)
            {
                byte[] buffer = new byte[count];
                // Socket.Receive may return fewer bytes than asked, so the loop repeats until
                // count bytes have arrived.
                for (int read = 0, n; read < count; read += n)
                {
                    n = Socket.Receive(buffer, read, count - read, SocketFlags.None);
                    // A return of 0 means the other end closed the connection; a receive that runs
                    // past the timeout throws instead.
                    Assert.True(n > 0, "connection closed");
                }

                return buffer;
            }
        }
    }
}
