using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.MediaControl
{
    /// <summary>
    /// The monitors content can be shared from, and the event raised when that list changes.
    /// </summary>
    public interface IAvailabeMonitorInputs
    {
        event EventHandler MonitorInputsChanged;

        Monitor[] MonitorInputs { get; }
    }
}
