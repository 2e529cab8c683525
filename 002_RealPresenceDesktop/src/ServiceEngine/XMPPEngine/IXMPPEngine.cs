/*
 * Declares the XMPP chat engine: set up and tear down, log in and out, send messages, manage
 * buddies and subscriptions, and change presence. The On... methods and HandleBuddyItem take
 * native pointers with byte lengths, in the same shapes as the xmpp... callback delegates. The
 * managed events hand subscribers strings, ints, bools and ConnectionError values instead.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public interface IXMPPEngine
    {
        void Init();
        void UnInit();
        /// <summary>
        /// These login parameters differ from the native xmppLogin, which takes a port number and
        /// extra network fields, so an implementation has to map between the two.
        /// </summary>
        void Login(String username, String password, String serverAddr, String hostAddr, String domain, String resource);
        void Logout();

        bool IsConnected { get; }
        bool IsInitialized { get; }

        event MessageHandler MessageReceived;
        event SendMessageResultHandler SendMessageResultReceived;
        event XMPPConnected XMPPConnected;
        event XMPPSigninError XMPPConnectErrorEvent;
        event XMPPDisconnected XMPPDisconnected;
        event XMPPRosterPresenceHandler XMPPRosterPresenceEvent;

        event XMPPRosterAddedHandler XMPPRosterAdded;
        event XMPPRosterRemovedHandler XMPPRosterRemoved;

        /// <summary>
        /// The handler type returns bool; with several subscribers, a multicast invoke returns only
        /// the last handler's result.
        /// </summary>
        event XMPPSubscriptionRequestHandler XMPPSubscriptionRequestEvent;

        event XMPPRosterSubscribed XMPPRosterSubscribedEvent;
        event XMPPRosterUnsubscribed XMPPRosterUnsubscribedEvent;

        event XMPPRosterLoaded XMPPBuddyLoadedEvent;
        event XMPPGetRosterFinished XMPPGetRosterFinishedEvent;

        int XMPPGetRoster();

        void XMPPSendMessage(String jid, String text, int msgId);

        void AddBuddy(String jid, String nickname);

        void RemoveBuddy(String jid);

        void xmppConfirmBuddyRequest(String jid, Boolean agree);

        void XMPPChangePresence(int presence);

        /// <summary>
        /// This overload adds video-capability, in-a-call and chat-capability flags, the same three
        /// flags OnBuddyPresence and XMPPRosterPresenceHandler carry.
        /// </summary>
        void XMPPChangePresence(int presence, bool videoCap, bool inACall, bool chatCap);

        void SubscribeBuddy(String jid);

        void UnsubscribeBuddy(String jid);



        /// <summary>
        /// Each string arrives as an IntPtr plus a length, as the native side passes it, so every
        /// text needs converting before it can reach the managed events.
        /// </summary>
        void OnLoginResult(IntPtr jid, int jidLen, int resultCode);

        void OnTextRecceive(IntPtr jid, int jidLen, IntPtr txtMsg, int msgLen);

        void OnSendTextResult(IntPtr jid, int jidLen, int msgId, IntPtr msg, int msgLen, int result);

        void OnAddBuddyResult(IntPtr jid, int jidLen, int resultCode);

        void OnRemoveBuddyResult(IntPtr jid, int jidLen, int resultCode);

        void OnAddBuddyRequest(IntPtr jid, int jidLen, IntPtr name, int nameLen);

        void OnBuddyPresence(IntPtr jid, int jidLen, int nPresence, bool bVideoCap, bool bInACall, bool bChatCap);

        void OnSetPresence(int resultCode);

        void OnSubscribeBuddyResult(IntPtr jid, int jidLen, int resultCode);

        void OnUnSubscribeBuddyResul(IntPtr jid, int jidLen, int resultCode);

        /// <summary>
        /// Unlike the other callbacks, groups already arrives as a managed String, while jid and
        /// name stay as pointer and length.
        /// </summary>
        void HandleBuddyItem(IntPtr jid, int jidLen, IntPtr name, int nameLen, String groups);

        void OnFinishHandleBuddylist();
    }
}
