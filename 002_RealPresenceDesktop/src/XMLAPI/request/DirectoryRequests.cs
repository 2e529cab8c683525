using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.request
{
    /// <summary>
    /// Binds the directory server.
    /// </summary>
    public class LDAPInitReq
    {
        public LdapConfig LdapConfig { get; set; }
    }

    /// <summary>
    /// Starts a directory search of the given type (NAME_FUZZY_HASDEVICE, XMPP_JID) for the
    /// Base64 pattern; the results come back in a ContactsResultNotifyReq.
    /// </summary>
    public class GetContactsReq
    {
        public string group { get; set; }
        public string type { get; set; }
        public string pattern { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Asks for the groups below groupID; they come back in a GroupsResultNotifyReq.
    /// </summary>
    public class GetGroupNamesReq
    {
        public string groupID { get; set; }
    }

    /// <summary>
    /// Cancels the search started with the same id.
    /// </summary>
    public class CancelGetContactsReq
    {
        public string id { get; set; }
    }

    /// <summary>
    /// Unbinds the directory server.
    /// </summary>
    public class UninitializeReq
    {
    }

    /// <summary>
    /// Notification: contacts found by the search with the same id.
    /// </summary>
    public class ContactsResultNotifyReq
    {
        public string id { get; set; }
        public DirectoryContact[] DirectoryContact { get; set; }
    }

    /// <summary>
    /// Notification: groups found.
    /// </summary>
    public class GroupsResultNotifyReq
    {
        public DirectoryGroup[] DirectoryGroup { get; set; }
    }

    /// <summary>
    /// Notification: result of a directory bind, unbind or notify operation.
    /// </summary>
    public class DirectoryServiceNotifyReq
    {
        public DirectoryServiceOperationType directoryServiceOperationType { get; set; }
        public DirectoryServiceErrorCode directoryServiceErrorCode { get; set; }
    }
}
