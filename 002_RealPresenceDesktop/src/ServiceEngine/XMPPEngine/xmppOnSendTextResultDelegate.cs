/*
 * Native send-text result callback shape: JID and message as pointer and length, plus the message
 * id and a result.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnSendTextResultDelegate(IntPtr jid, int jidLen, int msgId, IntPtr msg, int msgLen, Int32 result);
}
