/*
 * Runs a single directory search and turns the engine's replies into a contact result. Invoke
 * subscribes to the dispatcher's result events and then sends one of three engine requests, chosen
 * by IsQueryByJID and IsQueryByGroupID, so both flags must be set before Invoke. Each reply is
 * checked against this query's id, the contacts it carries are written to the contact cache, and
 * Result is then read back from that cache. Finish and CancelQuery share the _stateLock flags, so
 * only the first of them detaches the handlers, and QueryFinished is raised at most once.
 */
using System;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.LDAP
{
    /// <summary>
    /// One directory search sent to the call engine. The engine answers with ContactsResultNotifyReq
    /// notifications tagged with the search id ("-1" for a search by address, the group id for a
    /// group browse) and, for a group browse, with GroupsResultNotifyReq notifications of child
    /// groups. Contacts the directory returns are stored in the local contacts table first, so the
    /// result is always read from that table.
    /// </summary>
    internal class LDAPQuery : ILDAPQuery
    {
        private const string JIDQueryId = "-1";

        private readonly ILDAPEngine _engine;
        private readonly ILDAPEventDispatcher _eventDispatcher;
        private readonly ContactsCache _contactsCache;
        private readonly string _pattern;
        private readonly string _queryId;
        /// <summary>
        /// Guards _running and _finished, so the checks and updates made by Invoke, Finish and
        /// CancelQuery each happen as one step.
        /// </summary>
        private readonly object _stateLock = new object();

        /// <summary>
        /// Starts empty, and every later assignment also falls back to an empty array, so Result is
        /// never null; each update replaces the array rather than changing it.
        /// </summary>
        private ContactInfo[] _result = new ContactInfo[0];
        private bool _running = false;
        /// <summary>
        /// Set by Finish or CancelQuery and never cleared, so a query cannot be run again once it
        /// has ended.
        /// </summary>
        private bool _finished = false;

        public LDAPQuery(ILDAPEngine engine, ILDAPEventDispatcher eventDispatcher, ContactsCache contactsCache, string pattern, string queryId)
        {
            _engine = engine;
            _eventDispatcher = eventDispatcher;
            _contactsCache = contactsCache;
            // A null pattern is searched as the empty string.
            _pattern = pattern ?? string.Empty;
            _queryId = queryId;
        }

        public bool IsQueryByJID { get; set; }

        public bool IsQueryByGroupID { get; set; }

        public bool NeedSetResultToLocal { get; set; }

        public ContactInfo[] Result
        {
            get { return _result; }
        }

        public event EventHandler ResultChanged;

        public event EventHandler QueryFinished;

        public event EventHandler<LDAPGroupSearchEventArgs> QueryByGroupResultChanged;

        public event EventHandler<LDAPSearchEventArgs> QueryByGroupQueryFinished;

        /// <summary>
        /// A name search first shows the matching contacts already stored, then asks the directory.
        /// When the request cannot be sent, the query finishes with what it has.
        /// </summary>
        public void Invoke()
        {
            lock (_stateLock)
            {
                // A second Invoke, or an Invoke after CancelQuery, does nothing.
                if (_running || _finished)
                {
                    return;
                }
                _running = true;
            }

            if (!IsQueryByJID && !IsQueryByGroupID)
            {
                SearchInCache();
                RaiseEvent(ResultChanged);
            }

            // Subscribing before sending means a reply that arrives right after the send is not
            // missed.
            _eventDispatcher.SearchResultReceived += OnSearchResultReceived;
            if (IsQueryByGroupID)
            {
                // Only a group browse listens for child-group batches.
                _eventDispatcher.GroupSearchResultReceived += OnGroupSearchResultReceived;
            }

            bool sent;
            try
            {
                if (IsQueryByGroupID)
                {
                    sent = _engine.AsyncSearchWithGroupID(_pattern);
                }
                else if (IsQueryByJID)
                {
                    sent = _engine.AsyncSearchWithJID(_pattern);
                }
                else
                {
                    sent = _engine.AsyncSearch(_pattern, _queryId);
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
                sent = false;
            }

            // When the send fails, Result keeps whatever it already held (cached matches for a
            // name search, otherwise empty), and QueryFinished still fires.
            if (!sent)
            {
                LogManager.Error("LDAPQuery {0} could not send the search for \"{1}\"", _queryId, _pattern);
                Finish();
            }
        }

        public void SearchInCache()
        {
            if (IsQueryByJID)
            {
                ContactInfo contact = _contactsCache.SearchContactByJID(_pattern);
                _result = contact != null ? new ContactInfo[] { contact } : new ContactInfo[0];
            }
            else
            {
                _result = _contactsCache.SearchContacts(_pattern, true) ?? new ContactInfo[0];
            }
        }

        public void CancelQuery()
        {
            bool wasRunning;
            lock (_stateLock)
            {
                // The engine only needs cancelling when Invoke has started and no reply has
                // finished the query yet.
                wasRunning = _running && !_finished;
                _finished = true;
            }

            Detach();
            // Only a name search carries its own _queryId, so only that kind is cancelled at the
            // engine; late replies for the other kinds are ignored because Detach has already
            // removed the handlers.
            if (wasRunning && !IsQueryByJID && !IsQueryByGroupID)
            {
                _engine.CancelAsyncSearch(_queryId);
            }
        }

        private bool IsMyNotification(string id)
        {
            if (IsQueryByGroupID)
            {
                // For group "42", the ids "42", "" and null are accepted and "-1" is rejected.
                return string.IsNullOrEmpty(id) || id == _pattern;
            }
            if (IsQueryByJID)
            {
                return id == JIDQueryId;
            }
            return id == _queryId;
        }

        private void OnGroupSearchResultReceived(object sender, LDAPGroupSearchEventArgs e)
        {
            // Child-group batches are not filtered by id, so every batch that arrives while
            // subscribed is passed on, possibly several times.
            if (e == null || e.Result == null || IsFinished())
            {
                return;
            }

            EventHandler<LDAPGroupSearchEventArgs> handler = QueryByGroupResultChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnSearchResultReceived(object sender, LDAPSearchEventArgs e)
        {
            if (e == null || e.Result == null || IsFinished() || !IsMyNotification(e.Result.id))
            {
                return;
            }

            DirectoryContact[] found = e.Result.DirectoryContact;
            if (found != null && found.Length > 0)
            {
                // The contacts are stored first so that the reads from the cache below can see
                // them.
                _contactsCache.UpdateContacts(found);
            }

            if (IsQueryByGroupID)
            {
                EventHandler<LDAPSearchEventArgs> handler = QueryByGroupQueryFinished;
                if (handler != null)
                {
                    // Listeners get the raw notification before Result is replaced.
                    handler(this, e);
                }
                _result = ToContacts(found);
            }
            else if (IsQueryByJID)
            {
                ContactInfo contact = _contactsCache.SearchContactByJID(_pattern);
                _result = contact != null ? new ContactInfo[] { contact } : new ContactInfo[0];
                // The contact is added to the local contacts only when the caller asked for it and
                // the contact is not already there.
                if (contact != null && NeedSetResultToLocal && !_contactsCache.IfContactExist(contact))
                {
                    _contactsCache.SetLocalContact(contact);
                }
            }
            else
            {
                _result = _contactsCache.SearchContacts(_pattern, false) ?? new ContactInfo[0];
            }

            // The first matching contacts reply ends the query; any later ones are ignored.
            Finish();
        }

        /// <summary>
        /// Maps each directory contact to its stored ContactInfo and drops the ones the cache
        /// cannot match, so the result may be shorter than the input.
        /// </summary>
        private ContactInfo[] ToContacts(DirectoryContact[] found)
        {
            if (found == null)
            {
                return new ContactInfo[0];
            }

            System.Collections.Generic.List<ContactInfo> contacts = new System.Collections.Generic.List<ContactInfo>();
            foreach (DirectoryContact dc in found)
            {
                ContactInfo contact = _contactsCache.SearchContactByDirectoryContact(dc);
                if (contact != null)
                {
                    contacts.Add(contact);
                }
            }
            return contacts.ToArray();
        }

        private bool IsFinished()
        {
            lock (_stateLock)
            {
                return _finished;
            }
        }

        private void Finish()
        {
            lock (_stateLock)
            {
                // Checking and setting the flag under the lock lets only the first caller detach
                // and raise; the event itself is raised outside the lock.
                if (_finished)
                {
                    return;
                }
                _finished = true;
            }

            Detach();
            RaiseEvent(QueryFinished);
        }

        private void Detach()
        {
            // Both handlers are removed whichever were added, so this serves every kind of query.
            _eventDispatcher.SearchResultReceived -= OnSearchResultReceived;
            _eventDispatcher.GroupSearchResultReceived -= OnGroupSearchResultReceived;
        }

        /// <summary>
        /// The delegate is captured when the call is made, so a listener that unsubscribes during
        /// the call cannot turn it into null.
        /// </summary>
        private void RaiseEvent(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
