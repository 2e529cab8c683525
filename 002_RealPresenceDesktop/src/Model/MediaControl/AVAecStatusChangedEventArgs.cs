/*
 * Immutable event data wrapping one AECStatus value, which the constructor assigns once and the
 * private setter keeps read-only.
 */
using System;

using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.MediaControl
{
    public class AVAecStatusChangedEventArgs : EventArgs
    {
        public AVAecStatusChangedEventArgs(AECStatus aecStatus)
        {
            Status = aecStatus;
        }

        public AECStatus Status
        {
            get;
            private set;
        }
    }
}
