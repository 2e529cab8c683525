using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the complete list of audio output devices after a device was added or removed.
    /// </summary>
    public class AudioOutputSourceChangedEventArgs : EventArgs
    {
        public AudioOutputSourceChangedEventArgs(AudioOutputDevice[] newSources)
        {
            NewSources = newSources;
        }

        public AudioOutputDevice[] NewSources
        {
            get;
            private set;
        }
    }
}
