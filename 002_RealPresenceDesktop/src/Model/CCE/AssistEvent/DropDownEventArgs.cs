/*
 * Event data that carries a single DROP_DOWM_REASON. The constructor sets it, and the Reason
 * property reads or replaces it.
 */
using System;

namespace RealPresenceDesktop.Model.CCE.AssistEvent
{
    public class DropDownEventArgs:EventArgs
    {
        DROP_DOWM_REASON reason;

        public DROP_DOWM_REASON Reason
        {
            get { return reason; }
            set { reason = value; }
        }

        public DropDownEventArgs(DROP_DOWM_REASON reason)
        {
            Reason = reason;
        }
    }
}
