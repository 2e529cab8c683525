using System;
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.Model.LDAP
{
    /// <summary>
    /// One directory search. By default it searches names for the pattern; IsQueryByJID looks up
    /// the contact with that XMPP address, IsQueryByGroupID browses the group with that id.
    /// </summary>
    public interface ILDAPQuery
    {
        bool IsQueryByJID { get; set; }

        bool IsQueryByGroupID { get; set; }

        /// <summary>
        /// With a query by address, the contact found is added to the local contacts.
        /// </summary>
        bool NeedSetResultToLocal { get; set; }

        /// <summary>
        /// The contacts found so far; never null.
        /// </summary>
        ContactInfo[] Result { get; }

        /// <summary>
        /// Raised when Result holds a first, partial answer (the contacts already stored locally).
        /// </summary>
        event EventHandler ResultChanged;

        /// <summary>
        /// Raised once when the search is over, whether the directory answered or not.
        /// </summary>
        event EventHandler QueryFinished;

        /// <summary>
        /// Browsing a group: raised with each batch of child groups.
        /// </summary>
        event EventHandler<LDAPGroupSearchEventArgs> QueryByGroupResultChanged;

        /// <summary>
        /// Browsing a group: raised with the group's member contacts.
        /// </summary>
        event EventHandler<LDAPSearchEventArgs> QueryByGroupQueryFinished;

        /// <summary>
        /// Starts the search at the directory.
        /// </summary>
        void Invoke();

        /// <summary>
        /// Fills Result from the contacts stored locally, without asking the directory.
        /// </summary>
        void SearchInCache();

        /// <summary>
        /// Stops the search; no more events are raised.
        /// </summary>
        void CancelQuery();
    }
}
