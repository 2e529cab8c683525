/*
 * Native login-result callback shape: the JID as pointer and length, then an int result code.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void XMPPOnLoginResultDelegate(IntPtr jid, int jidLen, Int32 resultCode);
}
