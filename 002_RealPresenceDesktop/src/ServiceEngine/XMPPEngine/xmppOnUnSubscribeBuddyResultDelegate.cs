/*
 * Native unsubscribe result callback shape: the JID as pointer and length, then a result code.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnUnSubscribeBuddyResultDelegate(IntPtr jid, int jidLen, Int32 resultCode);
}
