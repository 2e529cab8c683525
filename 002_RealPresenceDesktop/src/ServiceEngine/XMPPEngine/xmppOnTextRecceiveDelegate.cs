/*
 * Native incoming-text callback shape: the sender's JID and the message text, each as pointer and
 * length.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnTextRecceiveDelegate(IntPtr jid, int jidLen, IntPtr txtMsg, int msgLen);
}
