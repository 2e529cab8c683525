/*
 * Immutable event data holding one IOSourceType, set in the constructor and read-only for event
 * handlers.
 */
using System;

namespace RealPresenceDesktop.Model.MediaControl
{
    public class AvailableIOSourceChangedEventArgs : EventArgs
    {
        public AvailableIOSourceChangedEventArgs(IOSourceType type)
        {
            SourceType = type;
        }

        public IOSourceType SourceType
        {
            get;
            private set;
        }
    }
}
