/*
 * Holds a microphone's dBFS level, volume and boost, and declares a manager that starts and stops
 * dBFS monitoring and raises a settings-changed event.
 */
using System;

namespace RealPresenceDesktop.Model.MusicMode
{
    public struct MicSettings
    {
        public short DBFS;

        public int Volume;

        public int BoostValue;
    }

    public interface IMusicModeManager
    {
        event EventHandler<MicSettingsChangedEventArgs> MicSettingsChanged;

        void StartDBFSMonitor();

        void StopDBFSMonitor();
    }
}
