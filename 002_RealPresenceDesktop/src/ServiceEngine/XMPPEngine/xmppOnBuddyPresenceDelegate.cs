/*
 * Native presence callback shape. The three flags are marshalled as single bytes to match a
 * one-byte native bool, not the four-byte default.
 */
using System;
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnBuddyPresenceDelegate(IntPtr jid, int jidLen, int nPresence, [MarshalAs(UnmanagedType.U1)]Boolean bVideoCap, [MarshalAs(UnmanagedType.U1)]Boolean bInACall, [MarshalAs(UnmanagedType.U1)]Boolean bChatCap);
}
