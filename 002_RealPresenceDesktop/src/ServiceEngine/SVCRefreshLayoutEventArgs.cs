using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries a layout refresh of a multi-stream (SVC) call as it was received.
    /// </summary>
    public class SVCRefreshLayoutEventArgs : EventArgs
    {
        public SVCRefreshLayoutEventArgs(SVCRefreshLayoutReq layout)
        {
            Layout = layout;
        }

        public SVCRefreshLayoutReq Layout
        {
            get;
            private set;
        }
    }
}
