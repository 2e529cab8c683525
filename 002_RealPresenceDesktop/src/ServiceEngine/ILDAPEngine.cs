namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Directory operations relayed to the call engine; all return whether a reply arrived.
    /// </summary>
    public interface ILDAPEngine
    {
        bool BindLDAPServer(XMLAPI.schema.LdapConfig config);
        bool AsyncSearch(string pattern, string queryId);
        bool AsyncSearchWithJID(string pattern);
        bool AsyncSearchWithGroupID(string grpDisplayName);
        bool CancelAsyncSearch(string queryId);
        bool UnbindLDAPServer();
    }
}
