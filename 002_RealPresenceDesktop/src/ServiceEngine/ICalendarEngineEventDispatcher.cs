/*
 * Publishes calendar information changes through a single typed event.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface ICalendarEngineEventDispatcher
    {
        event EventHandler<CalendarInfoChangedEventArgs> CalendarInfoChanged;
    }
}
