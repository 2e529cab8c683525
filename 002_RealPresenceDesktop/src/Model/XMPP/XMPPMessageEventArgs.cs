using System;

namespace RealPresenceDesktop.Model.XMPP
{
    /// <summary>
    /// Carries one chat message received from a contact.
    /// </summary>
    public class XMPPNewMessageReceivedEventArgs : EventArgs
    {
        public XMPPNewMessageReceivedEventArgs(XMPPMessage message)
        {
            Message = message;
        }

        public XMPPMessage Message { get; private set; }
    }

    /// <summary>
    /// The chat engine's answer to a sent message: the addressee, the message id and the text.
    /// </summary>
    public class XMPPSendMessageResultReceivedEventArgs : EventArgs
    {
        public XMPPSendMessageResultReceivedEventArgs(string jid, int msgId, string message)
        {
            JID = jid;
            MsgId = msgId;
            Message = message;
        }

        public string JID { get; private set; }

        public int MsgId { get; private set; }

        public string Message { get; private set; }
    }
}
