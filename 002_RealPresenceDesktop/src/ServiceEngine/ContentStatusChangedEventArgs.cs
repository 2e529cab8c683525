using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries the content sharing status and its reason text.
    /// </summary>
    public class ContentStatusChangedEventArgs : EventArgs
    {
        public ContentStatusChangedEventArgs(SetContentStatusReq contentStatus)
        {
            ContentStatus = contentStatus;
        }

        public SetContentStatusReq ContentStatus
        {
            get;
            private set;
        }
    }
}
