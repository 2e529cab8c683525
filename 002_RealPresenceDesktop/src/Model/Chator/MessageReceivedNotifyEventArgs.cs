using System;
using RealPresenceDesktop.Model.XMPP;

namespace RealPresenceDesktop.Model.Chator
{
    /// <summary>
    /// Carries a received chat message, with the sender's name filled in.
    /// </summary>
    public class MessageReceivedNotifyEventArgs : EventArgs
    {
        public MessageReceivedNotifyEventArgs(XMPPMessage newMessage)
        {
            NewMessage = newMessage;
        }

        public XMPPMessage NewMessage { get; private set; }
    }
}
