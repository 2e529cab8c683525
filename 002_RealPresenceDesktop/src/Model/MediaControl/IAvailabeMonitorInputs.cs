using System;

namespace RealPresenceDesktop.Model.MediaControl
{
    /// <summary>
    /// Raises MonitorInputsChanged when the monitors content can be shared from change.
    /// </summary>
    public interface IAvailabeMonitorInputs
    {
        event EventHandler MonitorInputsChanged;
    }
}
