/*
 * Carries one response object, typed only as object, to event handlers; the constructor stores it
 * through the private setter, so handlers can read it but not replace it.
 */
using System;

namespace RealPresenceDesktop.Model.CCE
{
    public class CCEResponseReceivedEventArgs : EventArgs
    {
        private object rpwsResponse;

        public CCEResponseReceivedEventArgs(
            object rpwsResponse)
        {
            Response = rpwsResponse;
        }

        public object Response
        {
            get
            {
                return rpwsResponse;
            }

            private set
            {
                rpwsResponse = value;
            }
        }
    }
}
