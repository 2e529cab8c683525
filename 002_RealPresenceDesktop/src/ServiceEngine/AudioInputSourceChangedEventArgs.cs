using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the complete list of audio input devices after a device was added or removed.
    /// </summary>
    public class AudioInputSourceChangedEventArgs : EventArgs
    {
        public AudioInputSourceChangedEventArgs(AudioInputDevice[] newSources)
        {
            NewSources = newSources;
        }

        public AudioInputDevice[] NewSources
        {
            get;
            private set;
        }
    }
}
