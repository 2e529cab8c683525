using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries one batch of directory contacts found by a search.
    /// </summary>
    public class LDAPSearchEventArgs : EventArgs
    {
        public LDAPSearchEventArgs(ContactsResultNotifyReq result)
        {
            Result = result;
        }

        public ContactsResultNotifyReq Result
        {
            get;
            private set;
        }
    }
}
