using System;
using RealPresenceDesktop.Model.LDAP;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// A contact chosen to be shown in the contact detail view.
    /// </summary>
    public class ContactsDetailInfoArgs : EventArgs
    {
        public ContactsDetailInfoArgs(ContactInfo contact)
        {
            Contact = contact;
        }

        public ContactInfo Contact { get; private set; }
    }
}
