/*
 * Two EventArgs carriers, one wrapping a DirectoryServiceNotifyReq and the other a day count, each
 * set once in the constructor through a private setter.
 */
using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    public class LDAPNotifyEventArgs : EventArgs
    {
        private DirectoryServiceNotifyReq notify;
        public LDAPNotifyEventArgs(DirectoryServiceNotifyReq notify)
        {
            this.Notify = notify;
        }
        public DirectoryServiceNotifyReq Notify
        {
            get { return notify; }
            private set { notify = value; }
        }
    }
    public class TrialNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Stored as given with no range check, so zero or negative counts pass through.
        /// </summary>
        private int days;
        public TrialNotificationEventArgs(int days)
        {
            this.Days = days;
        }
        public int Days
        {
            get { return days; }
            private set { days = value; }
        }
    }

}
