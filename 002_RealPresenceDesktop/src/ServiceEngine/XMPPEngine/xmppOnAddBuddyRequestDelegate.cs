/*
 * Native add-buddy-request callback shape: the requester's JID and name, each as pointer and
 * length.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnAddBuddyRequestDelegate(IntPtr jid, int jidLen, IntPtr name, int nameLen);
}
