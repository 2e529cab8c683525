using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Tells where the media processor renders one video stream: the stream's SSRC, the native
    /// surface, the event it signals when a frame is ready and the lock that guards the surface,
    /// all as native addresses of this process, and the window the stream belongs to.
    /// </summary>
    public class VideoRenderInfoChangedEventArgs : EventArgs
    {
        public VideoRenderInfoChangedEventArgs(uint ssrc, long surface, long frameReadyEvent, long lockObject, WindowId windowId)
        {
            Ssrc = ssrc;
            Surface = surface;
            FrameReadyEvent = frameReadyEvent;
            LockObject = lockObject;
            WindowId = windowId;
        }

        public uint Ssrc
        {
            get;
            private set;
        }

        public long Surface
        {
            get;
            private set;
        }

        public long FrameReadyEvent
        {
            get;
            private set;
        }

        public long LockObject
        {
            get;
            private set;
        }

        public WindowId WindowId
        {
            get;
            private set;
        }
    }
}
