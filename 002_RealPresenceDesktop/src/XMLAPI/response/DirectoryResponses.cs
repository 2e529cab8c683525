namespace RealPresenceDesktop.XMLAPI.response
{
    // Answers of the call-control engine to the directory requests, and acknowledgements of the
    // directory notifications.

    /// <summary>
    /// Answer to LDAPInitReq; it carries no data.
    /// </summary>
    public class LDAPInitResp
    {
    }

    /// <summary>
    /// Answer to GetContactsReq; it carries no data.
    /// </summary>
    public class GetContactsResp
    {
    }

    /// <summary>
    /// Answer to GetGroupNamesReq; it carries no data.
    /// </summary>
    public class GetGroupNamesResp
    {
    }

    /// <summary>
    /// Answer to CancelGetContactsReq; it carries no data.
    /// </summary>
    public class CancelGetContactsResp
    {
    }

    /// <summary>
    /// Answer to UninitializeReq; it carries no data.
    /// </summary>
    public class UninitializeResp
    {
    }

    /// <summary>
    /// Acknowledgement of ContactsResultNotifyReq; it carries no data.
    /// </summary>
    public class ContactsResultNotifyResp
    {
    }

    /// <summary>
    /// Acknowledgement of GroupsResultNotifyReq; it carries no data.
    /// </summary>
    public class GroupsResultNotifyResp
    {
    }

    /// <summary>
    /// Acknowledgement of DirectoryServiceNotifyReq; it carries no data.
    /// </summary>
    public class DirectoryServiceNotifyResp
    {
    }
}
