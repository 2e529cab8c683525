/*
 * Maintains the list of chat conversations shown in the chat history pane, together with each
 * conversation's presence status. Buddy events from the XMPP manager are stored in
 * contactStatusTable under lower-cased JIDs. A conversation's status is the highest status among
 * the keys that contain its JID. Loss of network or any XMPP connection change clears that table
 * and forces online conversations offline. Chat manager events either update one conversation in
 * place and re-sort the list, or reload every conversation from the chat manager.
 */
using System; 
using System.Linq;
using RealPresenceDesktop.Model.Chator;
using System.Collections.Generic;
using RealPresenceDesktop.Utilities; 
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Model.LDAP;
using System.Collections;

namespace RealPresenceDesktop.ViewModel
{
    public class ChatViewModel : ViewModelBase
    {
        private List<ChatMessageGroup> chatMessageGroups = new List<ChatMessageGroup>();
        private IChatManager chatManager = ModuleContext.Instance.ChatManager;
        private IXMPPManager xmppManager = ModuleContext.Instance.XMPPManager;
        /// <summary>
        /// Keys are matched against conversation JIDs by substring, so several keys may contribute
        /// to one conversation's status.
        /// </summary>
        private Hashtable contactStatusTable = new Hashtable();

        public ChatViewModel()
        {
            xmppManager.XMPPBuddyListReady += new EventHandler<XMPPBuddyListReadyEventArgs>(xmppManager_XMPPBuddyListReady);
            xmppManager.XMPPBuddyLoaded += new EventHandler<XMPPBuddyLoadedEventArgs>(xmppManager_XMPPBuddyLoaded);
            xmppManager.XMPPBuddyDeleted += new EventHandler<XMPPBuddyDeletedEventArgs>(xmppManager_XMPPBuddyDeleted);
            xmppManager.XMPPBuddyStatusChanged += new EventHandler<XMPPBuddyStatusChangedEventArgs>(xmppManager_XMPPBuddyStatusChanged);
            chatManager.MessageGroupChanged+=new EventHandler<MessageGroupChangedNotifyEventArgs>(chatManager_MessageGroupChanged);
            chatManager.GroupUnReadMsgCountReseted += new EventHandler(chatManager_GroupUnReadMsgCountReseted);
            ModuleContext.Instance.NetworkMonitor.NetworkStatusChanged += onNetworkConnectionStatusChanged;
            xmppManager.XMPPConnectStatusChanged += new EventHandler<XMPPConnectStatusChangedEventArgs>(xmppManager_XMPPConnectStatusChanged);
        }

        /// <summary>
        /// if net disconnected, clear the map and set all contact offline
        /// </summary>
        private void onNetworkConnectionStatusChanged(object sender, EventArgs e)
        {
            // Any address other than the unassigned one means the network is still up, so nothing
            // is cleared.
            if (!"0.0.0.0".Equals(NetworkUtil.GetIPAddress()))
            {
                return;
            }
            contactStatusTable.Clear();

            foreach (ChatMessageGroup group in ChatMessageGroups)
            {
                // Relies on the ContactStatus ordering: every value above Offline is treated as
                // online and downgraded, while Offline and lower values are left as they are.
                if (group.Status > ContactStatus.Offline)
                {
                    group.Status = ContactStatus.Offline;
                }
            }
        }

        /// <summary>
        /// Reacts to every connect status change without looking at the event's contents, dropping
        /// all cached presence each time.
        /// </summary>
        void xmppManager_XMPPConnectStatusChanged(object sender, XMPPConnectStatusChangedEventArgs e)
        {
            contactStatusTable.Clear();

            foreach (ChatMessageGroup group in ChatMessageGroups)
            {
                if (group.Status > ContactStatus.Offline)
                {
                    group.Status = ContactStatus.Offline;
                }
            }
        }

        /// <summary>
        /// if buddy group exist, use the old node, else create a group list, and query
        /// </summary>
        private void chatManager_MessageGroupChanged(object sender, MessageGroupChangedNotifyEventArgs e)
        {
            bool ret = false;
            if (this.ChatMessageGroups != null)
            {
                foreach (ChatMessageGroup group in this.ChatMessageGroups)
                {
                    // Conversations are matched by BuddyName against ChatName, and only the first
                    // match is updated.
                    if (e.NewGroupInfo.BuddyName == group.ChatName)
                    {
                        group.LastMessage = e.LastMessage;
                        group.LastMsgTimeBackup = e.NewGroupInfo.LastMsgTime;
                        // The culture's long time pattern with ":ss" removed: "h:mm:ss tt" becomes
                        // "h:mm tt", so the shown time drops seconds while LastMsgTimeBackup keeps
                        // the full value.
                        string timeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

                        //filter second pattern
                        timeFormat = timeFormat.Replace(":ss", "");
                        group.LastMsgTime = e.NewGroupInfo.LastMsgTime.ToString(timeFormat);
                        group.MessageCount = e.NewGroupInfo.MsgCount;
                        group.UnReadMsgCount = e.NewGroupInfo.UnReadMsgCount;

                        ret = true;
                        break;
                    }
                }
                if (ret)
                {
                    // Sorting a copy and then reversing it gives descending order under
                    // ChatMessageGroup's own comparison.
                    List<ChatMessageGroup> list = this.ChatMessageGroups.ToList<ChatMessageGroup>();

                    //order by last message receive time or send time
                    list.Sort();
                    list.Reverse();
                    this.ChatMessageGroups = list;
                    //changed list reference , so don't use reference reset method
                    OnPropertyChanged("ChatMessageGroups");
                }
                else
                {
                    // An unknown buddy means a new conversation, so the whole list is reloaded
                    // instead of patched.
                    QueryChatMessageGroups();
                }
            }
            else
            {
                LogManager.Debug("error in chatManager_MessageGroupChanged");
            }
        }

