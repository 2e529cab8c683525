using System;

namespace RealPresenceDesktop.Model.XMPP
{
    /// <summary>
    /// One received chat message. SenderJID is the full address ("user@domain/resource");
    /// SenderName is filled in by the chat manager from the contacts.
    /// </summary>
    public class XMPPMessage
    {
        public string SenderJID { get; set; }

        public string SenderName { get; set; }

        public DateTime ReceivedTime { get; set; }

        public string Message { get; set; }
    }
}
