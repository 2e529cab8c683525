using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries one batch of directory groups found by a group browse.
    /// </summary>
    public class LDAPGroupSearchEventArgs : EventArgs
    {
        public LDAPGroupSearchEventArgs(GroupsResultNotifyReq result)
        {
            Result = result;
        }

        public GroupsResultNotifyReq Result
        {
            get;
            private set;
        }
    }
}
