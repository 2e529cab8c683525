using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the complete list of video input devices after a device was added or removed.
    /// </summary>
    public class VideoSourceChangedEventArgs : EventArgs
    {
        public VideoSourceChangedEventArgs(VideoInputDevice[] newSources)
        {
            NewSources = newSources;
        }

        public VideoInputDevice[] NewSources
        {
            get;
            private set;
        }
    }
}
