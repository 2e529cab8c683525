/*
 * Declares events carrying LDAP search results, group search results and LDAP notifications; with
 * no access modifier, the interface is internal to its assembly.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    interface ILDAPEventDispatcher
    {
        event EventHandler<LDAPSearchEventArgs> SearchResultReceived;
        event EventHandler<LDAPGroupSearchEventArgs> GroupSearchResultReceived;
        event EventHandler<LDAPNotifyEventArgs> LDAPNotifyReceived;
    }
}