        void chatManager_GroupUnReadMsgCountReseted(object sender, EventArgs e)
        {
            QueryChatMessageGroups();
        }

        /// <summary>
        /// Removes every cached status whose key contains the deleted JID, ignoring case. It then
        /// recomputes the first conversation whose lower-cased JID occurs in the deleted JID; with
        /// no keys left, that conversation falls back to UnKnown.
        /// </summary>
        void xmppManager_XMPPBuddyDeleted(object sender, XMPPBuddyDeletedEventArgs e)
        {
            string jid = e.BuddyJID;
            List<string> removeKeys = new List<string>();
            string curKey;
            foreach (object key in contactStatusTable.Keys)
            {
                curKey = (string)key;
                if (curKey.ToLower().Contains(jid.ToLower()))
                    removeKeys.Add(curKey); 
            }
            foreach (string key in removeKeys)
            {
                curKey = key;
                contactStatusTable.Remove(curKey);
            }
            
            foreach (ChatMessageGroup dv in ChatMessageGroups)
            {
                if (jid.Contains(dv.JID.ToLower()))
                {
                    dv.Status = getGroupStatus(dv.JID);
                    break;
                }
            }
        }

        /// <summary>
        /// Adds or overwrites the status for this exact lower-cased JID, then recomputes only the
        /// first conversation whose JID is contained in it.
        /// </summary>
        void xmppManager_XMPPBuddyStatusChanged(object sender, XMPPBuddyStatusChangedEventArgs e)
        {
            string jid = e.JID.ToLower();
            string nickName = e.NickName;
            BuddyStatus buddyStatus = e.Status;
            // update the root head page
            if (contactStatusTable.Contains(jid))
            {
                contactStatusTable[jid] = buddyStatus;
            }
            else
            {
                contactStatusTable.Add(jid, buddyStatus);
                
            }
             
            foreach (ChatMessageGroup dv in ChatMessageGroups)
            {
                if (jid.Contains(dv.JID.ToLower()))
                {
                    dv.Status = getGroupStatus(dv.JID);
                    break;
                }
            } 
        }

        /// <summary>
        /// A newly loaded buddy is recorded as Offline, overwriting any earlier status stored under
        /// the same key.
        /// </summary>
        void xmppManager_XMPPBuddyLoaded(object sender, XMPPBuddyLoadedEventArgs e)
        {
            string jid = e.JID.ToLower();
            string nickName = e.NickName;
            BuddyStatus buddyStatus = BuddyStatus.Offline; // when add buddy, status is always offline

            if (contactStatusTable.Contains(jid))
            {
                contactStatusTable[jid] = ContactStatus.Offline;
            }
            else
            {
                contactStatusTable.Add(jid, ContactStatus.Offline);
                 
            }
            
            foreach (ChatMessageGroup dv in ChatMessageGroups)
            {
                if (jid.Contains(dv.JID.ToLower()))
                {
                    dv.Status = getGroupStatus(dv.JID);
                    break;
                }
            } 
        }

        void xmppManager_XMPPBuddyListReady(object sender, XMPPBuddyListReadyEventArgs e)
        {
            
        }

        /// <summary>
        /// Starts at UnKnown and keeps the highest status among all keys that contain the
        /// lower-cased JID. For example, if one key for a conversation holds Offline and another
        /// holds a higher value, the higher one wins. With no matching key the result stays
        /// UnKnown.
        /// </summary>
        private ContactStatus getGroupStatus(string groupJid)
        {
            ContactStatus hihgest = ContactStatus.UnKnown;
            foreach (string key in contactStatusTable.Keys)
            {
                if (key.Contains(groupJid.ToLower()))
                {
                    if ((ContactStatus)contactStatusTable[key] > hihgest)
                        hihgest = (ContactStatus)contactStatusTable[key];
                }
            }
            return hihgest;
        }


        #region DB operate

        public ContactInfo GetChatorByName(string chatName)
        {
            return chatManager.QueryChatorByName(chatName);
        }


        /// <summary>
        /// Replaces the whole list through the setter, which raises the change notification, and
        /// afterwards calls TriggerLdapObserveEventCache.
        /// </summary>
        public void QueryChatMessageGroups()
        {
            List<ChatMessageGroup> groupInfo = chatManager.QueryAllChatHistoryGroups();
            this.ChatMessageGroups = groupInfo;
            if (xmppManager != null)
            {
                xmppManager.TriggerLdapObserveEventCache();
            }
        }

        public void ResetGroupUnReadMsgCount(string buddyName)
        {
            chatManager.ResetGroupUnReadMsgCount(buddyName);
        }
        #endregion

        /// <summary>
        /// The setter assigns only while the current list is non-null. The field starts as an empty
        /// list, but once null has been assigned, every later assignment is ignored.
        /// </summary>
        public List<ChatMessageGroup> ChatMessageGroups
        {
            get { return chatMessageGroups; }
            set
            {
                if (chatMessageGroups != null)
                {
                    chatMessageGroups = value;
                    OnPropertyChanged("ChatMessageGroups");
                }
            }
        }
    }
}
