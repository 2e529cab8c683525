using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the new video size of one window (window id, width and height).
    /// </summary>
    public class ResolutionChangedEventArgs : EventArgs
    {
        public ResolutionChangedEventArgs(ResolutionChangedReq resolution)
        {
            Resolution = resolution;
        }

        public ResolutionChangedReq Resolution
        {
            get;
            private set;
        }
    }
}
