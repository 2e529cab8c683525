using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.LDAP
{
    /// <summary>
    /// Directory access: binding, searches run as queries, and the local contact store.
    /// </summary>
    public interface ILDAPManager
    {
        DirectoryServiceErrorCode BindedResultCode { get; set; }

        LdapConfig CurrentConfig { get; }

        string DefaultGroup { get; }

        bool BindLDAPServer();

        ILDAPQuery CreateLDAPQuery(string pattern);

        /// <summary>
        /// Queues the query; it starts at once when the directory is bound, otherwise after the
        /// next successful bind.
        /// </summary>
        void InvokeLDAPQuery(ILDAPQuery query);

        void CancelLDAPQuery(ILDAPQuery query);

        /// <summary>
        /// Drops the query at the head of the waiting queue.
        /// </summary>
        void RemoveCurrentLDAPQuery();

        bool IfContactExist(ContactInfo contact);

        bool SetLocalContact(ContactInfo contact);

        bool DeGenerationContact(ContactInfo contact);

        bool UpdateLocalContact(ContactInfo contact);

        ContactInfo[] QueryLocalContacts();

        ContactInfo[] QueryLocalFrequentContacts();

        bool IncreaseLocalDialCount(ContactInfo contact);

        ContactInfo SearchContactByJID(string jid);

        ContactInfo SearchContactByDirectoryContact(DirectoryContact dc);

        event EventHandler<LDAPBindStatusChangeEventArgs> LDAPBindStatusChanged;

        event EventHandler LdapUserChanged;

        event EventHandler LocalContactsChanged;

        event EventHandler OrganizationConfigChanged;
    }
}
