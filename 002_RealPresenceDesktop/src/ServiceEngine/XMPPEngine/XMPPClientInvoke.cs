/*
 * Binds the application to the native gloox.dll XMPP library through platform invoke, with every
 * entry point using the stdcall convention. Outgoing calls pass strings either as managed strings
 * or as raw IntPtr buffers the caller prepares. The xmppRegister... functions and
 * RegisterGetSelfCallback take callback function pointers whose shapes match the xmppOn... and
 * XMPPOnLoginResultDelegate types. Any delegate turned into such a pointer must stay referenced
 * from managed code for as long as the library may call it, because the garbage collector cannot
 * see a reference held only by native code.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using RealPresenceDesktop.ServiceEngine.XMPPEngine;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    /// <summary>
    /// Being internal and static, the class only holds extern declarations and is reachable only
    /// inside this assembly.
    /// </summary>
    internal static class XMPPClientInvoke
    {
        /// <summary>
        /// The callback arrives as a raw pointer, for example from
        /// Marshal.GetFunctionPointerForDelegate. The delegate behind it must be kept alive by the
        /// caller.
        /// </summary>
        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterGetSelfCallback(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppInit();

        /// <summary>
        /// userName, hdxHost, netId and netDomain are raw pointers that the caller allocates and
        /// must release. The other string parameters are marshalled by the runtime, and since no
        /// CharSet is given, DllImport converts them as ANSI.
        /// </summary>
        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]        
        public  static extern void xmppLogin(IntPtr userName, string passWd, string serverAddr, string hostAddr, int portNo, string resource, IntPtr hdxHost, IntPtr netId, IntPtr netDomain, string netPasswd, int ntlmver, int verifyType);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]             
        public  static extern void xmppLogout();

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void xmppUnInit();

        /// <summary>
        /// jid and text are pointers rather than strings, so the caller decides their encoding and
        /// memory. The send-result delegate also carries a msgId, which lets a result be paired
        /// with the message it belongs to.
        /// </summary>
        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppSendText(IntPtr jid, IntPtr text, int msgId);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppAddBuddy(IntPtr jid, IntPtr nickname);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRemoveBuddy(IntPtr jid);

        /// <summary>
        /// A Boolean with no MarshalAs is marshalled by default as a four-byte Win32 BOOL, unlike
        /// the presence callback delegate, whose flags are marked as one byte.
        /// </summary>
        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppConfirmBuddyRequest(IntPtr jid, Boolean agree);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppSetPresence(int presence);

        /// <summary>
        /// The three bool flags here also use the default four-byte marshalling.
        /// </summary>
        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppSetPresenceEx(int presence, bool videoCap, bool inACall, bool chatCap);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppSubscribeBuddy(IntPtr jid);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppUnsubscribeBuddy(IntPtr jid);	

        /// <summary>
        /// Each xmppRegister... function takes one callback pointer, and the delegate behind it
        /// must match the signature the native side calls. Examples are XMPPOnLoginResultDelegate
        /// for login results and xmppOnTextRecceiveDelegate for received text.
        /// </summary>
        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnLoginResult(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void xmppRegisterOnTextReceived(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnSendTextResult(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnAddBuddyResult(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnRemoveBuddyResult(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnAddBuddyRequest(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnBuddyPresence(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnSetPresence(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnSubscribeBuddyResult(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public  static extern void xmppRegisterOnUnSubscribeBuddyResult(IntPtr callback);


        /// <summary>
        /// The buddy-item callback gets groups as a string but jid and name as pointer and length;
        /// the list-finished callback takes no arguments.
        /// </summary>
        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void xmppRegisterHandleBuddyItem(IntPtr callback);

        [DllImport("gloox.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void xmppRegisterOnFinishHandleBuddylist(IntPtr callback);		
    }
}
