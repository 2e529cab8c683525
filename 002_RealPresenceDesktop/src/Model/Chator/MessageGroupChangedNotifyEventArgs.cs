/*
 * Event data carrying a chat history group's new info and the last message text, both set once by
 * the constructor.
 */
using System;

using ChatHistoryGroupInfo = RealPresenceDesktop.Model.XMPP.ChatHistoryGroupInfo;

namespace RealPresenceDesktop.Model.Chator
{
    public class MessageGroupChangedNotifyEventArgs : EventArgs
    {
        public MessageGroupChangedNotifyEventArgs(ChatHistoryGroupInfo newGroupInfo, string lastMsg)
        {
            NewGroupInfo = newGroupInfo;
            LastMessage = lastMsg;
        }

        public ChatHistoryGroupInfo NewGroupInfo { get; private set; }
        public string LastMessage { get; private set; }
    }
}
