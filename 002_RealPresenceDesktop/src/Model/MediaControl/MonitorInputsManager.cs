/*
 * Keeps the media engine's current monitor inputs and keeps them up to date with change notices.
 * Initialize must run first: it takes a snapshot and then subscribes, so MonitorInputs is null
 * until then. Each notice replaces the array and is forwarded to this class's listeners.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using System;
using System.Management;

namespace RealPresenceDesktop.Model.MediaControl
{
    class MonitorInputsManager : IAvailabeMonitorInputs
    {
        public event EventHandler MonitorInputsChanged;
        private IMediaEngine _mediaEngine;
        private IMediaEventDispatcher _mediaEventDispatcher;
        private Monitor[] _monitorInputs;

        public MonitorInputsManager(IMediaEngine mediaEngine, IMediaEventDispatcher mediaEventDispatcher)
        {
            _mediaEngine=mediaEngine;
            _mediaEventDispatcher=mediaEventDispatcher;
        }

        public bool Initialize()
        {
            _monitorInputs = _mediaEngine.GetMonitorInputs();

            ObserveMonitorInputsChange();

            return true;
        }

        private void ObserveMonitorInputsChange()
        {
            _mediaEventDispatcher.MonitorInputsChanged += OnMonitorInputsChanged;

        }

        private void OnMonitorInputsChanged(object sender, MonitorInputsChangedEventArgs e)
        {
            // The whole array is swapped for the notice's list, then forwarded with the
            // dispatcher's sender and args unchanged.
            _monitorInputs = e.Monitors;

            if (this.MonitorInputsChanged != null)
            {
                this.MonitorInputsChanged(sender, e);
            }
        }

        public Monitor[] MonitorInputs
        {
            get { return _monitorInputs; }
        }
    }
}
