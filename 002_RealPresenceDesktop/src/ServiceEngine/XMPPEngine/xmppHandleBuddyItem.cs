/*
 * Native buddy-item callback shape: JID and name as pointer and length, with groups as a string.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppHandleBuddyItem(IntPtr jid, int jidLen, IntPtr name, int nameLen, String groups);	
}
