using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    /// <summary>
    /// The chat engine: a process-wide singleton over the native XMPP library (XMPPClientInvoke).
    /// Init registers the native callbacks; the library calls them on its own threads, and each
    /// one raises the matching IXMPPEngine event on that thread (subscribers marshal to the UI
    /// themselves). Strings given to the library are UTF-8, and strings it gives back are read
    /// from pointer and byte length during the callback.
    /// </summary>
    public class XMPPClient : IXMPPEngine
    {
        private static readonly XMPPClient _instance = new XMPPClient();

        /// <summary>
        /// Port used when the server address carries none.
        /// </summary>
        private const int DEFAULT_XMPP_PORT = 5222;

        /// <summary>
        /// NTLM version the library uses for a domain (network) login.
        /// </summary>
        private const int NTLM_VERSION = 2;

        /// <summary>
        /// How long XMPPGetRoster waits for the library to finish delivering the roster.
        /// </summary>
        private const int GET_ROSTER_TIMEOUT = 10000;

        /// <summary>
        /// Result code the library reports for a successful roster or presence operation.
        /// </summary>
        private const int RESULT_SUCCESS = 0;

        // The callback delegates are kept in fields for the lifetime of the singleton, so the
        // collector never frees one while the native library still holds its pointer.
        private XMPPOnLoginResultDelegate _onLoginResult;
        private xmppOnTextRecceiveDelegate _onTextReceived;
        private xmppOnSendTextResultDelegate _onSendTextResult;
        private xmppOnAddBuddyResultDelegate _onAddBuddyResult;
        private xmppOnRemoveBuddyResultDelegate _onRemoveBuddyResult;
        private xmppOnAddBuddyRequestDelegate _onAddBuddyRequest;
        private xmppOnBuddyPresenceDelegate _onBuddyPresence;
        private xmppOnSetPresenceDelegate _onSetPresence;
        private xmppOnSubscribeBuddyResultDelegate _onSubscribeBuddyResult;
        private xmppOnUnSubscribeBuddyResultDelegate _onUnSubscribeBuddyResult;
        private xmppHandleBuddyItem _handleBuddyItem;
        private xmppOnFinishHandleBuddylist _onFinishHandleBuddylist;
        private Delegate_getSelfCertificatePathAndKeyPWD _getSelfCertificate;

        private volatile bool _isInitialized = false;
        private volatile bool _isConnected = false;

        /// <summary>
        /// Roster of the signed-in user as the library delivered it: bare JID to nickname, and the
        /// JIDs in delivery order.
        /// </summary>
        private readonly object _rosterLock = new object();
        private Dictionary<string, string> _rosterNames = new Dictionary<string, string>();
        private List<string> _rosterOrder = new List<string>();
        private ManualResetEvent _rosterFinished = new ManualResetEvent(false);

        public static XMPPClient getInstance()
        {
            return _instance;
        }

        private XMPPClient()
        {
            _onLoginResult = new XMPPOnLoginResultDelegate(OnLoginResult);
            _onTextReceived = new xmppOnTextRecceiveDelegate(OnTextRecceive);
            _onSendTextResult = new xmppOnSendTextResultDelegate(OnSendTextResult);
            _onAddBuddyResult = new xmppOnAddBuddyResultDelegate(OnAddBuddyResult);
            _onRemoveBuddyResult = new xmppOnRemoveBuddyResultDelegate(OnRemoveBuddyResult);
            _onAddBuddyRequest = new xmppOnAddBuddyRequestDelegate(OnAddBuddyRequest);
            _onBuddyPresence = new xmppOnBuddyPresenceDelegate(OnBuddyPresence);
            _onSetPresence = new xmppOnSetPresenceDelegate(OnSetPresence);
            _onSubscribeBuddyResult = new xmppOnSubscribeBuddyResultDelegate(OnSubscribeBuddyResult);
            _onUnSubscribeBuddyResult = new xmppOnUnSubscribeBuddyResultDelegate(OnUnSubscribeBuddyResul);
            _handleBuddyItem = new xmppHandleBuddyItem(HandleBuddyItem);
            _onFinishHandleBuddylist = new xmppOnFinishHandleBuddylist(OnFinishHandleBuddylist);
            // The library asks for the client certificate of a mutual TLS connection through the
            // same routine call control uses.
            _getSelfCertificate = new Delegate_getSelfCertificatePathAndKeyPWD(MutualTLSUtil.getSelfCertificatePathAndKeyPWD);
        }

        #region events

        public event MessageHandler MessageReceived;
        public event SendMessageResultHandler SendMessageResultReceived;
        public event XMPPConnected XMPPConnected;
        public event XMPPSigninError XMPPConnectErrorEvent;
        public event XMPPDisconnected XMPPDisconnected;
        public event XMPPRosterPresenceHandler XMPPRosterPresenceEvent;
        public event XMPPRosterAddedHandler XMPPRosterAdded;
        public event XMPPRosterRemovedHandler XMPPRosterRemoved;
        public event XMPPSubscriptionRequestHandler XMPPSubscriptionRequestEvent;
        public event XMPPRosterSubscribed XMPPRosterSubscribedEvent;
        public event XMPPRosterUnsubscribed XMPPRosterUnsubscribedEvent;
        public event XMPPRosterLoaded XMPPBuddyLoadedEvent;
        public event XMPPGetRosterFinished XMPPGetRosterFinishedEvent;

        #endregion

        #region state

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        #endregion

        #region requests

        /// <summary>
        /// Initializes the library and registers every callback. A second call while initialized
        /// does nothing.
        /// </summary>
        public void Init()
        {
            if (_isInitialized)
            {
                return;
            }

            LogManager.Debug("XMPPClient::Init");
            XMPPClientInvoke.xmppInit();

            XMPPClientInvoke.RegisterGetSelfCallback(Marshal.GetFunctionPointerForDelegate(_getSelfCertificate));
            XMPPClientInvoke.xmppRegisterOnLoginResult(Marshal.GetFunctionPointerForDelegate(_onLoginResult));
            XMPPClientInvoke.xmppRegisterOnTextReceived(Marshal.GetFunctionPointerForDelegate(_onTextReceived));
            XMPPClientInvoke.xmppRegisterOnSendTextResult(Marshal.GetFunctionPointerForDelegate(_onSendTextResult));
            XMPPClientInvoke.xmppRegisterOnAddBuddyResult(Marshal.GetFunctionPointerForDelegate(_onAddBuddyResult));
            XMPPClientInvoke.xmppRegisterOnRemoveBuddyResult(Marshal.GetFunctionPointerForDelegate(_onRemoveBuddyResult));
            XMPPClientInvoke.xmppRegisterOnAddBuddyRequest(Marshal.GetFunctionPointerForDelegate(_onAddBuddyRequest));
            XMPPClientInvoke.xmppRegisterOnBuddyPresence(Marshal.GetFunctionPointerForDelegate(_onBuddyPresence));
            XMPPClientInvoke.xmppRegisterOnSetPresence(Marshal.GetFunctionPointerForDelegate(_onSetPresence));
            XMPPClientInvoke.xmppRegisterOnSubscribeBuddyResult(Marshal.GetFunctionPointerForDelegate(_onSubscribeBuddyResult));
            XMPPClientInvoke.xmppRegisterOnUnSubscribeBuddyResult(Marshal.GetFunctionPointerForDelegate(_onUnSubscribeBuddyResult));
            XMPPClientInvoke.xmppRegisterHandleBuddyItem(Marshal.GetFunctionPointerForDelegate(_handleBuddyItem));
            XMPPClientInvoke.xmppRegisterOnFinishHandleBuddylist(Marshal.GetFunctionPointerForDelegate(_onFinishHandleBuddylist));

            _isInitialized = true;
        }

        /// <summary>
        /// Signs out if still connected and releases the library.
        /// </summary>
        public void UnInit()
        {
            if (!_isInitialized)
            {
                return;
            }

            LogManager.Debug("XMPPClient::UnInit");
            if (_isConnected)
            {
                Logout();
            }
            XMPPClientInvoke.xmppUnInit();
            ClearRoster();
            _isInitialized = false;
        }

        /// <summary>
        /// Starts an asynchronous sign-in; the outcome comes through XMPPConnected or
        /// XMPPConnectErrorEvent. serverAddr may carry a port ("host:port"), otherwise 5222 is
        /// used. userName, password and domain also serve as the network (NTLM) login; all empty
        /// means integrated sign-in with the current Windows account.
        /// </summary>
        public void Login(String username, String password, String serverAddr, String hostAddr, String domain, String resource)
        {
            if (!_isInitialized)
            {
                Init();
            }

            string server;
            int port;
            SplitServerAndPort(serverAddr, out server, out port);

            string host;
            int hostPort;
            SplitServerAndPort(hostAddr, out host, out hostPort);

            // Verify the server certificate when provisioning asks for it.
            int verifyType = ModuleContext.Instance.XMPPManager.VerifyCert ? 1 : 0;

            LogManager.Debug("XMPPClient::Login server : {0}, host : {1}, port : {2}, resource : {3}", server, host, port, resource);

            ClearRoster();

            IntPtr userNamePtr = IntPtr.Zero;
            IntPtr hdxHostPtr = IntPtr.Zero;
            IntPtr netIdPtr = IntPtr.Zero;
            IntPtr netDomainPtr = IntPtr.Zero;
            try
            {
                userNamePtr = StringToUtf8Ptr(username);
                hdxHostPtr = StringToUtf8Ptr(string.Empty);
                netIdPtr = StringToUtf8Ptr(username);
                netDomainPtr = StringToUtf8Ptr(domain);
                XMPPClientInvoke.xmppLogin(userNamePtr, password ?? string.Empty, server, host, port, resource ?? string.Empty,
                    hdxHostPtr, netIdPtr, netDomainPtr, password ?? string.Empty, NTLM_VERSION, verifyType);
            }
            finally
            {
                FreePtr(userNamePtr);
                FreePtr(hdxHostPtr);
                FreePtr(netIdPtr);
                FreePtr(netDomainPtr);
            }
        }

        /// <summary>
        /// Signs out. A connected session reports XMPPDisconnected right away; the library's own
        /// disconnect report for this logout is then not reported again.
        /// </summary>
        public void Logout()
        {
            LogManager.Debug("XMPPClient::Logout");
            if (!_isInitialized)
            {
                return;
            }

            bool wasConnected = _isConnected;
            _isConnected = false;
            XMPPClientInvoke.xmppLogout();
            ClearRoster();

            if (wasConnected && XMPPDisconnected != null)
            {
                XMPPDisconnected((int)ConnectionError.ConnUserDisconnected);
            }
        }

        /// <summary>
        /// Delivers the roster through XMPPBuddyLoadedEvent, one call per buddy, followed by
        /// XMPPGetRosterFinishedEvent. Blocks until the library has delivered the whole roster
        /// after sign-in, at most GET_ROSTER_TIMEOUT ms. Returns the number of buddies, or -1 when
        /// not connected or the roster did not arrive in time.
        /// </summary>
        public int XMPPGetRoster()
        {
            if (!_isConnected)
            {
                LogManager.Debug("XMPPClient::XMPPGetRoster not connected");
                return -1;
            }

            if (!_rosterFinished.WaitOne(GET_ROSTER_TIMEOUT))
            {
                LogManager.Warn("XMPPClient::XMPPGetRoster roster not received within {0} ms", GET_ROSTER_TIMEOUT);
                return -1;
            }

            List<KeyValuePair<string, string>> roster = new List<KeyValuePair<string, string>>();
            lock (_rosterLock)
            {
                foreach (string jid in _rosterOrder)
                {
                    roster.Add(new KeyValuePair<string, string>(jid, _rosterNames[jid]));
                }
            }

            foreach (KeyValuePair<string, string> item in roster)
            {
                if (XMPPBuddyLoadedEvent != null)
                {
                    XMPPBuddyLoadedEvent(item.Key, item.Value);
                }
            }
            if (XMPPGetRosterFinishedEvent != null)
            {
                XMPPGetRosterFinishedEvent();
            }
            return roster.Count;
        }

        /// <summary>
        /// msgId comes back with the send result in SendMessageResultReceived.
        /// </summary>
        public void XMPPSendMessage(String jid, String text, int msgId)
        {
            IntPtr jidPtr = IntPtr.Zero;
            IntPtr textPtr = IntPtr.Zero;
            try
            {
                jidPtr = StringToUtf8Ptr(jid);
                textPtr = StringToUtf8Ptr(text);
                XMPPClientInvoke.xmppSendText(jidPtr, textPtr, msgId);
            }
            finally
            {
                FreePtr(jidPtr);
                FreePtr(textPtr);
            }
        }

        public void AddBuddy(String jid, String nickname)
        {
            IntPtr jidPtr = IntPtr.Zero;
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                jidPtr = StringToUtf8Ptr(jid);
                namePtr = StringToUtf8Ptr(nickname);
                XMPPClientInvoke.xmppAddBuddy(jidPtr, namePtr);
            }
            finally
            {
                FreePtr(jidPtr);
                FreePtr(namePtr);
            }
        }

        public void RemoveBuddy(String jid)
        {
            IntPtr jidPtr = IntPtr.Zero;
            try
            {
                jidPtr = StringToUtf8Ptr(jid);
                XMPPClientInvoke.xmppRemoveBuddy(jidPtr);
            }
            finally
            {
                FreePtr(jidPtr);
            }
        }

        /// <summary>
        /// Answers a buddy request received through XMPPSubscriptionRequestEvent.
        /// </summary>
        public void xmppConfirmBuddyRequest(String jid, Boolean agree)
        {
            IntPtr jidPtr = IntPtr.Zero;
            try
            {
                jidPtr = StringToUtf8Ptr(jid);
                XMPPClientInvoke.xmppConfirmBuddyRequest(jidPtr, agree);
            }
            finally
            {
                FreePtr(jidPtr);
            }
        }

        public void XMPPChangePresence(int presence)
        {
            XMPPClientInvoke.xmppSetPresence(presence);
        }

        public void XMPPChangePresence(int presence, bool videoCap, bool inACall, bool chatCap)
        {
            XMPPClientInvoke.xmppSetPresenceEx(presence, videoCap, inACall, chatCap);
        }

        public void SubscribeBuddy(String jid)
        {
            IntPtr jidPtr = IntPtr.Zero;
            try
            {
                jidPtr = StringToUtf8Ptr(jid);
                XMPPClientInvoke.xmppSubscribeBuddy(jidPtr);
            }
            finally
            {
                FreePtr(jidPtr);
            }
        }

        public void UnsubscribeBuddy(String jid)
        {
            IntPtr jidPtr = IntPtr.Zero;
            try
            {
                jidPtr = StringToUtf8Ptr(jid);
                XMPPClientInvoke.xmppUnsubscribeBuddy(jidPtr);
            }
            finally
            {
                FreePtr(jidPtr);
            }
        }

        #endregion

        #region native callbacks

        /// <summary>
        /// resultCode is a ConnectionError: ConnNoError means signed in. A sign-out (user
        /// disconnect or shutdown) reports XMPPDisconnected once; every other code is a
        /// connection error, whether it ends a sign-in attempt or a running session.
        /// </summary>
        public void OnLoginResult(IntPtr jid, int jidLen, int resultCode)
        {
            string jidString = PtrToString(jid, jidLen);
            ConnectionError error = (ConnectionError)resultCode;
            LogManager.Debug("XMPPClient::OnLoginResult jid : {0}, result : {1}", jidString, error);

            if (error == ConnectionError.ConnNoError)
            {
                _isConnected = true;
                if (XMPPConnected != null)
                {
                    XMPPConnected();
                }
                return;
            }

            bool wasConnected = _isConnected;
            _isConnected = false;
            ClearRoster();

            if (error == ConnectionError.ConnUserDisconnected || error == ConnectionError.SystemShutdown)
            {
                if (wasConnected && XMPPDisconnected != null)
                {
                    XMPPDisconnected(resultCode);
                }
            }
            else if (XMPPConnectErrorEvent != null)
            {
                XMPPConnectErrorEvent(error, string.Format("{0} ({1})", error, jidString));
            }
        }

        public void OnTextRecceive(IntPtr jid, int jidLen, IntPtr txtMsg, int msgLen)
        {
            string jidString = PtrToString(jid, jidLen);
            string message = PtrToString(txtMsg, msgLen);
            if (MessageReceived != null)
            {
                MessageReceived(message, jidString);
            }
        }

        public void OnSendTextResult(IntPtr jid, int jidLen, int msgId, IntPtr msg, int msgLen, int result)
        {
            string jidString = PtrToString(jid, jidLen);
            string message = PtrToString(msg, msgLen);
            if (SendMessageResultReceived != null)
            {
                SendMessageResultReceived(message, msgId, jidString, result);
            }
        }

        public void OnAddBuddyResult(IntPtr jid, int jidLen, int resultCode)
        {
            string jidString = PtrToString(jid, jidLen);
            LogManager.Debug("XMPPClient::OnAddBuddyResult jid : {0}, result : {1}", jidString, resultCode);
            if (resultCode != RESULT_SUCCESS)
            {
                return;
            }

            lock (_rosterLock)
            {
                string bareJid = BareJid(jidString);
                if (!_rosterNames.ContainsKey(bareJid))
                {
                    _rosterNames.Add(bareJid, string.Empty);
                    _rosterOrder.Add(bareJid);
                }
            }
            if (XMPPRosterAdded != null)
            {
                XMPPRosterAdded(jidString);
            }
        }

        public void OnRemoveBuddyResult(IntPtr jid, int jidLen, int resultCode)
        {
            string jidString = PtrToString(jid, jidLen);
            LogManager.Debug("XMPPClient::OnRemoveBuddyResult jid : {0}, result : {1}", jidString, resultCode);
            if (resultCode != RESULT_SUCCESS)
            {
                return;
            }

            lock (_rosterLock)
            {
                string bareJid = BareJid(jidString);
                _rosterNames.Remove(bareJid);
                _rosterOrder.Remove(bareJid);
            }
            if (XMPPRosterRemoved != null)
            {
                XMPPRosterRemoved(jidString);
            }
        }

        /// <summary>
        /// Someone asks to add the user as a buddy. A handler that answers true accepts at once;
        /// otherwise the answer is given later through xmppConfirmBuddyRequest.
        /// </summary>
        public void OnAddBuddyRequest(IntPtr jid, int jidLen, IntPtr name, int nameLen)
        {
            string jidString = PtrToString(jid, jidLen);
            string nameString = PtrToString(name, nameLen);
            LogManager.Debug("XMPPClient::OnAddBuddyRequest jid : {0}, name : {1}", jidString, nameString);

            if (XMPPSubscriptionRequestEvent != null && XMPPSubscriptionRequestEvent(jidString, nameString))
            {
                xmppConfirmBuddyRequest(jidString, true);
            }
        }

        /// <summary>
        /// The buddy's name is taken from the roster by the JID without its resource.
        /// </summary>
        public void OnBuddyPresence(IntPtr jid, int jidLen, int nPresence, bool bVideoCap, bool bInACall, bool bChatCap)
        {
            string jidString = PtrToString(jid, jidLen);
            string name;
            lock (_rosterLock)
            {
                if (!_rosterNames.TryGetValue(BareJid(jidString), out name))
                {
                    name = string.Empty;
                }
            }
            if (XMPPRosterPresenceEvent != null)
            {
                XMPPRosterPresenceEvent(jidString, name, nPresence, bVideoCap, bInACall, bChatCap);
            }
        }

        public void OnSetPresence(int resultCode)
        {
            LogManager.Debug("XMPPClient::OnSetPresence result : {0}", resultCode);
        }

        public void OnSubscribeBuddyResult(IntPtr jid, int jidLen, int resultCode)
        {
            string jidString = PtrToString(jid, jidLen);
            LogManager.Debug("XMPPClient::OnSubscribeBuddyResult jid : {0}, result : {1}", jidString, resultCode);
            if (resultCode == RESULT_SUCCESS && XMPPRosterSubscribedEvent != null)
            {
                XMPPRosterSubscribedEvent(jidString);
            }
        }

        public void OnUnSubscribeBuddyResul(IntPtr jid, int jidLen, int resultCode)
        {
            string jidString = PtrToString(jid, jidLen);
            LogManager.Debug("XMPPClient::OnUnSubscribeBuddyResul jid : {0}, result : {1}", jidString, resultCode);
            if (resultCode == RESULT_SUCCESS && XMPPRosterUnsubscribedEvent != null)
            {
                XMPPRosterUnsubscribedEvent(jidString);
            }
        }

        /// <summary>
        /// One roster item after sign-in; it is kept for XMPPGetRoster and passed on at once.
        /// </summary>
        public void HandleBuddyItem(IntPtr jid, int jidLen, IntPtr name, int nameLen, String groups)
        {
            string jidString = PtrToString(jid, jidLen);
            string nameString = PtrToString(name, nameLen);
            LogManager.Debug("XMPPClient::HandleBuddyItem jid : {0}, name : {1}, groups : {2}", jidString, nameString, groups);

            lock (_rosterLock)
            {
                string bareJid = BareJid(jidString);
                if (!_rosterNames.ContainsKey(bareJid))
                {
                    _rosterOrder.Add(bareJid);
                }
                _rosterNames[bareJid] = nameString;
            }
            if (XMPPBuddyLoadedEvent != null)
            {
                XMPPBuddyLoadedEvent(jidString, nameString);
            }
        }

        public void OnFinishHandleBuddylist()
        {
            LogManager.Debug("XMPPClient::OnFinishHandleBuddylist");
            _rosterFinished.Set();
            if (XMPPGetRosterFinishedEvent != null)
            {
                XMPPGetRosterFinishedEvent();
            }
        }

        #endregion

        #region helpers

        private void ClearRoster()
        {
            lock (_rosterLock)
            {
                _rosterNames.Clear();
                _rosterOrder.Clear();
                _rosterFinished.Reset();
            }
        }

        /// <summary>
        /// "user@domain/resource" gives "user@domain".
        /// </summary>
        private static string BareJid(string jid)
        {
            int slash = jid.IndexOf('/');
            return slash < 0 ? jid : jid.Substring(0, slash);
        }

        /// <summary>
        /// "host:5223" gives host and 5223; a value without a numeric port after the last ':'
        /// gives the whole value and DEFAULT_XMPP_PORT.
        /// </summary>
        private static void SplitServerAndPort(string address, out string server, out int port)
        {
            server = address ?? string.Empty;
            port = DEFAULT_XMPP_PORT;

            int colon = server.LastIndexOf(':');
            int parsedPort;
            if (colon > 0 && int.TryParse(server.Substring(colon + 1), out parsedPort) && parsedPort > 0)
            {
                port = parsedPort;
                server = server.Substring(0, colon);
            }
        }

        /// <summary>
        /// Copies the text as zero-terminated UTF-8 into native memory; free it with FreePtr.
        /// </summary>
        private static IntPtr StringToUtf8Ptr(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0);
            return ptr;
        }

        private static void FreePtr(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Reads length bytes of UTF-8 text the library passed in a callback.
        /// </summary>
        private static string PtrToString(IntPtr ptr, int length)
        {
            if (ptr == IntPtr.Zero || length <= 0)
            {
                return string.Empty;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        #endregion
    }
}
