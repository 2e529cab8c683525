/*
 * Connects the XMPP manager's message events to the chat history table and to the chat UI's
 * events. Sent messages enter through SendMessage and received ones through
 * OnXMPPNewMessageReceived. Both go through StoreMessage, which finds or creates the contact's
 * group, inserts the message row and updates the group's counters, and then raise their own event
 * plus MessageGroupChanged. The open-conversation state (IsInChatInputView and ChatorJID) decides
 * whether a received message is stored as read, and the backup fields let a call set that state
 * aside and restore it. The query methods read the same table and find contacts through the LDAP
 * manager, passing addresses through BareJID so they match the stored keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Chator
{
    /// <summary>
    /// Chat messages through the XMPP manager, stored in the signed-in user's chat history table
    /// (one group per contact, keyed by the contact's bare address in lower case). Received
    /// messages arrive on the UI thread, where the XMPP manager raises them.
    /// </summary>
    internal class ChatManager : IChatManager
    {
        private readonly IXMPPManager _xmppManager;

        /// <summary>
        /// Open-conversation state, read by OnXMPPNewMessageReceived to decide whether a received
        /// message counts as read.
        /// </summary>
        private bool _isInChatInputView = false;
        private string _chatorJID = string.Empty;

        /// <summary>
        /// Copy of the open-conversation state while a call runs; _backedUp records whether the
        /// copy holds anything to restore.
        /// </summary>
        private bool _backupIsInChatInputView = false;
        private string _backupChatorJID = string.Empty;
        private bool _backedUp = false;

        public ChatManager()
        {
            // ModuleContext must already hold its XMPP manager, because the handlers are attached
            // as soon as the instance is built.
            _xmppManager = ModuleContext.Instance.XMPPManager;
            _xmppManager.XMPPNewMessageReceived += OnXMPPNewMessageReceived;
            _xmppManager.XMPPSendMessageResultReceived += OnXMPPSendMessageResultReceived;
            _xmppManager.XMPPAddBuddyRequested += OnXMPPAddBuddyRequested;
        }

        #region Events
        public event EventHandler<MessageReceivedNotifyEventArgs> MessageReceived;

        public event EventHandler<MessageSendedNotifyEventArgs> MessageSended;

        public event EventHandler<MessageGroupChangedNotifyEventArgs> MessageGroupChanged;

        public event EventHandler GroupUnReadMsgCountReseted;

        public event AddBuddyRequestedEventHandler AddBuddyRequested;
        #endregion

        #region Properties
        public bool IsInChatInputView
        {
            get { return _isInChatInputView; }
            set { _isInChatInputView = value; }
        }

        public string ChatorJID
        {
            get { return _chatorJID; }
            set { _chatorJID = value; }
        }

        public bool IsCallFromChat { get; set; }

        public string CallChatorJID { get; set; }

        /// <summary>
        /// Fetched from DBManager on every access rather than kept in a field, so each use gets
        /// whatever table DBManager holds at that moment.
        /// </summary>
        private IChatHistoryTable HistoryTable
        {
            get { return DBManager.Instance.ChatHistoryTable; }
        }
        #endregion

        #region Sending and receiving
        public void SendMessage(string chatorName, string chatorJID, string message)
        {
            // A null or empty address or text is neither sent nor stored.
            if (string.IsNullOrEmpty(chatorJID) || string.IsNullOrEmpty(message))
            {
                return;
            }

            // A throwaway buddy with unknown status, built only to address the send.
            XMPPBuddy buddy = new XMPPBuddy();
            buddy.JID = chatorJID;
            buddy.Name = chatorName;
            buddy.Status = BuddyStatus.UnKnown;
            _xmppManager.SendMessage(buddy, message);

            DateTime sendTime = DateTime.Now;
            // Without a display name, the name comes from the address, e.g. "Bob@Example/desk"
            // gives "bob".
            string name = string.IsNullOrEmpty(chatorName) ? NameFromJID(chatorJID) : chatorName;
            // Stored under the bare lower-case address and marked read, since the user wrote it;
            // MessageSended still carries the address exactly as the caller passed it.
            ChatHistoryGroupInfo group = StoreMessage(BareJID(chatorJID), name, null, message, MessageDirection.Send, sendTime, true);

            if (MessageSended != null)
            {
                MessageSended(this, new MessageSendedNotifyEventArgs(chatorJID, name, sendTime, message));
            }
            // If storing failed, group is null and no group event is raised, although
            // MessageSended has already fired.
            RaiseGroupChanged(group, message);
        }

        private void OnXMPPNewMessageReceived(object sender, XMPPNewMessageReceivedEventArgs e)
        {
            XMPPMessage message = e.Message;
            // Messages with no sender address are dropped without being stored or reported.
            if (message == null || string.IsNullOrEmpty(message.SenderJID))
            {
                return;
            }

            string bareJID = BareJID(message.SenderJID);
            if (string.IsNullOrEmpty(message.SenderName))
            {
                // The name is written into the received message object itself, so MessageReceived
                // listeners get it filled in.
                message.SenderName = SenderNameOf(bareJID);
            }

            // A message from the conversation on screen is read at once.
            bool isRead = _isInChatInputView && !string.IsNullOrEmpty(_chatorJID) && bareJID.Equals(BareJID(_chatorJID));
            // The resource part of the sender address is passed along so the group can remember
            // the device the contact last wrote from.
            ChatHistoryGroupInfo group = StoreMessage(bareJID, message.SenderName, ResourceOf(message.SenderJID), message.Message,
                MessageDirection.Receive, message.ReceivedTime, isRead);

            if (MessageReceived != null)
            {
                MessageReceived(this, new MessageReceivedNotifyEventArgs(message));
            }
            RaiseGroupChanged(group, message.Message);
        }

        private void OnXMPPSendMessageResultReceived(object sender, XMPPSendMessageResultReceivedEventArgs e)
        {
            // The send result is only logged; stored rows keep the SendResult they were inserted
            // with.
            LogManager.Debug("ChatManager: send result for {0}, message id {1}", e.JID, e.MsgId);
        }

        /// <summary>
        /// Returns what the subscribed handler decides (with several handlers, the last one's
        /// result as C# delegates do), or false when nobody listens.
        /// </summary>
        private bool OnXMPPAddBuddyRequested(object sender, XMPPAddBuddyRequestEventArgs args)
        {
            AddBuddyRequestedEventHandler handler = AddBuddyRequested;
            if (handler != null)
            {
                return handler(this, args);
            }
            return false;
        }

        /// <summary>
        /// Adds the message to the contact's group, creating the group for a first message, and
        /// returns the updated group (null when the history table cannot be written).
        /// </summary>
        private ChatHistoryGroupInfo StoreMessage(string bareJID, string buddyName, string resourceName, string text, MessageDirection direction, DateTime time, bool isRead)
        {
            try
            {
                IChatHistoryTable table = HistoryTable;
                ChatHistoryGroupInfo group = table.GetChatGroupInfoByJID(bareJID);
                if (group == null)
                {
                    // A new group starts with ID 0 and zero counts; the table assigns the real ID,
                    // which is why the group is read back before the message row needs group.ID.
                    group = new ChatHistoryGroupInfo(0, bareJID, buddyName ?? bareJID, direction, time, 0, 0);
                    group.LastRcvMsgResourceName = resourceName ?? string.Empty;
                    table.InsertGroupInfo(group);
                    group = table.GetChatGroupInfoByJID(bareJID);
                    if (group == null)
                    {
                        LogManager.Error("ChatManager: cannot create chat history group for {0}", bareJID);
                        return null;
                    }
                }

                ChatHistoryDetailInfo detail = new ChatHistoryDetailInfo();
                detail.GroupID = group.ID;
                detail.Message = text ?? string.Empty;
                detail.Direction = direction;
                detail.Time = time;
                detail.Readed = isRead;
                detail.SendResult = 0;
                table.InsertDetailInfo(detail);

                group.LastMsgDirection = direction;
                group.LastMsgTime = time;
                // For example, a group with MsgCount 4 and UnReadMsgCount 1 that receives an
                // unread message ends with 5 and 2.
                group.MsgCount = group.MsgCount + 1;
                if (!isRead)
                {
                    group.UnReadMsgCount = group.UnReadMsgCount + 1;
                }
                // Only a received message that carries a resource changes the remembered device;
                // sent messages keep the previous one.
                if (direction == MessageDirection.Receive && !string.IsNullOrEmpty(resourceName))
                {
                    group.LastRcvMsgResourceName = resourceName;
                }
                // A null resource is stored as empty text, so GetLastRcvMsgResourceNameByJID reads
                // back empty rather than null.
                if (group.LastRcvMsgResourceName == null)
                {
                    group.LastRcvMsgResourceName = string.Empty;
                }
                table.UpdateGroupInfo(group);
                return group;
            }
            catch (Exception ex)
            {
                LogManager.Error("ChatManager: cannot store chat message for {0}: {1}", bareJID, ex.Message);
                return null;
            }
        }

        private void RaiseGroupChanged(ChatHistoryGroupInfo group, string lastMessage)
        {
            if (group != null && MessageGroupChanged != null)
            {
                MessageGroupChanged(this, new MessageGroupChangedNotifyEventArgs(group, lastMessage));
            }
        }
        #endregion

        #region History
        public List<ChatHistoryDetailInfo> QueryChatHistoryDetailInfoByJID(string jid)
        {
            List<ChatHistoryDetailInfo> details = new List<ChatHistoryDetailInfo>();
            // An empty address gives an empty list, not null; a table error also leaves the list
            // empty.
            if (string.IsNullOrEmpty(jid))
            {
                return details;
            }

            try
            {
                ChatHistoryGroupInfo group = HistoryTable.GetChatGroupInfoByJID(BareJID(jid));
                if (group != null)
                {
                    details = HistoryTable.GetAllDetailInfosInGroup(group);
                    // The table gives the newest first; the chat view draws the oldest first.
                    details.Reverse();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("ChatManager: cannot read chat history of {0}: {1}", jid, ex.Message);
            }
            return details;
        }

        /// <summary>
        /// Every stored conversation, newest first; presence is left unknown for the list to fill
        /// in from the roster events.
        /// </summary>
        public List<ChatMessageGroup> QueryAllChatHistoryGroups()
        {
            List<ChatMessageGroup> groups = new List<ChatMessageGroup>();
            // If reading fails partway, the groups built so far are returned.
            try
            {
                // Seconds are cut from the culture's long time pattern, e.g. "HH:mm:ss" becomes
                // "HH:mm" and "h:mm:ss tt" becomes "h:mm tt".
                string timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Replace(":ss", "");
                foreach (ChatHistoryGroupInfo info in HistoryTable.GetAllGroupInfos())
                {
                    ChatMessageGroup group = new ChatMessageGroup();
                    group.ChatName = info.BuddyName;
                    group.JID = info.JID;
                    group.LastMsgTimeBackup = info.LastMsgTime;
                    group.LastMsgTime = info.LastMsgTime.ToString(timeFormat);
                    group.MessageCount = info.MsgCount;
                    group.UnReadMsgCount = info.UnReadMsgCount;

                    List<ChatHistoryDetailInfo> details = HistoryTable.GetAllDetailInfosInGroup(info);
                    ChatHistoryDetailInfo last = null;
                    foreach (ChatHistoryDetailInfo detail in details)
                    {
                        // The latest message by time is kept; with ">=", of two equal times the
                        // one later in the list wins.
                        if (last == null || detail.Time >= last.Time)
                        {
                            last = detail;
                        }
                    }
                    group.LastMessage = last != null ? last.Message : string.Empty;

                    groups.Add(group);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("ChatManager: cannot read chat history groups: {0}", ex.Message);
            }
            return groups;
        }

        public void ResetGroupUnReadMsgCount(string buddyName)
        {
            // This is keyed by buddy name, not by address; the event is raised afterwards so the
            // chat list reloads its counts.
            HistoryTable.ResetGroupUnReadMsgCount(buddyName);
            if (GroupUnReadMsgCountReseted != null)
            {
                GroupUnReadMsgCountReseted(this, EventArgs.Empty);
            }
        }

        public void DeleteSpecialChatHistory(string jid)
        {
            if (string.IsNullOrEmpty(jid))
            {
                return;
            }

            // The event is raised even when no group matched, so listeners reload either way.
            ChatHistoryGroupInfo group = HistoryTable.GetChatGroupInfoByJID(BareJID(jid));
            if (group != null)
            {
                HistoryTable.DeleteGroupInfo(group);
            }
            if (GroupUnReadMsgCountReseted != null)
            {
                GroupUnReadMsgCountReseted(this, EventArgs.Empty);
            }
        }

        public string GetLastRcvMsgResourceNameByJID(string jid)
        {
            if (string.IsNullOrEmpty(jid))
            {
                return string.Empty;
            }

            ChatHistoryGroupInfo group = HistoryTable.GetChatGroupInfoByJID(BareJID(jid));
            if (group == null || group.LastRcvMsgResourceName == null)
            {
                return string.Empty;
            }
            return group.LastRcvMsgResourceName;
        }
        #endregion

        #region Contacts
        public ContactInfo QueryChatorByJID(string jid)
        {
            if (string.IsNullOrEmpty(jid))
            {
                return null;
            }
            return ModuleContext.Instance.LDAPManager.SearchContactByJID(BareJID(jid));
        }

        public ContactInfo QueryChatorByName(string chatName)
        {
            if (string.IsNullOrEmpty(chatName))
            {
                return null;
            }

            // The stored conversation with this name is tried first, then the local contacts by an
            // exact, case-sensitive match on LDAPUserName.
            ChatHistoryGroupInfo group = HistoryTable.GetChatGroupInfoByBuddyName(chatName);
            if (group != null)
            {
                ContactInfo contact = QueryChatorByJID(group.JID);
                if (contact != null)
                {
                    return contact;
                }
            }

            ContactInfo[] locals = ModuleContext.Instance.LDAPManager.QueryLocalContacts();
            if (locals != null)
            {
                foreach (ContactInfo contact in locals)
                {
                    if (contact != null && chatName.Equals(contact.LDAPUserName))
                    {
                        return contact;
                    }
                }
            }
            return null;
        }

        private string SenderNameOf(string bareJID)
        {
            ContactInfo contact = QueryChatorByJID(bareJID);
            // A name that is literally "(null)" counts as missing; the fallbacks are the name
            // stored in the group, then the user part of the address.
            if (contact != null && !string.IsNullOrEmpty(contact.LDAPUserName) && !"(null)".Equals(contact.LDAPUserName))
            {
                return contact.LDAPUserName;
            }

            ChatHistoryGroupInfo group = HistoryTable.GetChatGroupInfoByJID(bareJID);
            if (group != null && !string.IsNullOrEmpty(group.BuddyName))
            {
                return group.BuddyName;
            }
            return NameFromJID(bareJID);
        }
        #endregion

        #region Call state
        public void BackUpJIDAndIndicatorOutofCall()
        {
            // Each call overwrites any earlier backup.
            _backupIsInChatInputView = _isInChatInputView;
            _backupChatorJID = _chatorJID;
            _backedUp = true;
        }

        /// <summary>
        /// Puts back what the last connected call backed up; a call that never connected backed
        /// up nothing and changes nothing.
        /// </summary>
        public void RecoverJIDAndIndicatorOutofCall()
        {
            if (!_backedUp)
            {
                return;
            }
            // The flag is cleared before restoring, so a second recover with no new backup does
            // nothing.
            _backedUp = false;
            _isInChatInputView = _backupIsInChatInputView;
            _chatorJID = _backupChatorJID;
        }
        #endregion

        #region Address helpers
        /// <summary>
        /// "User@Domain/desk" gives "user@domain".
        /// </summary>
        private static string BareJID(string jid)
        {
            if (string.IsNullOrEmpty(jid))
            {
                return string.Empty;
            }
            // Only the first slash splits off the resource.
            int slash = jid.IndexOf('/');
            string bare = slash >= 0 ? jid.Substring(0, slash) : jid;
            return bare.Trim().ToLower();
        }

        private static string ResourceOf(string jid)
        {
            // The caller must pass a non-null address; "a@b/desk/x" gives "desk/x", and an address
            // without a slash gives empty text.
            int slash = jid.IndexOf('/');
            return slash >= 0 ? jid.Substring(slash + 1) : string.Empty;
        }

        /// <summary>
        /// The user part of the address, without the "indomain" marker the directory adds, e.g.
        /// "alice[at]corpindomain@xmpp" gives "alice[at]corp".
        /// </summary>
        private static string NameFromJID(string jid)
        {
            string name = BareJID(jid);
            int at = name.IndexOf('@');
            if (at > 0)
            {
                name = name.Substring(0, at);
            }
            int marker = name.IndexOf("indomain");
            // The marker is cut only when it follows at least one character, so a name that starts
            // with "indomain" is kept whole.
            if (marker > 0)
            {
                name = name.Substring(0, marker);
            }
            return name;
        }
        #endregion
    }
}
