using System;
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// Description: the event args of delegate WorkStatusChanged
    /// </summary>
    public class WorkStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Description: working status value
        /// </summary>
        private ProfileWorkingStatus status;

        /// <summary>
        /// Description: working status value
        /// </summary>
        public ProfileWorkingStatus Status
        {
            get
            {
                return this.status;
            }
        }

        /// <summary>
        /// Description: construct object of working status changed event arg
        /// </summary>
        /// <param name="newStatus">new status</param>
        public WorkStatusChangedEventArgs(ProfileWorkingStatus newStatus)
        {
            // The status is set only here, so it is fixed for the life of the args.
            this.status = newStatus;
        }
    }
}
