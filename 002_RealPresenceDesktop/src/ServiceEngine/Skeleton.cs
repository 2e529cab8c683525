/*
 * Receives notifications pushed by the service engine over one TCP connection and answers each
 * one. ConnectToServer opens the socket and starts a named worker thread. The thread reads frames
 * made of a 4-byte message id, a 4-byte length (both big-endian) and a UTF-8 XML body, stepping
 * through the ReceiveStage states. Each body becomes a request object, is logged with
 * password-bearing types masked, is passed to NotificatonEventHandler subscribers, and is answered
 * with a response frame carrying the same id. Stop sets a flag that the worker checks between
 * reads; the worker, not the caller, closes the socket, and a SocketException is reported through
 * NetworkErrorEventHandler before the thread ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    internal class Skeleton
    {
        /// <summary>
        /// Used by both the calling thread and the worker; the worker sets it to null after closing
        /// it on stop or on a socket error.
        /// </summary>
        private Socket _socket;
        private Thread _workerThread;
        /// <summary>
        /// Set by Stop and read by the worker only when a poll finds no data waiting, so a stop is
        /// noticed between reads, not during one.
        /// </summary>
        private bool _stopThread;
        private string _name;

        /// <summary>
        /// Instances come only from CreateInstance; the name labels the worker thread and the
        /// connection error message.
        /// </summary>
        private Skeleton(string name)
        {
            _name = name;
        }

        public static Skeleton CreateInstance(string name)
        {
            return new Skeleton(name);
        }

        public event EventHandler<ServiceEngineNotificationEventArgs> NotificatonEventHandler;

        public event EventHandler<NetworkErrorEventArgs> NetworkErrorEventHandler;

        /// <summary>
        /// Throws ServiceEngineException with ConnectionFailed when NetworkUtil returns no socket.
        /// Otherwise the worker starts at once with the socket as its argument, so handlers
        /// attached after this call can miss the first notifications.
        /// </summary>
        public void ConnectToServer(string ip, int port)
        {
            Socket socket = NetworkUtil.ConnectToServer(ip, port);
            if (socket == null)
            {
                throw new ServiceEngineException(ServiceErrorCode.ConnectionFailed, "Connect to" + _name + "Failed");
            }

            _socket = socket;

            this._workerThread = new Thread(new ParameterizedThreadStart(SkeletonThreadMain));
            this._workerThread.Name = _name;
            this._workerThread.Start(this._socket);
            this._stopThread = false;
        }

        /// <summary>
        /// Waits for the worker through at most 50 sleeps of 20 ms, about one second, and then
        /// returns whether or not it has ended. When there is no worker thread, the socket, if any,
        /// is closed here instead.
        /// </summary>
        public void Stop()
        {
            if (this._workerThread != null)
            {
                LogManager.Debug("Thread {0} exiting...", this._workerThread.Name);

                this._stopThread = true;
                int count = 50;
                while (this._workerThread.IsAlive)
                {
                    if (count-- <= 0)
                    {
                        break;
                    }

                    Thread.Sleep(20);
                }

                LogManager.Debug("Thread {0} exited", this._workerThread.Name);
            }
            else
            {
                if (_socket != null)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                    _socket.Close();
                    _socket = null;
                }
            }
        }

        /// <summary>
        /// Raised on the worker thread, so subscribers run there and hold up further receiving
        /// until they return; the reply to the engine is built and sent only after they return.
        /// </summary>
        protected virtual void OnNotificationReceived(ServiceEngineNotificationEventArgs e)
        {
            if (NotificatonEventHandler != null)
                NotificatonEventHandler(this, e);
        }

        /// <summary>
        /// Also raised on the worker thread, just before it closes the socket and exits.
        /// </summary>
        protected virtual void OnNetworkError(NetworkErrorEventArgs e)
        {
            if (NetworkErrorEventHandler != null)
                NetworkErrorEventHandler(this, e);
        }

        /// <summary>
        /// Which part of a frame the worker is filling: first the 4-byte id, then the 4-byte
        /// length, then a body of that length.
        /// </summary>
        private enum ReceiveStage
        {
            ReceiveMsgId,
            ReceiveMsgLen,
            ReceiveMsgBody
        }

        private void SkeletonThreadMain(object data)
        {
            Socket socket = (Socket)data;

            // rcvPtrLen is the size of the current piece and bytesLeft is how much of it is still
            // missing, so rcvPtrLen - bytesLeft is the write offset; e.g. after 3 of the 4 id
            // bytes arrive, the next Receive writes 1 byte at offset 3.
            int rcvPtrLen, bytesLeft;
            int msgId = 0;
            int msgLen = 0;
            byte[] buffer = new byte[1024];

            rcvPtrLen = bytesLeft = 4;
            ReceiveStage stage = ReceiveStage.ReceiveMsgId;

            // The worker reads in non-blocking mode and waits with Poll, which lets it see the
            // stop flag while idle; _socket is the same object as the socket argument.
            _socket.Blocking = false;

            while (true)
            {
                try
                {
                    buffer.Initialize();
                    // Loops until the current piece is complete; with a zero body length the loop
                    // is skipped and the body stage runs on an empty string.
                    while (bytesLeft > 0)
                    {
                        // Each pass sleeps 10 ms and then polls for up to 200 microseconds, so an
                        // idle worker checks in roughly every 10 ms.
                        System.Threading.Thread.Sleep(10);

                        if(socket.Poll(200, SelectMode.SelectRead))
                        {
                            int received = socket.Receive(buffer, rcvPtrLen - bytesLeft, bytesLeft, SocketFlags.None);
                            if (received == 0)
                            {
                                // Readable but nothing to read: the engine closed the connection.
                                throw new SocketException((int)SocketError.ConnectionReset);
                            }
                            bytesLeft -= received;
                        }
                        else if (_stopThread)
                        {
                            _socket.Shutdown(SocketShutdown.Both);
                            _socket.Close();
                            _socket = null;

                            return;
                        }
                    }

                    switch (stage)
                    {
                        case ReceiveStage.ReceiveMsgId:
                            // Ids and lengths arrive big-endian and are converted to host order.
                            msgId = BitConverter.ToInt32(buffer, 0);
                            msgId = IPAddress.NetworkToHostOrder(msgId);
                            bytesLeft = rcvPtrLen = 4;
                            stage = ReceiveStage.ReceiveMsgLen;
                            break;
                        case ReceiveStage.ReceiveMsgLen:
                            msgLen = BitConverter.ToInt32(buffer, 0);
                            msgLen = IPAddress.NetworkToHostOrder(msgLen);
                            // A negative length ends the connection through the SocketException
                            // handler below.
                            if (msgLen < 0)
                            {
                                LogManager.Error("Invalid message length received: {0}", msgLen);
                                throw new SocketException((int)SocketError.InvalidArgument);
                            }

                            bytesLeft = rcvPtrLen = msgLen;
                            // The buffer only grows, never shrinks. It doubles from its current
                            // size until the body fits; e.g. a 3000-byte body takes it from 1024
                            // to 2048 to 4096. Doubling stops once the size passes int.MaxValue /
                            // 2, and the exact length is used if the buffer is still too small.
                            if (rcvPtrLen > buffer.Length)
                            {
                                int newlen = buffer.Length;
                                while (rcvPtrLen > newlen && newlen <= int.MaxValue / 2)
                                {
                                    newlen *= 2;
                                }

                                if (rcvPtrLen > newlen)
                                {
                                    newlen = rcvPtrLen;
                                }

                                buffer = new byte[newlen];
                            }
                            stage = ReceiveStage.ReceiveMsgBody;
                            break;
                        case ReceiveStage.ReceiveMsgBody:
                            // Only the first msgLen bytes are decoded, because the buffer may be
                            // larger than the body after an earlier message.
                            string xmlMsg = Encoding.UTF8.GetString(buffer, 0, msgLen);
                            object reqObj = XMLUtils.CreateRequestObject(msgId, msgLen, xmlMsg);
                            // A body that yields no request object is logged and dropped without a
                            // reply, and reading goes on with the next frame.
                            if (reqObj == null)
                            {
                                LogManager.Error("Unmarshal notification failed, xml: {0}", xmlMsg);
                            }
                            else
                            {
                                // For the listed password-bearing types, both the XML and every
                                // property value are replaced by asterisks in the log.
                                bool includesPassword = CheckIncludePasswordField(reqObj);
                                if (includesPassword)
                                {
                                    LogManager.Debug("<--++++++-- Receive Notification: {0} : xmlMsg = ******", reqObj.GetType().Name);
                                }
                                else
                                {
                                    LogManager.Debug("<--++++++-- Receive Notification: {0} : xmlMsg = {1}", reqObj.GetType().Name, xmlMsg);
                                }

                                PropertyInfo[] properties = reqObj.GetType().GetProperties();
                                foreach (PropertyInfo property in properties)
                                {
                                    // calendarList is left out of the per-property log.
                                    if (property.Name.Equals("calendarList", System.StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        continue;
                                    }

                                    LogManager.Debug("      {0} : {1}", property.Name, includesPassword ? "******" : property.GetValue(reqObj, null));
                                }

                                OnNotificationReceived(new ServiceEngineNotificationEventArgs(reqObj));

                                // The reply reuses the notification's id, converted back to
                                // network order, followed by the length and the XML of the
                                // response object built from the request.
                                object respObj = XMLUtils.CreateResponseObjectFromRequest(reqObj);
                                byte[] xmlbuf = XMLUtils.ObjToXml(respObj, "n4");
                                msgId = IPAddress.HostToNetworkOrder(msgId);
                                socket.Send(BitConverter.GetBytes(msgId));

                                msgLen = IPAddress.HostToNetworkOrder(xmlbuf.Length);
                                socket.Send(BitConverter.GetBytes(msgLen));

                                int length = xmlbuf.Length;

                                // Send may accept fewer bytes than asked, so it is repeated from
                                // the offset of the first unsent byte until the whole body has
                                // gone.
                                while (length > 0)
                                {
                                    length -= socket.Send(xmlbuf, xmlbuf.Length - length, length, SocketFlags.None);
                                }

                                if (CheckIncludePasswordField(respObj))
                                {
                                    LogManager.Debug("--++++++--> Send Notification Ack: {0} : xmlMsg = ******", respObj.GetType().Name);
                                }
                                else
                                {
                                    LogManager.Debug("--++++++--> Send Notification Ack: {0} : xmlMsg = {1}", respObj.GetType().Name, xmlMsg);
                                }
                            }

                            // After each frame, answered or dropped, the worker expects the next
                            // message id.
                            bytesLeft = rcvPtrLen = 4;
                            stage = ReceiveStage.ReceiveMsgId;

                            break;
                    }
                }
                catch (SocketException socketException)
                {
                    LogManager.Debug("Socket Exception = {0}", socketException);
                    LogManager.Debug("Socket Exception Native code: " + socketException.NativeErrorCode);
                    OnNetworkError(new NetworkErrorEventArgs(socketException.Message));
                    _socket.Shutdown(SocketShutdown.Both);
                    _socket.Close();
                    _socket = null;

                    return;
                }
            }
        }

        /// <summary>
        /// Returns true when the object's type name matches one of the listed request or response
        /// names, ignoring case; callers use it only to mask log output.
        /// </summary>
        private bool CheckIncludePasswordField(object obj)
        {
            bool isNotAck = false;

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
                isNotAck = true;
            }

            return isNotAck;
        }
    }
}
