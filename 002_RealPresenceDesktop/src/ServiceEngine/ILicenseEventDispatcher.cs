/*
 * Declares one event that delivers trial notifications, wrapped in TrialNotificationEventArgs, to
 * subscribers.
 */
using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    interface ILicenseEventDispatcher
    {
        event EventHandler<TrialNotificationEventArgs> TrialNotificationEvent;
    }
}
