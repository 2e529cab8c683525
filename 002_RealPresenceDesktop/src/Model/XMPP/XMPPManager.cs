/*
 * Bridges an XMPP engine to the WPF client. It turns engine callbacks into UI-thread events,
 * drives login and logout from CMA provisioning results, and exposes buddy, presence and messaging
 * calls. Engine callbacks are marshalled with Dispatcher.BeginInvoke, so subscribers run later on
 * the UI thread in queue order. Roster-finished, buddy-loaded and presence events are also stored
 * in one shared Hashtable, so TriggerLdapObserveEventCache can raise them again for listeners that
 * attach late. A 30-second retry timer is started by connect errors while the CMA link is up, and
 * it is stopped by a successful connect or a CMA disconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.ServiceEngine.XMPPEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.View.Setting;
using RealPresenceDesktop.View;
using RealPresenceDesktop.XMLAPI.schema;
using System.Timers;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.Chator;

namespace RealPresenceDesktop.Model.XMPP
{
    /// <summary>
    /// An instance starts reacting as soon as it is built, because the constructor attaches every
    /// handler to the engine, the provisioning dispatcher, the network monitor and the CMA status
    /// object.
    /// </summary>
    public class XMPPManager : IXMPPManager
    {

        #region UI process methods
        #region XMPP engine event handlers
        /// <summary>
        /// Call back function for Roster Unsubscribed event
        /// </summary>
        /// <param name="jid">the jid of the buddy</param>
        private void _XMPPEngine_XMPPRosterUnsubscribedEvent(string jid)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPRosterUnsubscribedEvent---------------");
            // The jid is forwarded unchanged to XMPPUnSubscribeBuddy on the UI thread, and nothing
            // is stored in the replay cache for this event.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if(XMPPUnSubscribeBuddy != null)
                {
                    XMPPUnSubscribeBuddy(this, new XMPPUnSubscribeBuddyEventArgs(jid));
                }
            }));
        }

        /// <summary>
        /// Handles a failed or lost XMPP connection. A user conflict marks the session as kicked
        /// off, and any other code sets the retry timer from the CMA link state. Both paths end by
        /// reporting disconnected with UnknownError, which lets subscribers tell this case apart
        /// from a plain disconnect, which reports NoError.
        /// </summary>
        private void _XMPPEngine_XMPPConnectErrorEvent(ConnectionError code, string msg)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPConnectErrorEvent---------------");
            LogManager.Debug("---------------error code : {0} , message : {1} ---------------", code, msg);

            // IsKickedOff is set inside the dispatched action, so it becomes true only when the UI
            // thread runs it, after this handler has returned. ConnectXMPPServer clears it again
            // at its start.
            if (code == ConnectionError.UserConfilict)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsKickedOff = true;
                    if (XMPPLoginKickedOff != null)
                    {
                        XMPPLoginKickedOff(this, new EventArgs());
                    }
                }));
            }
            else
            {
                LogManager.Debug("xmpp connect error, error code : " + code);
                // retry while timeout
                var connectStatus = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus;

                // Any CMA state other than Disconnected keeps the timer running. The Elapsed
                // handler then reconnects only once the state is exactly Connected. Checking
                // Enabled first leaves an already running timer alone.
                if (connectStatus.Status != ServerConnectionStatus.Disconnected)
                {
                    if (!_xmppRetryTimer.Enabled)
                        _xmppRetryTimer.Start();
                }
                else
                {
                    // With the CMA link down there is nothing to log back into, so retries stop
                    // until a later error finds the link up again.
                    if (_xmppRetryTimer.Enabled)
                        _xmppRetryTimer.Stop();
                }
            }

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if(XMPPConnectStatusChanged != null)
                {
                    XMPPConnectStatusChanged(this, new XMPPConnectStatusChangedEventArgs(false,Model.XMPP.XMPPConnectErrorCode.UnknownError));
                }
            }));
        }

        private void _XMPPEngine_SendMessageResultRecieved(string message, int msgId, string jid, int result)
        {
            LogManager.Debug("---------------_XMPPEngine_SendMessageResultRecieved---------------");
            LogManager.Debug("---------------jid : {0} , result : {1} ---------------", jid, result);
            // The engine's integer result is only logged. Subscribers receive the jid, the message
            // id and the message text.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (XMPPSendMessageResultReceived != null)
                {
                    XMPPSendMessageResultReceived(this, new XMPPSendMessageResultReceivedEventArgs(jid,msgId, message));
                }
            }));
        }

        private void _XMPPEngine_XMPPGetRosterFinishedEvent()
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPGetRosterFinishedEvent---------------");
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
           {
               if (XMPPBuddyListReady != null)
               {
                   XMPPBuddyListReady(this, new XMPPBuddyListReadyEventArgs());
               }
               // Raises XMPPBuddyListReady on each roster completion but caches only the first
               // args under a fixed key. Later completions leave that entry as it is.
               if (!ldapObserveEventCache.Contains("XMPPGetRosterFinishedEvent"))
               {
                   ldapObserveEventCache.Add("XMPPGetRosterFinishedEvent", new XMPPBuddyListReadyEventArgs());
               }
           }));
        }

        public void _XMPPEngine_XMPPBuddyLoadedEvent(string jid, string nickName)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPBuddyLoadedEvent---------------");
            LogManager.Debug("---------------jid : {0} , nickName : {1} ---------------", jid, nickName);
            // Forwards the loaded buddy to the UI thread and may also store it for replay under a
            // key built from the jid as received.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (XMPPBuddyLoaded != null)
                {
                    XMPPBuddyLoaded(this, new XMPPBuddyLoadedEventArgs(jid, nickName));
                }

                string rosterPresenceEvent = string.Format("XMPPRosterPresenceEvent_{0}", jid);
                // A load entry is cached only when no presence entry exists under the same jid and
                // no load entry was cached before, so the first nickname seen is kept. Example:
                // loads for "a@x" named "A" and then "B" leave cached args with "A". A later
                // presence for that bare jid removes the entry.
                if (!ldapObserveEventCache.Contains(rosterPresenceEvent) && !ldapObserveEventCache.Contains(string.Format("XMPPBuddyLoadedEvent_{0}", jid)))
                {
                    ldapObserveEventCache.Add(string.Format("XMPPBuddyLoadedEvent_{0}", jid), new XMPPBuddyLoadedEventArgs(jid, nickName));
                }
            }));

        }

        private bool _XMPPEngine_XMPPSubscriptionRequestEvent(string jid, string name)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPSubscriptionRequestEvent---------------");
            LogManager.Debug("---------------jid : {0} , name : {1} ---------------", jid, name);
            bool result = false;
            // Hands the request to the UI thread through XMPPAddBuddyRequested, whose delegate
            // type returns a bool that is written into the captured local.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
           {
               if (XMPPAddBuddyRequested != null)
               {
                   result = XMPPAddBuddyRequested(this, new XMPPAddBuddyRequestEventArgs(jid, name));
               }
           }));

            return result;
        }

        private void _XMPPEngine_XMPPRosterSubscribedEvent(string jid)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPRosterSubscribedEvent---------------");
            LogManager.Debug("---------------jid : {0}---------------", jid);
            // A completed subscription reaches the UI as XMPPBuddyAdded, with only the jid passed
            // on.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (XMPPBuddyAdded != null)
                {
                    XMPPBuddyAdded(this, new XMPPBuddyAddedEventArgs(jid));
                }
            }));
        }

        private void _XMPPEngine_XMPPRosterRemoved(string jid)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPRosterRemoved---------------");
            LogManager.Debug("---------------jid : {0}---------------", jid);
            // Removal surfaces as XMPPBuddyDeleted. Replay entries already cached for that jid
            // stay in the cache.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
           {
               if (XMPPBuddyDeleted != null)
               {
                   XMPPBuddyDeleted(this, new XMPPBuddyDeletedEventArgs(jid));
               }
           }));
        }

        private void _XMPPEngine_XMPPRosterPresenceEvent(string jid, string name, int presence, bool extVideoCap, bool extInACallCap, bool extChatCap)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPRosterPresenceEvent---------------");
            LogManager.Debug("---------------jid : {0}, presence: {1}---------------", jid, presence);
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Being in a call overrides the status only when the presence maps to Available.
                // Presence 1 with extInACallCap true is shown as Busy, while presence 3 stays Away
                // whatever the flag. The video and chat flags are not used.
                BuddyStatus statusResult = ConvertPresence(presence);
                if (statusResult == BuddyStatus.Available 
                    &&  extInACallCap)
                {
                    statusResult = BuddyStatus.Busy;
                }

                if (XMPPBuddyStatusChanged != null)
                {
                    XMPPBuddyStatusChanged(this, new XMPPBuddyStatusChangedEventArgs(jid, name, statusResult));
                }

                LogManager.Debug("jid : " + jid + " name : " + name + " presence: " + presence.ToString());

                string rosterPresenceEvent = string.Format("XMPPRosterPresenceEvent_{0}", jid);
                // Presence entries are keyed by the jid exactly as received and always hold the
                // latest status. Load entries, by contrast, keep the first one seen.
                if (ldapObserveEventCache.Contains(rosterPresenceEvent))
                {
                    ldapObserveEventCache[rosterPresenceEvent] = new XMPPBuddyStatusChangedEventArgs(jid, name, statusResult);

                }
                else
                {
                    ldapObserveEventCache.Add(rosterPresenceEvent, new XMPPBuddyStatusChangedEventArgs(jid, name, statusResult));
                }

                // The jid here carries a resource part ("bare/resource"); the part before the
                // first slash is the key the buddy-loaded event was cached under, so a presence
                // supersedes the pending load entry. A jid with no slash is used whole as the key.
                string key = jid.IndexOf("/") >= 0 ? jid.Substring(0, jid.IndexOf("/")) : jid;
                string loadCacheEvent = string.Format("XMPPBuddyLoadedEvent_{0}", key);
                if (ldapObserveEventCache.Contains(loadCacheEvent))
                {
                    ldapObserveEventCache.Remove(loadCacheEvent);
                }
            }));

        }

        /// <summary>
        /// Maps the engine's integer presence to a BuddyStatus. Several inputs share a status: 1
        /// and 2 give Available, and 3 and 5 give Away. 0 and any value outside 1 to 6 give
        /// UnKnown.
        /// </summary>
        private BuddyStatus ConvertPresence(int presence)
        {
            if (presence == 0)
            {
                return BuddyStatus.UnKnown;
            }
            else if (presence == 1)
            {
                return BuddyStatus.Available;
            }
            else if (presence == 2)
            {
                return BuddyStatus.Available;
            }
            else if (presence == 3)
            {
                return BuddyStatus.Away;
            }
            else if (presence == 5)
            {
                return BuddyStatus.Away;
            }
            else if (presence == 4)
            {
                return BuddyStatus.Busy;
            }
            else if (presence == 6)
            {
                return BuddyStatus.Offline;
            }
            else
            {
                return BuddyStatus.UnKnown;
            }
        }

        /// <summary>
        /// Reverse mapping used when publishing our own presence. It is not an exact inverse:
        /// UnKnown and any unlisted status fall to the default and publish 1, and Away always goes
        /// out as 3. So a buddy reported with 5 reads as Away, but Away would be sent as 3.
        /// </summary>
        private int ConvertPresenceBack(BuddyStatus status)
        {
            int presence = 0;

            switch (status)
            {
                case BuddyStatus.Available:
                    presence = 1;
                    break;
                case BuddyStatus.Away:
                    presence = 3;
                    break;
                case BuddyStatus.Busy:
                    presence = 4;
                    break;
                case BuddyStatus.Offline:
                    presence = 6;
                    break;
                default:
                    presence = 1;
                    break;
            }

            return presence;
        }

        private void _XMPPEngine_XMPPDisconnected(int exitCode)
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPDisconnected---------------");
            LogManager.Debug("---------------exitCode : {0}---------------", exitCode);
            

            // exitCode is only logged. The retry timer is not touched here, so whether a reconnect
            // follows depends on the timer already running from an earlier connect error.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (XMPPConnectStatusChanged != null)
                {
                    XMPPConnectStatusChanged(this, new XMPPConnectStatusChangedEventArgs(false, XMPPConnectErrorCode.NoError));
                }
            }));

        }

        private void _XMPPEngine_XMPPConnected()
        {
            LogManager.Debug("---------------_XMPPEngine_XMPPConnected---------------");
            
            // stop timer
            if(_xmppRetryTimer.Enabled)
                _xmppRetryTimer.Stop();
            
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (XMPPConnectStatusChanged != null)
                {
                    XMPPConnectStatusChanged(this, new XMPPConnectStatusChangedEventArgs(true,XMPPConnectErrorCode.NoError));
                }
                
            }));
        }

        private void _XMPPEngine_MessageReceived(string message, string jid)
        {
            LogManager.Debug("---------------_XMPPEngine_MessageReceived---------------");
            LogManager.Debug("---------------jid : {0}, message: ---------------", jid, message);
            
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The received time is taken, in local time, when the UI thread runs this action
                // rather than when the engine delivered the message. A busy dispatcher therefore
                // records a later time.
                DateTime time = DateTime.Now;
                XMPPMessage xmppMessage = new XMPPMessage();
                xmppMessage.SenderJID = jid;
                xmppMessage.ReceivedTime = time;
                xmppMessage.Message = message;
                if (XMPPNewMessageReceived != null)
                {
                    XMPPNewMessageReceived(this, new XMPPNewMessageReceivedEventArgs(xmppMessage));
                }
            }));
        }

        /// <summary>
        /// Raise again the xmpp events cached while ldap events were not ready
        /// </summary>
        public void TriggerLdapObserveEventCache()
        {
            // Replays synchronously on the caller's thread, in Hashtable enumeration order, which
            // is not insertion order. Entries are left in place, so each call raises the whole set
            // again. Keys are matched by the same prefixes used when the entries were added.
            foreach (string eventName in ldapObserveEventCache.Keys)
            {
                if ("XMPPGetRosterFinishedEvent".Equals(eventName))
                {
                    if (XMPPBuddyListReady != null)
                    {
                        XMPPBuddyListReady(this, ldapObserveEventCache[eventName] as XMPPBuddyListReadyEventArgs);
                    }
                }
                else if (eventName.Contains("XMPPBuddyLoadedEvent"))
                {
                    if (XMPPBuddyLoaded != null)
                    {
                        XMPPBuddyLoaded(this, ldapObserveEventCache[eventName] as XMPPBuddyLoadedEventArgs);
                    }
                }
                else if (eventName.Contains("XMPPRosterPresenceEvent"))
                {
                    if (XMPPBuddyStatusChanged != null)
                    {
                        XMPPBuddyStatusChanged(this, ldapObserveEventCache[eventName] as XMPPBuddyStatusChangedEventArgs);
                    }
                }
                else
                {
                    LogManager.Debug("Has some cached event which did not recognize. Event name : " + eventName);
                }
            }
        }

        private void _xmppRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // check if xmpp connect is timeout
            try
            {
                var connectStatus = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus;

                // System.Timers.Timer raises Elapsed on a thread-pool thread, so the login is
                // pushed to the UI thread, where ConnectXMPPServer reads the sign-in panel. Both
                // conditions are checked on every tick. If XMPP is already up, or CMA is in any
                // state other than Connected, the tick does nothing and the timer keeps running.
                if (!IsConnected
                    && connectStatus.Status == ServerConnectionStatus.Connected)
                {
                    LogManager.Debug("xmpp timeout, try to connect");
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ConnectXMPPServer();
                    }));
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so one failing tick does not stop the ticks
                // that follow.
                LogManager.Error("Error occurred while re signin xmpp from timer");
                LogManager.Exception(ex);
            }
        }

        #endregion

        #region CMA event dispatcher event handler
        // call back function for cma provision interface, called when cma provision result is received. 
        // deciced wether connect the xmpp
        private void OnProvisionResultReceived(object sender, ProvisionResultEventArgs e)
        {

            // A null result leaves the current settings and the connection untouched.
            if (e.Result == null)
            {
                LogManager.Warn("XMPPManager::OnProvisionResultReceived get null result");
                return;
            }

            // success
            if (e.Result.statusCode == ProvisionStatus.ProvisionStatus_Resolved)
            {
                // update xmpp settings
                AllowIM = e.Result.XMPPSetting.allowIM;
                // Every XMPP setting is replaced from each resolved result, so later calls to
                // ConnectXMPPServer use the newest JID and URI.
                EnableXMPPDirectory = e.Result.XMPPSetting.enableXMPPDirectory;
                JID = e.Result.XMPPSetting.jid;
                URI = e.Result.XMPPSetting.uri;
                VerifyCert = e.Result.XMPPSetting.verifyCert;
                AutoAcceptInvitation = e.Result.XMPPSetting.autoAcceptInvitation;
                AllowIMStorage = e.Result.XMPPSetting.allowIMStorage;
                // Strips an optional domain prefix from the directory user name, preferring a
                // backslash and then a forward slash. With "CORP\\jdoe" the index is 5 and the
                // result is "jdoe". With no separator, IndexOf returns -1, the start becomes 0 and
                // the whole name is kept. A missing name (integrated login) counts as empty.
                string ldapUserName = e.Result.LDAPSetting.userName ?? string.Empty;
                int domainBaseIndex = (ldapUserName.IndexOf('\\') != -1) ? (ldapUserName.IndexOf('\\')+1):(ldapUserName.IndexOf('/')+1);
                int userNameLength = ldapUserName.Length - domainBaseIndex;
                string getUserName = ldapUserName.Substring(domainBaseIndex, userNameLength);
                // The chat history table is prepared for the directory user before any connect
                // decision, so it exists even when IM is disabled.
                DBManager.Instance.EnsureChatHistoryTableForSpecificUser(getUserName);
                
                // A connected session is dropped when IM or the directory is turned off; otherwise
                // it is kept even if JID or URI changed. When not connected, ConnectXMPPServer
                // checks AllowIM and EnableXMPPDirectory itself and returns false without logging
                // in if either is off.
                if (IsConnected)
                {
                    if (!AllowIM || !EnableXMPPDirectory)
                    {
                        ldapObserveEventCache.Clear();
                        DisconnectXMPPServer();
                    }
                }
                else
                {
                    ConnectXMPPServer();
                }
            }
            // dirty logout
            else if (e.Result.statusCode == ProvisionStatus.ProvisionStatus_Unknown)
            {
                // clear XMPP ldapObserveEventCache
                ldapObserveEventCache.Clear();

                // Status Unknown is handled as a logout: the replay cache and the chat table
                // selection are reset before the engine logs out. Any other status code falls
                // through and is ignored.
                DBManager.Instance.EnsureChatHistoryTableForSpecificUser("");
                // disconnected XMPP
                DisconnectXMPPServer();
            }
        }
        #endregion
        #endregion
        #region constructor
        /// <summary>
        /// Wires the retry timer, every engine callback and the provisioning dispatcher, then the
        /// global network and CMA status events from ModuleContext. Both arguments are dereferenced
        /// immediately, so neither may be null.
        /// </summary>
        public XMPPManager(IXMPPEngine xmppEngine, ICMAProvisionEventDispatcher CMAProvisionEventDispatcher)
        {
            XMPP_RETRY_TIMEOUT = 30000;
            // The timer is created disabled. With the default AutoReset it fires every 30000 ms
            // once started, until it is stopped.
            _xmppRetryTimer = new Timer(XMPP_RETRY_TIMEOUT);
            _xmppRetryTimer.Elapsed += new ElapsedEventHandler(_xmppRetryTimer_Elapsed);

            _XMPPEngine = xmppEngine;
            _XMPPEngine.SendMessageResultReceived += new SendMessageResultHandler(_XMPPEngine_SendMessageResultRecieved);
            _XMPPEngine.MessageReceived += new MessageHandler(_XMPPEngine_MessageReceived);
            _XMPPEngine.XMPPConnected += new XMPPConnected(_XMPPEngine_XMPPConnected);
            _XMPPEngine.XMPPDisconnected += new XMPPDisconnected(_XMPPEngine_XMPPDisconnected);
            _XMPPEngine.XMPPRosterPresenceEvent += new XMPPRosterPresenceHandler(_XMPPEngine_XMPPRosterPresenceEvent);
            _XMPPEngine.XMPPRosterRemoved += new XMPPRosterRemovedHandler(_XMPPEngine_XMPPRosterRemoved);
            _XMPPEngine.XMPPRosterSubscribedEvent += new XMPPRosterSubscribed(_XMPPEngine_XMPPRosterSubscribedEvent);
            _XMPPEngine.XMPPSubscriptionRequestEvent += new XMPPSubscriptionRequestHandler(_XMPPEngine_XMPPSubscriptionRequestEvent);
            _XMPPEngine.XMPPBuddyLoadedEvent += new XMPPRosterLoaded(_XMPPEngine_XMPPBuddyLoadedEvent);
            _XMPPEngine.XMPPGetRosterFinishedEvent += new XMPPGetRosterFinished(_XMPPEngine_XMPPGetRosterFinishedEvent);
            _XMPPEngine.XMPPConnectErrorEvent += new XMPPSigninError(_XMPPEngine_XMPPConnectErrorEvent);
            _XMPPEngine.XMPPRosterUnsubscribedEvent += new XMPPRosterUnsubscribed(_XMPPEngine_XMPPRosterUnsubscribedEvent);
            _CMAProvisionEventDispatcher = CMAProvisionEventDispatcher;
            _CMAProvisionEventDispatcher.ProvisionResultEvent += new EventHandler<ProvisionResultEventArgs>(OnProvisionResultReceived);

            // handle logout event... since it is not reliable to handle -1 in CMA provision result
            ModuleContext.Instance.NetworkMonitor.NetworkStatusChanged += new EventHandler(NetworkMonitor_NetworkStatusChanged);
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += new EventHandler(CMAServerConnectionStatus_ConnectionStatusChanged);
        }

        void CMAServerConnectionStatus_ConnectionStatusChanged(object sender, EventArgs e)
        {
            // Only the Disconnected state is acted on here. Other transitions are left to the
            // retry timer and the connect callbacks.
            var connectStatus = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus;

            if (connectStatus.Status == ServerConnectionStatus.Disconnected)
            {
                LogManager.Debug("---------------CMAServerConnectionStatus detected server down---------------");

                // stop xmpp retry check timer
                _xmppRetryTimer.Stop();

                // assure xmpp disconnected by sending logout
                if (IsConnected)
                {
                    // Logout is sent only while the engine reports a connection, and the retry
                    // timer has already been stopped so no tick can log back in during the outage.
                    _XMPPEngine.Logout();
                }
            }
        }

        void NetworkMonitor_NetworkStatusChanged(object sender, EventArgs e)
        {
            LogManager.Debug("---------------NetworkMonitor_NetworkStatusChanged---------------");

            // A null NetworkConnectionInfo counts as network loss. Logout is sent without checking
            // IsConnected, and this handler does not log back in when the network returns.
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                LogManager.Debug("---------------NetworkMonitor_NetworkStatusChanged : network disconnected---------------");
                _XMPPEngine.Logout();
            }

        }
        #endregion
        #region member methods defined in interface
        /// <summary>
        /// connect to the XMPP server
        /// </summary>
        public bool ConnectXMPPServer()
        {
            // clear the flag to enable connection
            IsKickedOff = false;

            // IsKickedOff is cleared before any check, so even a call that returns false resets
            // it. Login needs AllowIM and EnableXMPPDirectory from a resolved provisioning result,
            // plus a JID that passes the marker test below.
            if (AllowIM && EnableXMPPDirectory && _XMPPEngine != null)
            {
                // Only a JID containing "indomain" and either "[at]" or "@" is used. The text
                // before "indomain" is the user ID with "[at]" turned into "@". The domain is the
                // text between the 8-character "indomain" marker and the first "@", or empty when
                // no "@" follows the marker. The resource
                // is everything after the first "/".
                if (JID.Contains("indomain") && JID.Contains("[at]") ||
                    JID.Contains("indomain") && JID.Contains("@"))
                {
                    string userID = JID.Substring(0, JID.IndexOf("indomain")).Replace("[at]", "@");
                    // The password is read from the sign-in panel in the main window. This must
                    // run on the UI thread and needs an element named signInView whose DataContext
                    // is a SignInPanelViewModel.
                    SignInPanel signInView = (SignInPanel)ViewUtils.WPFWindow().FindName("signInView");
                    SignInPanelViewModel signInViewModel = signInView.DataContext as SignInPanelViewModel;
                    string password = signInViewModel.Password;
                    // If the first @ comes before the end of the marker, as when the user part
                    // already holds a plain @, the index is below indomain+8 and the domain is
                    // empty.
                    string domain = JID.IndexOf("@") >= JID.IndexOf("indomain") + 8 ? JID.Substring(JID.IndexOf("indomain")+8, JID.IndexOf("@")-JID.IndexOf("indomain")-8) : string.Empty;
                    // With no slash, IndexOf gives -1, so Substring starts at 0 and the whole JID
                    // becomes the resource.
                    string resource = JID.Substring(JID.IndexOf("/") + 1, JID.Length - JID.IndexOf("/") - 1);
                    if (signInViewModel.EnableIntegratedLogin)
                    {
                        // SSO signin, type server is bypass
                        _XMPPEngine.Login(string.Empty, string.Empty, URI, URI, string.Empty, resource);
                    }
                    else
                    {
                        // A true result means only that Login was issued. The outcome arrives
                        // later through the connected and connect-error callbacks.
                        _XMPPEngine.Login(userID, password, URI, URI, domain, resource);
                    }

                    // connect is running in different thread, caution if thread safety became issue
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Disconnect the XMPP server
        /// </summary>
        public bool DisconnectXMPPServer()
        {
            // Logout is issued without checking IsConnected, so true means only that an engine
            // exists.
            if (_XMPPEngine != null)
            {
                Debug.Assert(null != _XMPPEngine);
                _XMPPEngine.Logout();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Change the presence
        /// </summary>
        /// <param name="status"></param>
        public void ChangePresence(BuddyStatus status)
        {
            LogManager.Debug("---------------ChangePresence---------------");
            LogManager.Debug("---------------status : {0}---------------", status);
            if (_XMPPEngine != null)
            {
                // The status passes through ConvertPresenceBack, so UnKnown is published as
                // Available (1).
                _XMPPEngine.XMPPChangePresence(ConvertPresenceBack(status));
            }
            else
            {
                Debug.Assert(null != _XMPPEngine);
            }
        }

        /// <summary>
        /// Set in a call presence
        /// </summary>
        public void SetInACallPresence()
        {
            LogManager.Debug("---------------SetInACallPresence---------------");
            if (_XMPPEngine != null)
            {
                // Publishes Available together with three extra flags. Watching clients apply the
                // rule in the presence handler, where an Available presence with extInACallCap
                // shows as Busy.
                _XMPPEngine.XMPPChangePresence(ConvertPresenceBack(BuddyStatus.Available), false, true, true);
            }
            else
            {
                Debug.Assert(null != _XMPPEngine);
            }
        }

        /// <summary>
        /// Request Buddy List, the method will block before get response or reach maximum waiting time.
        /// </summary>
        public void GetRoster()
        {
            if (_XMPPEngine != null)
            {
                // The integer return value is not used. Roster entries arrive through the
                // buddy-loaded and roster-finished callbacks.
                int ret = _XMPPEngine.XMPPGetRoster();
            }
            else
            {
                Debug.Assert(null != _XMPPEngine);
            }
        }

        public void AddBuddy(XMPPBuddy buddy)
        {
            LogManager.Debug("---------------AddBuddy---------------");
            if (_XMPPEngine != null)
            {
                // A null buddy is ignored without a log or an error, and only its JID and Name are
                // sent.
                if (buddy != null)
                {
                    LogManager.Debug("---------------buddy jid : {0}---------------", buddy.JID);
                    _XMPPEngine.AddBuddy(buddy.JID, buddy.Name);
                }
            }
            else
            {
                Debug.Assert(null != _XMPPEngine);
            }
        }

        public void ConfirmBuddyAddRequest(string jid, bool agree)
        {
            LogManager.Debug("---------------ConfirmBuddyAddRequest---------------");
            LogManager.Debug("---------------jid : {0}, agree : {1}---------------", jid,agree);
            if (_XMPPEngine != null)
            {
                // Sends the user's answer for a jid that earlier came through the
                // subscription-request callback and XMPPAddBuddyRequested.
                _XMPPEngine.xmppConfirmBuddyRequest(jid, agree);
            }
            else
            {
                Debug.Assert(null != _XMPPEngine);
            }
        }

        public void DeleteBuddy(XMPPBuddy buddy)
        {
            LogManager.Debug("---------------DeleteBuddy---------------");
            if (_XMPPEngine != null)
            {
                if (buddy != null)
                {
                    LogManager.Debug("---------------buddy jid : {0}---------------", buddy.JID);
                    // Only the JID is sent. If the engine then reports the removal, the
                    // roster-removed callback raises XMPPBuddyDeleted.
                    _XMPPEngine.RemoveBuddy(buddy.JID);
                }
            }
            else
            {
                Debug.Assert(null != _XMPPEngine);
            }
        }

        public void SendMessage(XMPPBuddy buddy, string message)
        {
            LogManager.Debug("---------------SendMessage---------------");
            if (_XMPPEngine != null)
            {
                if (buddy != null)
                {
                    LogManager.Debug("---------------jid : {0}, message {1}---------------", buddy.JID, message);
                    // The message goes to buddy.JID with a trailing argument that is always 0
                    // here. The send result comes back through XMPPSendMessageResultReceived.
                    _XMPPEngine.XMPPSendMessage(buddy.JID, message, 0);
                }
            }
            else
            {
                Debug.Assert(null != _XMPPEngine);
            }
        }
        #endregion

        #region Public properties
        #region read only properties
        public bool IsConnected 
        { 
            get
            {
                // Read straight from the engine on each access. The retry tick, the provisioning
                // handler and the CMA disconnect handler all decide on this value.
                return _XMPPEngine.IsConnected;
            }
        }
        #endregion

        #region true write and true read properties
        /// <summary>
        /// Set on a user-conflict error and cleared by ConnectXMPPServer. No method in this class
        /// reads it to block a login.
        /// </summary>
        public bool IsKickedOff
        {
            get
            {
                return _isKickedOff;
            }
            set
            {
                _isKickedOff = value;
            }
        }
        #endregion
        #endregion
        #region Public events
        /// <summary>
        /// Engine-driven events are queued to the UI thread with BeginInvoke, so they fire after
        /// the engine callback has returned. Replays from TriggerLdapObserveEventCache fire
        /// synchronously on the caller's thread instead.
        /// </summary>
        public event EventHandler<XMPPConnectStatusChangedEventArgs> XMPPConnectStatusChanged;
        public event EventHandler XMPPLoginKickedOff;
        public event EventHandler<XMPPBuddyLoadedEventArgs> XMPPBuddyLoaded;
        public event EventHandler<XMPPBuddyListReadyEventArgs> XMPPBuddyListReady;
        public event EventHandler<XMPPBuddyStatusChangedEventArgs> XMPPBuddyStatusChanged;
        public event EventHandler<XMPPNewMessageReceivedEventArgs> XMPPNewMessageReceived;
        public event EventHandler<XMPPSendMessageResultReceivedEventArgs> XMPPSendMessageResultReceived;
        public event AddBuddyRequestedEventHandler XMPPAddBuddyRequested;
        public event EventHandler<XMPPBuddyAddedEventArgs> XMPPBuddyAdded;
        public event EventHandler<XMPPBuddyDeletedEventArgs> XMPPBuddyDeleted;
        public event EventHandler<XMPPUnSubscribeBuddyEventArgs> XMPPUnSubscribeBuddy;
        #endregion
        #region Public proerites
        /// <summary>
        /// These values are filled only from resolved provisioning results. Until then AllowIM is
        /// false and JID is null, so ConnectXMPPServer returns false.
        /// </summary>
        public bool AllowIM { get; private set; }
        public bool EnableXMPPDirectory { get; private set; }
        public string JID { get; private set; }
        public string URI { get; private set; }
        public bool VerifyCert { get; private set; }
        public bool AutoAcceptInvitation { get; private set; }
        public bool AllowIMStorage { get; private set; }
        #endregion
        #region private members
        /// <summary>
        /// The constructor assigns the same 30000 ms again before it builds the timer.
        /// </summary>
        private double XMPP_RETRY_TIMEOUT = 30 * 1000; //  30s
        private IXMPPEngine _XMPPEngine;
        private ICMAProvisionEventDispatcher _CMAProvisionEventDispatcher;
        private System.Timers.Timer _xmppRetryTimer;
        private bool _isKickedOff = false;
        // Cache for xmpp event while ldap events not ready
        private Hashtable ldapObserveEventCache = new Hashtable();


        /// <summary>
        /// Returns the field itself, so callers share the same entries that the handlers add,
        /// overwrite and clear.
        /// </summary>
        public Hashtable LdapObserveEventCache
        {
            get
            {
                return ldapObserveEventCache;
            }
        }
        #endregion
    }
}
