/*
 * Event data for a status change, holding a flag for whether registration triggered it and the
 * directory service error code, both set by the constructor.
 */
using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.LDAP
{
    public class LDAPBindStatusChangeEventArgs : EventArgs
    {
        public LDAPBindStatusChangeEventArgs(bool triggerByRegister, DirectoryServiceErrorCode errorCode)
        {
            TriggerByRegister = triggerByRegister;
            ErrorCode = errorCode;
        }
        private bool _triggerByRegister;
        public bool TriggerByRegister
        {
            get { return _triggerByRegister; }
            set { _triggerByRegister = value; }
        }

        private DirectoryServiceErrorCode _errorCode;
        public DirectoryServiceErrorCode ErrorCode
        {
            get { return _errorCode; }
            // The private setter fixes the error code after construction, while
            // TriggerByRegister's public setter lets any holder overwrite it.
            private set { _errorCode = value; }
        }
    }
}
