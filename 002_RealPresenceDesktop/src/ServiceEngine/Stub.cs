/*
 * Sends requests to the service engine and waits for each reply on the same TCP connection. Each
 * frame is a 4-byte message id and a 4-byte length, both big-endian, then the UTF-8 XML body.
 * ConnectToServer must succeed before sendReqSync is called. sendReqSync writes one frame, blocks
 * until the answer frame is read, and deserializes it into the type of the response object passed
 * in. Calls are serialized by a lock, so request and reply pairs never interleave, and a socket
 * error raises NetworkErrorEventHandler, closes the socket and leaves IsConnected false.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    internal class Stub
    {
        /// <summary>
        /// Null before connecting and after Stop or a socket error; IsConnected and sendReqSync
        /// both test it.
        /// </summary>
        private Socket _socket;
        /// <summary>
        /// Restarts at 1 on each connect and rises by one per request, including requests whose
        /// send then fails.
        /// </summary>
        private int _nextMsgId;
        /// <summary>
        /// Created in ConnectToServer; sendReqSync reaches the lock only after the null-socket
        /// check.
        /// </summary>
        private object _sendLock;
        private string _name;

        private Stub(string name)
        {
            _name = name;
        }

        public static Stub CreateInstance(string name)
        {
            return new Stub(name);
        }

        /// <summary>
        /// Gets whether the socket is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _socket != null;
            }
        }

        /// <summary>
        /// Throws ServiceEngineException with ConnectionFailed when no socket is returned; on
        /// success it resets the id counter and creates a new lock.
        /// </summary>
        public void ConnectToServer(string ip, int port)
        {
            Socket socket = NetworkUtil.ConnectToServer(ip, port);
            if (socket == null)
            {
                throw new ServiceEngineException(ServiceErrorCode.ConnectionFailed, "connect to " + _name + "Failed");
            }

            _socket = socket;

            _nextMsgId = 1;
            _sendLock = new object();
        }

        /// <summary>
        /// Closes the socket without raising NetworkErrorEventHandler; a second call finds null and
        /// does nothing.
        /// </summary>
        public void Stop()
        {
            if (_socket != null)
            {
                _socket.Shutdown(SocketShutdown.Both);
                _socket.Close();
                _socket = null;
            }
        }

        public event EventHandler<NetworkErrorEventArgs> NetworkErrorEventHandler;

        private void OnNetworkError(NetworkErrorEventArgs e)
        {
            if (NetworkErrorEventHandler != null)
                NetworkErrorEventHandler(this, e);
        }

        /// <summary>
        /// Returns 0 once a full reply has been read, even if it does not deserialize, and -1 when
        /// not connected or after a socket error. response must be a non-null instance on entry,
        /// because its runtime type picks the deserialization target; it is then replaced by the
        /// result, which is checked for null before logging.
        /// </summary>
        public int sendReqSync(object request, ref object response)
        {
            if (_socket == null)
            {
                return -1;
            }

            lock (_sendLock)
            {
                try
                {
                    byte[] byteReq = XMLUtils.ObjToXml(request, "n3");

                    // Environment.TickCount counts milliseconds, so totalTime below spans from
                    // just before the send until the reply body has been read.
                    int startTime = Environment.TickCount;
                    int msgId = _nextMsgId++;
                    msgId = IPAddress.HostToNetworkOrder(msgId);
                    _socket.Send(BitConverter.GetBytes(msgId));

                    int length = IPAddress.HostToNetworkOrder(byteReq.Length);
                    _socket.Send(BitConverter.GetBytes(length));

                    int blength = byteReq.Length;

                    // Send may take only part of the body, so it is repeated from the first unsent
                    // byte until none is left.
                    while (blength > 0)
                    {
                        blength -= _socket.Send(byteReq, byteReq.Length - blength, blength, SocketFlags.None);
                    }

                    string logReqMsg = Encoding.UTF8.GetString(byteReq);
                    // Statistics requests are logged with a shorter arrow marker than other
                    // requests, and their XML is never masked.
                    if (request.GetType().Name == "GetSVCMediaStatisticsReq")
                    {
                        LogManager.Debug("--++++--> Send request: {0} : reqXml = {1}", request.GetType().Name, logReqMsg);
                    }
                    else if (CheckIncludePasswordField(request))
                    {
                        LogManager.Debug("--++++++--> Send request: {0} : reqXml = ******", request.GetType().Name);
                    }
                    else
                    {
                        LogManager.Debug("--++++++--> Send request: {0} : reqXml = {1}", request.GetType().Name, logReqMsg);
                    }

                    // The id and length headers are each read with a single Receive into a 4-byte
                    // array.
                    byte[] resp = new byte[4];
                    int bytes = _socket.Receive(resp);
                    msgId = BitConverter.ToInt32(resp, 0);
                    msgId = IPAddress.NetworkToHostOrder(msgId);

                    byte[] buffer = new byte[4];
                    bytes = _socket.Receive(buffer);
                    int rcvPtrLen = BitConverter.ToInt32(buffer, 0);
                    rcvPtrLen = IPAddress.NetworkToHostOrder(rcvPtrLen);
                    if (rcvPtrLen < 0)
                    {
                        LogManager.Error("Invalid message length received: {0}", rcvPtrLen);
                        throw new SocketException((int)SocketError.InvalidArgument);
                    }
                    
                    // The body buffer is sized exactly to the announced length; a zero length
                    // skips the loop and yields an empty string.
                    buffer = new byte[rcvPtrLen];
                    int bytesLeft = rcvPtrLen;

                    // Receive may return fewer bytes than requested, so the write offset advances
                    // until the body is complete; e.g. 100 bytes arriving as 60 and 40 are written
                    // at offsets 0 and 60.
                    while (bytesLeft > 0)
                    {
                        bytes = _socket.Receive(buffer, rcvPtrLen - bytesLeft, bytesLeft, SocketFlags.None);
                        if (bytes == 0)
                        {
                            // The engine closed the connection in the middle of its answer.
                            throw new SocketException((int)SocketError.ConnectionReset);
                        }
                        bytesLeft -= bytes;
                    }

                    int totalTime = Environment.TickCount - startTime;

                    LogManager.Debug("Send {0} returned in {1}ms", request.GetType().ToString(), totalTime);

                    string xmlResp = Encoding.UTF8.GetString(buffer);
             
                    response = XMLUtils.XmlToObj(xmlResp, response.GetType());
                    if (response != null)
                    {
                        if (response.GetType().Name == "GetSVCMediaStatisticsResp")
                        {
                            LogManager.Debug("<--++++-- Received response: {0} : resqXml = {1}", response.GetType().Name, xmlResp);
                        }
                        else if (CheckIncludePasswordField(response))
                        {
                            LogManager.Debug("<--++++++-- Received response: {0} : resqXml = ******", response.GetType().Name);
                        }
                        else
                        {
                            LogManager.Debug("<--++++++-- Received response: {0} : resqXml = {1}", response.GetType().Name, xmlResp);
                        }
                    }
                }
                catch (SocketException ex)
                {
                    LogManager.Debug("Socket Exception = {0}", ex);
                    LogManager.Debug("Socket Exception Native code: " + ex.NativeErrorCode);
                    OnNetworkError(new NetworkErrorEventArgs(ex.Message));
                    if (_socket != null)
                    {
                        _socket.Shutdown(SocketShutdown.Both);
                        _socket.Close();
                        _socket = null;
                    }

                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Same case-insensitive type-name list as in Skeleton; a match replaces the XML with
        /// asterisks in the log.
        /// </summary>
        private bool CheckIncludePasswordField(object obj)
        {
            bool IsIncludePwdField = false;

            string type = obj.GetType().Name;
            if (type.Equals("PPCIPConnectReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("PPCIPConnectResp", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("SendConfPasswordReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("SendConfPasswordResp", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("GDSInitReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("GDSInitResp", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("LDAPInitReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("LDAPInitResp", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("LoginProvisionServerReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("LoginProvisionServerResp", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("ProvisionResultReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("ProvisionResultResp", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("RetrieveCalendarReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("RetrieveCalendarResp", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("CalendarListReq", System.StringComparison.InvariantCultureIgnoreCase)
                || type.Equals("CalendarListResp", System.StringComparison.InvariantCultureIgnoreCase)
                )
            {
                IsIncludePwdField = true;
            }

            return IsIncludePwdField;
        }
    }
}
