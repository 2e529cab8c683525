using System;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Tells whether far-end camera control is now available in the call.
    /// </summary>
    public class FeccFlagChangedEventArgs : EventArgs
    {
        public FeccFlagChangedEventArgs(SetFeccFlag2UIReq req)
        {
            FeccFlag = req.flag;
        }

        public bool FeccFlag
        {
            get;
            private set;
        }
    }
}
