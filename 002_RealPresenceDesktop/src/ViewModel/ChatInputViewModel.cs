/*
 * Backs the chat input view for a single conversation. It loads a contact's stored message
 * history, sends messages, and relays the chat manager's send and receive events to the view while
 * keeping a running message count. It also tells the chat manager which conversation is on screen
 * and decides whether a call can be offered, using protocol preferences, LDAP device data and the
 * current call sessions. Finally, it refreshes the contact's LDAP entry, starting a directory bind
 * first when needed, and reports completion through UpdateChatorInfoFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Model.Chator;
using System.Runtime.CompilerServices;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.XMLAPI.schema;
using System.Windows.Controls;
using System.Collections.Specialized;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;


namespace RealPresenceDesktop.ViewModel
{
    public class ChatInputViewModel : ViewModelBase
    {
        private IChatManager _chatManager = ModuleContext.Instance.ChatManager;
        ILDAPQuery query = null;

        /// <summary>
        /// These subscriptions feed MessageCount, the re-raised MessageSended and MessageReceived
        /// events, and the NotInCall notification.
        /// </summary>
        public ChatInputViewModel()
        {
            MessageList = new List<ChatHistoryDetailInfo>();
            _chatManager.MessageSended += new EventHandler<MessageSendedNotifyEventArgs>(_chatManager_MessageSended);
            _chatManager.MessageReceived += new EventHandler<MessageReceivedNotifyEventArgs>(_chatManager_MessageReceived);
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged += callSessions_CollectionChanged; 
        }

        /// <summary>
        /// Assigning MessageList resets the count to the history length. CanMakeCall is re-notified
        /// because it reads ChatJID, which may just have changed.
        /// </summary>
        public void QueryChatHistoryMessages(string chatName, string chatJID)
        {
            ChatName = chatName;
            ChatJID = chatJID;
            MessageList = _chatManager.QueryChatHistoryDetailInfoByJID(chatJID);
            OnPropertyChanged("CanMakeCall");
        }

        public void ResetGroupUnReadMsgCount(string buddyName)
        {
            _chatManager.ResetGroupUnReadMsgCount(buddyName);
        }

        /// <summary>
        /// Marks this conversation as the one on screen in the chat manager;
        /// ReSetChatorToChatManager undoes this with an empty JID.
        /// </summary>
        public void SetCurrChatorToChatManager(string chatorJID)
        {
            _chatManager.IsInChatInputView = true;
            _chatManager.ChatorJID = chatorJID;
        }

        public void ReSetChatorToChatManager()
        {
            _chatManager.IsInChatInputView = false;
            _chatManager.ChatorJID = string.Empty;
        }

        /// <summary>
        /// Each incoming message adds one to the count taken from the loaded history, so a history
        /// of 5 becomes 6. CanMakeCall is re-notified because a received message can change the
        /// last-received resource name it checks.
        /// </summary>
        private void _chatManager_MessageReceived(object sender, MessageReceivedNotifyEventArgs e)
        {
            MessageCount++;
            if (MessageReceived != null)
            {
                MessageReceived(sender, e);
            }
            OnPropertyChanged("CanMakeCall");
        }

        /// <summary>
        /// Sent messages also raise the count, but CanMakeCall is not re-notified, since it only
        /// looks at received messages and LDAP data.
        /// </summary>
        private void _chatManager_MessageSended(object sender, MessageSendedNotifyEventArgs e)
        {
            MessageCount++;
            if (MessageSended != null)
            {
                MessageSended(sender, e);
            }
        }

        public void SendMessage(string chatorName, string chatorJID, string message)
        {
            _chatManager.SendMessage(chatorName, chatorJID, message);
        }

        public event EventHandler<MessageSendedNotifyEventArgs> MessageSended;

        public event EventHandler<MessageReceivedNotifyEventArgs> MessageReceived;

        #region DB help method

        public void DeleteSpecialChatHistory(string jid)
        {
            _chatManager.DeleteSpecialChatHistory(jid);
        }

        #endregion

        #region Property

        private string _chatName;
        public string ChatName
        {
            get { return _chatName; }
            set
            {
                if (_chatName != value)
                {
                    _chatName = value;
                    OnPropertyChanged("ChatName");
                }
            }
        }

        private string _chatJID;
        public string ChatJID
        {
            get { return _chatJID; }
            set
            {
                if (_chatJID != value)
                {
                    _chatJID = value;
                    OnPropertyChanged("ChatJID");
                }
            }
        }

        private List<ChatHistoryDetailInfo> _messageList;
        /// <summary>
        /// The setter writes _messageCount directly instead of going through MessageCount, then
        /// notifies both properties. Assigning null gives a count of 0. Assigning the same
        /// reference again raises nothing unless that reference is null, in which case the count is
        /// reset and MessageCount notified.
        /// </summary>
        public List<ChatHistoryDetailInfo> MessageList
        {
            get { return _messageList; }
            set
            {
                if (_messageList != value)
                {
                    _messageList = value;

                    if (_messageList != null)
                    {
                        _messageCount = _messageList.Count;
                    }
                    else
                    {
                        _messageCount = 0;
                    }
                    OnPropertyChanged("MessageList");
                    OnPropertyChanged("MessageCount");
                }
                else
                {
                    if (_messageList == null)
                    {
                        _messageCount = 0;
                        OnPropertyChanged("MessageCount");
                    }
                }
            }
        }

        private int _messageCount;
        public int MessageCount
        {
            get { return _messageCount; }
            set
            {
                _messageCount = value;
                OnPropertyChanged("MessageCount");
            }
        }

        /// <summary>
        /// There are two ways to allow a call. With SIP enabled and H.323 disabled, a contact that
        /// has devices and whose ShouldMakeCallDirectely returns true is callable at once.
        /// Otherwise, a resource name must be recorded for the last message received from ChatJID,
        /// and no call session may be open. bool.Parse throws if either preference value is not a
        /// boolean string.
        /// </summary>
        public bool CanMakeCall
        {
            get
            {
                //ldapAvil: for audio only and don't support chat, we support the direct call
                bool ldapAvil = false;
                PreferenceItem sipItem = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_SIP);
                PreferenceItem h323Item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_H323);
                if (bool.Parse(sipItem.Value) && !bool.Parse(h323Item.Value))
                {
                    ContactInfo ldapInfo = _chatManager.QueryChatorByJID(ChatJID);
                    if (ldapInfo != null && ldapInfo.Devices != null && ldapInfo.Devices.Length > 0 && ldapInfo.ShouldMakeCallDirectely())
                    {
                        ldapAvil = true;
                    }
                }
                if (ldapAvil)
                {
                    return ldapAvil;
                }

                //chatAvil: there's chat message received before and last chat message is not received here, it means support chat
                bool chatAvil;
                string sourceResourceName = _chatManager.GetLastRcvMsgResourceNameByJID(ChatJID);
                chatAvil = !string.IsNullOrEmpty(sourceResourceName);

                //not in call
                bool notInCall = ModuleContext.Instance.CallManager.callSessions.Count > 0;

                // The local named notInCall is true while at least one session exists, so this
                // branch allows a call only when the session list is empty.
                return chatAvil && !notInCall;
            }
        }
        #endregion

        /// <summary>
        /// Finds the contact's LDAP device whose resource name matches the one the last received
        /// message came from. Both strings are trimmed and lower-cased, so "PC " matches "pc".
        /// Returns null when no received message is recorded or no device matches.
        /// </summary>
        public DeviceInfo GetLastRcvMsgAccordingDevice()
        {
            string deviceName = _chatManager.GetLastRcvMsgResourceNameByJID(ChatJID);
            if (string.IsNullOrEmpty(deviceName))
                return null;
            else
            {
                ContactInfo chator = _chatManager.QueryChatorByJID(ChatJID);
                    foreach (DeviceInfo device in chator.LDAPDevices)
                    {
                        if (device.ResourceName.ToLower().Trim().Equals(deviceName.ToLower().Trim()))
                        {
                            return device; 
                        } 
                    }
                    return null;
            }
        }

        #region update chat info
        
        /// <summary>
        /// If CheckLdapBinded returns false, no query is issued, and UpdateChatorInfoFinished is
        /// raised only if a failing bind status change arrives later.
        /// </summary>
        public void UpdateChatorInfo()
        {
            ILDAPManager ldapManager = ModuleContext.Instance.LDAPManager;
            // The handler removes itself after the first bind status change; removing it before
            // adding keeps repeated calls before that from stacking up copies.
            ldapManager.LDAPBindStatusChanged -= new EventHandler<LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);
            ldapManager.LDAPBindStatusChanged += new EventHandler<LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);
            //when open createmsg by clicking call button, we need to bind ldap before query
            if (CheckLdapBinded())
            {
                // Kept in the query field so ldapManager_LDAPBindStatusChanged can detach its
                // handler if the bind fails.
                query = ldapManager.CreateLDAPQuery(_chatJID);
                query.QueryFinished -= QueryByJIDInUpdateChatorInfo_QueryFinished;
                query.QueryFinished += QueryByJIDInUpdateChatorInfo_QueryFinished;
                query.IsQueryByJID = true;

                ldapManager.InvokeLDAPQuery(query); 
            }
        }

        /// <summary>
        /// This handler runs once: it always unsubscribes itself on the first bind status change.
        /// It acts only on a failed bind started by registration. In that case it detaches and
        /// removes the pending query and still raises UpdateChatorInfoFinished, so a view waiting
        /// for the update is released even though no result arrives.
        /// </summary>
        void ldapManager_LDAPBindStatusChanged(object sender, LDAPBindStatusChangeEventArgs e)
        {
            if (e.TriggerByRegister)//judge if conflict with bindcode in topbar
            {
                if (e.ErrorCode != DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess)
                {
                    if (query != null)
                    {
                        query.QueryFinished -= QueryByJIDInUpdateChatorInfo_QueryFinished;
                    }
                    ModuleContext.Instance.LDAPManager.RemoveCurrentLDAPQuery();
                    if (UpdateChatorInfoFinished != null)
                    {
                        UpdateChatorInfoFinished(this, new EventArgs());
                    }
                }
            }
            ModuleContext.Instance.LDAPManager.LDAPBindStatusChanged -= ldapManager_LDAPBindStatusChanged;
        }

        /// <summary>
        /// The bind-failure path raises this same event, so a listener cannot tell success from
        /// failure from the event alone.
        /// </summary>
        void QueryByJIDInUpdateChatorInfo_QueryFinished(object sender, EventArgs e)
        {
            if (UpdateChatorInfoFinished != null)
            {
                UpdateChatorInfoFinished(this, new EventArgs());
            }
        }

        public event EventHandler UpdateChatorInfoFinished = null;
        #endregion
        /// <summary>
        /// If user have not registered to cma server, do not bind ldap server
        /// </summary>
        /// <returns>CMA server connection status</returns>
        public bool CheckLdapBinded()
        {
            // Cancelled counts as not yet bound. While the CMA server is connected, a bind is
            // started and true returned at once, so UpdateChatorInfo queues its query while the
            // bind is still in progress. Any other result code, or a CMA status other than
            // Connected, returns false.
            if ((ModuleContext.Instance.LDAPManager.BindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeCancelled) && (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Connected))
            {
                ModuleContext.Instance.LDAPManager.BindLDAPServer();
                return true;
            }
            else if ((ModuleContext.Instance.LDAPManager.BindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess) && (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Connected))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only NotInCall is re-notified when sessions are added or removed.
        /// </summary>
        void callSessions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("NotInCall");
        }

        /// <summary>
        /// True when the call session collection is empty; CanMakeCall's session check applies the
        /// same condition.
        /// </summary>
        public bool NotInCall
        {
            get
            {
                return ModuleContext.Instance.CallManager.callSessions.Count <= 0;
            }
        }
    }
}
