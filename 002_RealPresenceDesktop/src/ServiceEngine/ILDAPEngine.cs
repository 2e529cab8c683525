namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Directory operations relayed to the call engine; all return whether a reply arrived.
    /// Directory search contract; bind before any search and unbind when done.
    /// </summary>
    public interface ILDAPEngine
    {
        bool BindLDAPServer(XMLAPI.schema.LdapConfig config);
        /// <summary>
        /// queryId names the search so CancelAsyncSearch can stop that same one.
        /// </summary>
        bool AsyncSearch(string pattern, string queryId);
        bool AsyncSearchWithJID(string pattern);
        bool AsyncSearchWithGroupID(string grpDisplayName);
        bool CancelAsyncSearch(string queryId);
        bool UnbindLDAPServer();
    }
}
