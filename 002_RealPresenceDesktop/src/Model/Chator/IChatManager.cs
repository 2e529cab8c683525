using System;
using System.Collections.Generic;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.XMPP;

namespace RealPresenceDesktop.Model.Chator
{
    /// <summary>
    /// Chat on top of the XMPP connection: sends and receives messages, keeps the per-user chat
    /// history, and remembers which conversation the user has open.
    /// </summary>
    public interface IChatManager
    {
        event EventHandler<MessageReceivedNotifyEventArgs> MessageReceived;

        event EventHandler<MessageSendedNotifyEventArgs> MessageSended;

        /// <summary>
        /// Raised when a message is stored in a conversation that already has history or starts
        /// one.
        /// </summary>
        event EventHandler<MessageGroupChangedNotifyEventArgs> MessageGroupChanged;

        /// <summary>
        /// Raised when conversations were marked read or deleted; the chat list reloads.
        /// </summary>
        event EventHandler GroupUnReadMsgCountReseted;

        /// <summary>
        /// Passes on the contact requests of the XMPP manager.
        /// </summary>
        event AddBuddyRequestedEventHandler AddBuddyRequested;

        /// <summary>
        /// Whether a conversation is open on screen; its messages are stored as read.
        /// </summary>
        bool IsInChatInputView { get; set; }

        /// <summary>
        /// Address of the contact whose conversation is open.
        /// </summary>
        string ChatorJID { get; set; }

        bool IsCallFromChat { get; set; }

        string CallChatorJID { get; set; }

        void SendMessage(string chatorName, string chatorJID, string message);

        List<ChatHistoryDetailInfo> QueryChatHistoryDetailInfoByJID(string jid);

        List<ChatMessageGroup> QueryAllChatHistoryGroups();

        void ResetGroupUnReadMsgCount(string buddyName);

        void DeleteSpecialChatHistory(string jid);

        /// <summary>
        /// The device (XMPP resource) the contact last wrote from; empty when unknown.
        /// </summary>
        string GetLastRcvMsgResourceNameByJID(string jid);

        ContactInfo QueryChatorByJID(string jid);

        ContactInfo QueryChatorByName(string chatName);

        /// <summary>
        /// Keeps the open conversation aside while a call runs, since the in-call chat may open
        /// another one.
        /// </summary>
        void BackUpJIDAndIndicatorOutofCall();

        /// <summary>
        /// Brings back what BackUpJIDAndIndicatorOutofCall kept.
        /// </summary>
        void RecoverJIDAndIndicatorOutofCall();
    }
}
