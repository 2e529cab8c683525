using System;

namespace RealPresenceDesktop.Model.XMPP
{
    /// <summary>
    /// One stored chat message of a history group (GroupID is the group's ID).
    /// </summary>
    public class ChatHistoryDetailInfo
    {
        public UInt32 ID { get; set; }

        public UInt32 GroupID { get; set; }

        public string Message { get; set; }

        public MessageDirection Direction { get; set; }

        public DateTime Time { get; set; }

        /// <summary>
        /// Whether the user has seen the message; sent messages count as read.
        /// </summary>
        public bool Readed { get; set; }

        /// <summary>
        /// Result the chat engine reported for a sent message; 0 for received ones.
        /// </summary>
        public int SendResult { get; set; }
    }
}
