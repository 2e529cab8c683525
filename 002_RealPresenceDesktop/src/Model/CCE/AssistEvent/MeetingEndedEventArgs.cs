/*
 * Empty event data that holds no values and only signals that the event occurred.
 */
using System;

namespace RealPresenceDesktop.Model.CCE.AssistEvent
{
    public class MeetingEndedEventArgs :EventArgs
    {
        public MeetingEndedEventArgs()
        {

        }
    }
}
