/*
 * Fronts an XMPP instant-messaging connection: it reads account and policy flags, connects and
 * disconnects, sets presence, loads the roster, adds, confirms and deletes buddies, and sends
 * messages. Results arrive as events for connection status, kick-off, buddy loading and status,
 * new messages, send results, and buddies being added, deleted or unsubscribed.
 */
using System;
using System.Collections;
using RealPresenceDesktop.Model.Chator;

namespace RealPresenceDesktop.Model.XMPP
{
    /// <summary>
    /// NoError is 0, so a default code means no error; the other codes are fixed at 1 to 3.
    /// </summary>
    public enum XMPPConnectErrorCode
    {
        NoError = 0,
        ServerUriError = 1,
        NameOrPwdError = 2,
        UnknownError = 3
    }

    /// <summary>
    /// UnKnown is 0, the default value; the other statuses are numbered explicitly from Offline at
    /// 1 to Busy at 4.
    /// </summary>
    public enum BuddyStatus
    {
        UnKnown = 0,
        Offline = 1,
        Away = 2,
        Available = 3,
        Busy = 4
    }

    /// <summary>
    /// Handlers return a bool. If several are attached and the event is invoked as a whole, only
    /// the last handler's result comes back.
    /// </summary>
    public delegate bool AddBuddyRequestedEventHandler(object sender, XMPPAddBuddyRequestEventArgs args);

    public interface IXMPPManager
    {
        bool AllowIM { get; }

        bool EnableXMPPDirectory { get; }

        string JID { get; }

        string URI { get; }

        bool VerifyCert { get; }

        bool AutoAcceptInvitation { get; }

        bool AllowIMStorage { get; }

        bool IsConnected { get; }

        /// <summary>
        /// IsKickedOff is the only property here that callers may set.
        /// </summary>
        bool IsKickedOff { get; set; }

        Hashtable LdapObserveEventCache { get; }

        bool ConnectXMPPServer();

        bool DisconnectXMPPServer();

        void ChangePresence(BuddyStatus status);

        void SetInACallPresence();

        void GetRoster();

        void AddBuddy(XMPPBuddy buddy);

        void ConfirmBuddyAddRequest(string jid, bool agree);

        void DeleteBuddy(XMPPBuddy buddy);

        void SendMessage(XMPPBuddy buddy, string message);

        void _XMPPEngine_XMPPBuddyLoadedEvent(string jid, string nickName);

        void TriggerLdapObserveEventCache();

        event EventHandler<XMPPConnectStatusChangedEventArgs> XMPPConnectStatusChanged;

        event EventHandler XMPPLoginKickedOff;

        event EventHandler<XMPPBuddyLoadedEventArgs> XMPPBuddyLoaded;

        event EventHandler<XMPPBuddyListReadyEventArgs> XMPPBuddyListReady;

        event EventHandler<XMPPBuddyStatusChangedEventArgs> XMPPBuddyStatusChanged;

        event EventHandler<XMPPNewMessageReceivedEventArgs> XMPPNewMessageReceived;

        event EventHandler<XMPPSendMessageResultReceivedEventArgs> XMPPSendMessageResultReceived;

        event AddBuddyRequestedEventHandler XMPPAddBuddyRequested;

        event EventHandler<XMPPBuddyAddedEventArgs> XMPPBuddyAdded;

        event EventHandler<XMPPBuddyDeletedEventArgs> XMPPBuddyDeleted;

        event EventHandler<XMPPUnSubscribeBuddyEventArgs> XMPPUnSubscribeBuddy;
    }
}
