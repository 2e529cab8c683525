using System;

namespace RealPresenceDesktop.Model.Calendar
{
    /// <summary>
    /// Calendar polling through the call engine, the meeting list it yields, and the state of the
    /// meeting the user is in.
    /// </summary>
    public interface ICalendarManager
    {
        event EventHandler<CalendarListEventArgs> CalendarChanged;

        event EventHandler<AlreadyJoinedMeetingEventArgs> AlreadyJoinedMeetingChanged;

        bool HasOnGoingMeeting { get; set; }

        string OnGoingMeetingNum { get; set; }

        void StartCalendarQuery();

        void StopCalendarQuery();

        bool IsCalendarEnable();

        void SetAlreadyJoinedMeeting(string dialString, bool isInCall);
    }
}
