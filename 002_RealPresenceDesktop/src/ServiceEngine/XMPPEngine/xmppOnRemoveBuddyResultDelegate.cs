/*
 * Native remove-buddy result callback shape: the JID as pointer and length, then a result code.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnRemoveBuddyResultDelegate(IntPtr jid, int jidLen, Int32 resultCode);
}
