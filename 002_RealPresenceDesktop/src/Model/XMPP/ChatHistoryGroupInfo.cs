/*
 * Holds a summary of one chat-history conversation, keyed by a JID, with its last message's
 * direction and time and its total and unread message counts. Instances can be ordered through
 * IComparable, which compares only LastMsgTime, so sorting a collection of them puts them in order
 * of their last message time. Every property is a plain read/write wrapper over its backing field,
 * with no validation.
 */
using System;

namespace RealPresenceDesktop.Model.XMPP
{
    public class ChatHistoryGroupInfo:IComparable
    {
        private UInt32 m_ID;
        private string m_JID;
        private string m_BuddyName;

        private MessageDirection m_LastMsgDirection;
        private DateTime m_LastMsgTime;
        private int m_MsgCount;
        private int m_UnReadMsgCount;

        /// <summary>
        /// The seven-argument constructor does not set this field, so it stays null until a caller
        /// assigns LastRcvMsgResourceName.
        /// </summary>
        private string m_LastRcvMsgResourceName;

        /// <summary>
        /// Leaves every field at its default: ID 0, strings null, counts 0, and LastMsgTime
        /// DateTime.MinValue, so such an instance sorts before any with a real time.
        /// </summary>
        public ChatHistoryGroupInfo()
        {

        }

        /// <summary>
        /// Assigns through the public properties. LastRcvMsgResourceName is not a parameter and
        /// stays null.
        /// </summary>
        public ChatHistoryGroupInfo(UInt32 id, string jid, string buddyName, MessageDirection lastMsgDirection, DateTime lastMsgTime, int msgCount, int unReadMsgCount)
        {
            ID = id;
            JID = jid;
            BuddyName = buddyName;
            LastMsgDirection = lastMsgDirection;
            LastMsgTime = lastMsgTime;
            MsgCount = msgCount;
            UnReadMsgCount = unReadMsgCount;
        }

        public UInt32 ID
        {
            set { m_ID = value; }
            get { return m_ID; }
        }

        public string JID
        {
            set { m_JID = value; }
            get { return m_JID; }
        }

        public string BuddyName
        {
            set { m_BuddyName = value; }
            get { return m_BuddyName; }
        }

        public MessageDirection LastMsgDirection
        {
            set { m_LastMsgDirection = value; }
            get { return m_LastMsgDirection; }
        }

        public DateTime LastMsgTime
        {
            set { m_LastMsgTime = value; }
            get { return m_LastMsgTime; }
        }

        public int MsgCount
        {
            set { m_MsgCount = value; }
            get { return m_MsgCount; }
        }

        public int UnReadMsgCount
        {
            set { m_UnReadMsgCount = value; }
            get { return m_UnReadMsgCount; }
        }

        public string LastRcvMsgResourceName
        {
            set { m_LastRcvMsgResourceName = value; }
            get { return m_LastRcvMsgResourceName; }
        }

        /// <summary>
        /// Orders by LastMsgTime alone, ascending. For example, a 09:00 entry compared with a 10:00
        /// entry returns a negative value, so it sorts first. A non-matching type throws
        /// InvalidCastException at the cast, and a null obj throws NullReferenceException when its
        /// time is read.
        /// </summary>
        public int CompareTo(object obj)
        {
            ChatHistoryGroupInfo pInfo = (ChatHistoryGroupInfo) obj;
            return LastMsgTime.CompareTo(pInfo.LastMsgTime);
        }
    }
}
