/*
 * Event arguments that carry one PPCIPError, given to the constructor and still replaceable
 * afterwards through the setter.
 */
using System;

using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.SmartPairing.PPCIP
{
    public class RoomDeviceConnectErrorEventArgs:EventArgs
    {
        private PPCIPError m_error;

        public RoomDeviceConnectErrorEventArgs(PPCIPError error)
        {
            // The constructor assigns through the property, so its equality guard also applies
            // here.
            Error = error;
        }

        public PPCIPError Error
        {
            get { return m_error; }
            set
            {
                if (m_error != value) 
                {
                    m_error = value;
                }
            }
        }
    }
}
