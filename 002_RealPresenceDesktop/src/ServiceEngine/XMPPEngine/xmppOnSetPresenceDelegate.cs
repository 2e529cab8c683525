/*
 * Native callback shape that reports the outcome of a presence change as an int code.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void xmppOnSetPresenceDelegate(Int32 resultCode);    
}
