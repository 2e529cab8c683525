using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// Plays the call-control engine (CallControl.dll) on a loopback socket. ServiceEngine's
    /// call-control stub is connected to it as ServiceEngine.Start connects it once the engine
    /// listens; each request is kept and answered with the engine's answer message (XxxReq gets an
    /// XxxResp, a new call and a dialled terminal get ids, a test may set other answers).
    /// </summary>
    internal class LoopbackCallControl
    {
        private readonly TcpListener _listener;
        private readonly List<object> _requests = new List<object>();
        private readonly Dictionary<Type, Func<object, object>> _answers = new Dictionary<Type, Func<object, object>>();
        private int _lastId;

        public LoopbackCallControl()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Name = "loopback call control";
            thread.Start();
        }

        /// <summary>
        /// Connects the call-control stub here unless it is connected (other test classes connect
        /// the same stub to engines of their own and stop it).
        /// </summary>
        public void Connect(object serviceEngine)
        {
            object stub = serviceEngine.GetType().GetField("_callControlStub", ModelHarness.AnyMember).GetValue(serviceEngine);
            if ((bool)ModelHarness.Get(stub, "IsConnected"))
            {
                return;
            }
            ModelHarness.Invoke(stub, "ConnectToServer", "127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port);
            // A test that breaks this engine then fails instead of waiting for its answer forever.
            ((Socket)ModelHarness.Get(stub, "_socket")).ReceiveTimeout = 10000;
        }

        /// <summary>
        /// Runs on the engine's side while the client waits for the answer.
        /// </summary>
        public Action<object> OnRequest { get; set; }

        public void Answer<TRequest>(Func<TRequest, object> answer)
        {
            lock (_answers)
            {
                _answers[typeof(TRequest)] = request => answer((TRequest)request);
            }
        }

        /// <summary>
        /// Forgets the requests seen and the answers a test set.
        /// </summary>
        public void Reset()
        {
            lock (_answers)
            {
                _answers.Clear();
                _requests.Clear();
            }
        }

        public List<object> Requests
        {
            get
            {
                lock (_answers)
                {
                    return _requests.ToList();
                }
            }
        }

        public List<T> RequestsOf<T>()
        {
            return Requests.OfType<T>().ToList();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Name = "loopback call control connection";
                thread.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                while (true)
                {
                    byte[] head = Read(stream, 8);
                    if (head == null)
                    {
                        return;
                    }
                    int msgId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 0));
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 4));
                    byte[] body = Read(stream, length);
                    string xml = Encoding.UTF8.GetString(body);
                    byte[] answer;
                    object request = null;
                    try
                    {
                        // Read as the request class named like the root element (XMLUtils'
                        // own lookup lists every client type, which Mono cannot all load).
                        string name = XDocument.Parse(xml).Root.Name.LocalName;
                        request = XMLUtils.XmlToObj(xml, typeof(CreateCallReq).Assembly.GetType(typeof(CreateCallReq).Namespace + "." + name, true));
                        answer = XMLUtils.ObjToXml(AnswerTo(request), "n4");
                    }
                    catch (Exception e)
                    {
                        LogManager.Error("LoopbackCallControl: no answer to {0}: {1}", xml, e);
                        return;
                    }
                    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(msgId)), 0, 4);
                    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(answer.Length)), 0, 4);
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }

        private object AnswerTo(object request)
        {
            Func<object, object> answer;
            Action<object> onRequest;
            lock (_answers)
            {
                _requests.Add(request);
                _answers.TryGetValue(request.GetType(), out answer);
                onRequest = OnRequest;
            }
            if (onRequest != null)
            {
                onRequest(request);
            }
            if (answer != null)
            {
                return answer(request);
            }
            if (request is CreateCallReq)
            {
                return new CreateCallResp { callId = "call-" + Interlocked.Increment(ref _lastId) };
            }
            if (request is DialTerminalReq)
            {
                return new DialTerminalResp { terminalId = "terminal-" + Interlocked.Increment(ref _lastId) };
            }
            string name = request.GetType().Name;
            return Activator.CreateInstance(typeof(CreateCallResp).Assembly.GetType(typeof(CreateCallResp).Namespace + "." + name.Substring(0, name.Length - 3) + "Resp", true));
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0)
                {
                    return null;
                }
                done += read;
            }
            return buffer;
        }
    }
}
