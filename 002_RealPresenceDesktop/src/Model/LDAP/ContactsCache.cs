/*
 * Gives the contacts table from the database manager a single façade that the LDAP code goes
 * through. The table reference is read from the DBManager singleton once, in the constructor, and
 * every method forwards to it. The directory search, update and delete calls are bracketed by
 * debug log lines with timestamps so their duration can be read from the log. The local-contact
 * and dial-count calls return the table's own result unchanged.
 */
using System;

using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.LDAP
{
    internal class ContactsCache
    {
        #region Internal Data Structure

        /// <summary>
        /// Set only in the constructor; it is never reassigned, so the instance keeps whatever
        /// table DBManager exposed when it was built.
        /// </summary>
        private IContactsTable _contactsTable;

        #endregion

        /************************************************************************/
        /*                          Construction Function                       */
        /************************************************************************/
        #region public Function

        public ContactsCache()
        {
            _contactsTable = DBManager.Instance.ContactsTable;
        }
        #endregion

        /************************************************************************/
        /*                           Contacts Functions                         */
        /************************************************************************/
        #region public Functions

        public ContactInfo[] SearchContacts(string pattern, bool isFirstTimeToSearch)
        {
            LogManager.Debug("Start search contacts table at {0}, isFirstTime={1}", System.DateTime.Now, isFirstTimeToSearch);
            ContactInfo[] contacts = _contactsTable.SearchContacts(pattern, isFirstTimeToSearch);
            LogManager.Debug("Finish search contacts table at {0}, isFirstTime={1}", System.DateTime.Now, isFirstTimeToSearch);

            return contacts;
        }

        /// <summary>
        /// Returns whatever the table yields for the JID, including null if the table reports no
        /// match; nothing here checks the result.
        /// </summary>
        public ContactInfo SearchContactByJID(string jid)
        {
            LogManager.Debug("Start search contacts table at {0}",  System.DateTime.Now);
            ContactInfo contact = _contactsTable.SearchContactByJID(jid);
            LogManager.Debug("Finish search contacts table at {0}", System.DateTime.Now);

            return contact;
        }

        public ContactInfo SearchContactByDirectoryContact(DirectoryContact dc)
        {
            LogManager.Debug("Start search contacts table at {0}", System.DateTime.Now);
            ContactInfo contact = _contactsTable.SearchContactByDirectoryContact(dc);
            LogManager.Debug("Finish search contacts table at {0}", System.DateTime.Now);

            return contact;
        }


        /// <summary>
        /// Reports true whenever the table call returns without throwing; the table's own outcome
        /// is not passed back to the caller.
        /// </summary>
        public bool UpdateContacts(DirectoryContact[] contacts)
        {
            LogManager.Debug("Start updating contacts table at {0}", System.DateTime.Now);
            _contactsTable.UpdateContacts(contacts);
            LogManager.Debug("Finish updating contacts table at {0}", System.DateTime.Now);            
            return true;
        }

        /// <summary>
        /// Like UpdateContacts, the result is true whenever no exception escapes the table call.
        /// </summary>
        public bool DeleteContacts(ContactInfo[] contacts)
        {
            LogManager.Debug("Start deleting contacts table at {0}", System.DateTime.Now);
            _contactsTable.DeleteContacts(contacts);
            LogManager.Debug("Finish deleting contacts table at {0}", System.DateTime.Now);
            return true;
        }

        public bool IfContactExist(ContactInfo contact)
        {
            return _contactsTable.IfContactExist(contact);
        }

        public bool SetLocalContact(ContactInfo contact)
        {
            return _contactsTable.SetLocalContact(contact);
        }

        public bool DeGenerationContact(ContactInfo contact)
        {
            return _contactsTable.DeGenerationContact(contact);
        }

        public bool UpdateLocalContact(ContactInfo contact)
        {
            return _contactsTable.UpdateLocalContact(contact);
        }

        /// <summary>
        /// The local-contact queries and updates below skip the timing log lines used by the
        /// directory searches.
        /// </summary>
        public ContactInfo[] QueryLocalContacts()
        {
            return _contactsTable.SearchLocalContacts();
        }

        public ContactInfo[] QueryLocalFrequentContacts()
        {
            return _contactsTable.SearchLocalFrequentContacts();
        }

        public bool IncreaseLocalDialCount(ContactInfo contact)
        {
            return _contactsTable.IncreaseLocalDialCount(contact);
        }
        
        public ContactInfo[] QueryUnCustomContacts()
        {
            return _contactsTable.QueryUnCustomContacts();
        }
        #endregion
    }
}
