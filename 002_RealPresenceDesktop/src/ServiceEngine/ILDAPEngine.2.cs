using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Directory search contract; bind before any search and unbind when done.
    /// </summary>
    interface ILDAPEngine
    {
        bool BindLDAPServer(LdapConfig config);
        /// <summary>
        /// queryId names the search so CancelAsyncSearch can stop that same one.
        /// </summary>
        bool AsyncSearch(string pattern, string queryId);
        bool AsyncSearchWithJID(string pattern);
        bool AsyncSearchWithGroupID(string pattern);
        bool CancelAsyncSearch(string queryId);
        bool UnbindLDAPServer();
    }
}
