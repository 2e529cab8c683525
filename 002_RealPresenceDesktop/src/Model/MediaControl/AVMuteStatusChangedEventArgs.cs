/*
 * Immutable event data pairing a SystemMuteDevice with a muted flag, both set once in the
 * constructor, so a handler learns which device the notice concerns and whether it is muted.
 */
using System;

using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.MediaControl
{
    public class AVMuteStatusChangedEventArgs : EventArgs
    {
        public AVMuteStatusChangedEventArgs(SystemMuteDevice device, bool muted)
        {
            Device = device;
            Muted = muted;
        }

        public SystemMuteDevice Device
        {
            get;
            private set;
        }

        public bool Muted
        {
            get;
            private set;
        }
    }
}
