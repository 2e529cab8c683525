/*
 * Immutable event data wrapping a MicSettings object; MusicModeManager raises it with each
 * snapshot its polling loop reports.
 */
using System;

namespace RealPresenceDesktop.Model.MusicMode
{
    public class MicSettingsChangedEventArgs : EventArgs
    {
        public MicSettingsChangedEventArgs(MicSettings newSettings)
        {
            NewSettings = newSettings;
        }

        public MicSettings NewSettings
        {
            get;
            private set;
        }
    }
}
