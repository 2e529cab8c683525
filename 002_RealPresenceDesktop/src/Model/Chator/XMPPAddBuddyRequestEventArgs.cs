/*
 * Event data for an add-buddy request, holding a JID and a name that only the constructor sets.
 */
using System;
namespace RealPresenceDesktop.Model.Chator
{
    public class XMPPAddBuddyRequestEventArgs : EventArgs
    {
        #region Data members 
        string jid;
        string name;
        #endregion

        #region Public methods 
        /// <summary>
        /// Stores both arguments unchanged with no null or empty check, so handlers must allow for
        /// null values.
        /// </summary>
        public XMPPAddBuddyRequestEventArgs(string jid, string name)
        {
            JID = jid;
            Name = name;
        }
        #endregion

        #region Properties 
        public string JID
        {
            get { return jid; }
            private set { jid = value; }
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        #endregion

    }
}
