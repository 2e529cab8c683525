/*
 * Defines the EventArgs payloads raised for XMPP activity: connection status changes, buddy
 * loading and list readiness, buddy presence changes, and buddy add, delete and unsubscribe
 * operations. Each type copies its constructor arguments into properties, and most of those
 * properties have private setters, so handlers can read but not change them.
 * XMPPBuddyLoadedEventArgs is the exception: its JID and NickName setters are public.
 * XMPPBuddyListReadyEventArgs carries no data and serves only as a signal.
 */
using System;

namespace RealPresenceDesktop.Model.XMPP
{
    #region XMPP connect status
    /// <summary>
    /// Pairs the new connected state with an XMPPConnectErrorCode, so a handler gets both in one
    /// event. Both values are fixed at construction.
    /// </summary>
    public class XMPPConnectStatusChangedEventArgs : EventArgs
    {
        bool m_connected;
        XMPPConnectErrorCode m_errorCode;

        public XMPPConnectStatusChangedEventArgs(bool connected, XMPPConnectErrorCode errorCode)
        {
            Connected = connected;
            ErrorCode = errorCode;
        }

        public bool Connected
        {
            private set { m_connected = value; }
            get { return m_connected; }
        }
        public XMPPConnectErrorCode ErrorCode
        {
            private set { m_errorCode = value; }
            get { return m_errorCode; }
        }
    }
    #endregion

    #region XMPP Buddy load

    /// <summary>
    /// Describes one loaded buddy by JID and nickname. Unlike the other types here, its properties
    /// stay writable after construction.
    /// </summary>
    public class XMPPBuddyLoadedEventArgs : EventArgs
    {
        string m_JID;
        string m_nickName;

        public XMPPBuddyLoadedEventArgs(string jid, string nickName)
        {
            JID = jid;
            NickName = nickName;
        }

        /// <summary>
        /// This setter is public, so any handler receiving the event can replace the JID seen by
        /// later handlers of the same event.
        /// </summary>
        public string JID
        {
            set { m_JID = value; }
            get { return m_JID; }
        }

        public string NickName
        {
            set { m_nickName = value; }
            get { return m_nickName; }
        }
    }

    /// <summary>
    /// Has no fields. Raising it only tells subscribers that the buddy list is complete.
    /// </summary>
    public class XMPPBuddyListReadyEventArgs : EventArgs
    {
        public XMPPBuddyListReadyEventArgs()
        {

        }
    }
    #endregion

    #region XMPP Buddy Online Status

    /// <summary>
    /// Carries the JID, nickname and new BuddyStatus together, so a handler can update a roster
    /// entry without a separate lookup.
    /// </summary>
    public class XMPPBuddyStatusChangedEventArgs : EventArgs
    {
        string m_JID;
        string m_nickName;
        BuddyStatus m_status;

        public XMPPBuddyStatusChangedEventArgs(string jid, string nickName, BuddyStatus status)
        {
            JID = jid;
            NickName = nickName;
            Status = status;
        }

        public string JID
        {
            private set { m_JID = value; }
            get { return m_JID; }
        }

        public string NickName
        {
            private set { m_nickName = value; }
            get { return m_nickName; }
        }

        public BuddyStatus Status
        {
            private set { m_status = value; }
            get { return m_status; }
        }
    }
    #endregion

    #region XMPP Buddy operations
    /// <summary>
    /// Holds only the JID passed to the constructor, which is read-only afterwards.
    /// </summary>
    public class XMPPBuddyAddedEventArgs : EventArgs
    {
        string m_buddyJID;

        public XMPPBuddyAddedEventArgs(string buddyJID)
        {
            BuddyJID = buddyJID;
        }

        public string BuddyJID
        {
            private set { m_buddyJID = value; }
            get { return m_buddyJID; }
        }
    }

    /// <summary>
    /// The property name AddMeBuddyJId differs in case from its parameter and field, and callers
    /// must use that exact spelling.
    /// </summary>
    public class XMPPBeAddAsBuddyEventArgs : EventArgs
    {
        string m_addMeBuddyJID;

        public XMPPBeAddAsBuddyEventArgs(string addMeBuddyJID)
        {
            AddMeBuddyJId = addMeBuddyJID;
        }

        public string AddMeBuddyJId
        {
            private set { m_addMeBuddyJID = value; }
            get { return m_addMeBuddyJID; }
        }
    }
    
    /// <summary>
    /// Has the same shape as XMPPBuddyAddedEventArgs, but it is a separate type, so handlers for
    /// the two events cannot be swapped.
    /// </summary>
    public class XMPPBuddyDeletedEventArgs : EventArgs
    {
        string m_buddyJID;

        public XMPPBuddyDeletedEventArgs(string buddyJID)
        {
            BuddyJID = buddyJID;
        }

        public string BuddyJID
        {
            private set { m_buddyJID = value; }
            get { return m_buddyJID; }
        }
    }

    /// <summary>
    /// Holds the JID given at construction. The JID is exposed read-only through a private setter.
    /// </summary>
    public class XMPPUnSubscribeBuddyEventArgs : EventArgs
    {
        string m_JID;

        public XMPPUnSubscribeBuddyEventArgs(string jid)
        {
            JID = jid;
        }

        public string JID
        {
            private set { m_JID = value; }
            get { return m_JID; }
        }
    }

    #endregion
}
