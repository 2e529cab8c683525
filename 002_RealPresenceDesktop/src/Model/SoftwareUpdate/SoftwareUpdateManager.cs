/*
 * Bridges software-update checks between the provisioning engine and the UI. CheckUpdate asks the
 * engine to send a check, the dispatcher's response event is turned into SoftwareUpdateNotify, and
 * SendSoftwareUpdateStatus reports a status string back through the same engine.
 */
using System;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;

namespace RealPresenceDesktop.Model.SoftwareUpdate
{
    public class SoftwareUpdateManager
    {
        public const String SOFTWARE_UPDATE_STATUS_SKIP = "ERR_UPDATE_SKIPPED";

        private ICMAProvisionEngine iCMAProvisionEngine;
        private ICMAProvisionEventDispatcher iCMAProvisionEventDispatcher;

        public event EventHandler<SoftwareUpdateNotifyUIEventArgs> SoftwareUpdateNotify;

        public SoftwareUpdateManager(ICMAProvisionEngine iCMAProvisionEngine, ICMAProvisionEventDispatcher iCMAProvisionEventDispatcher)
        {
            this.iCMAProvisionEngine = iCMAProvisionEngine;
            this.iCMAProvisionEventDispatcher = iCMAProvisionEventDispatcher;
            // Subscribing here means every response the dispatcher raises is forwarded for the
            // whole life of this object.
            this.iCMAProvisionEventDispatcher.SoftwareUpdateResponsReceived += new EventHandler<SoftwareUpdateResponseEventArgs>(iCMAProvisionEventDispatcher_SoftwareUpdateResponsReceived);
        }

        void iCMAProvisionEventDispatcher_SoftwareUpdateResponsReceived(object sender, SoftwareUpdateResponseEventArgs e)
        {
            if (SoftwareUpdateNotify != null)
            {
                // appUpdate is lower-cased before the comparison, so "Required" or "REQUIRED"
                // gives true and any other value, such as "optional", gives false; uri and
                // newVersion pass through unchanged.
                SoftwareUpdateNotify(this, new SoftwareUpdateNotifyUIEventArgs(e.SoftwareResponse.appUpdate.ToLower() == "required", e.SoftwareResponse.uri, e.SoftwareResponse.newVersion));
            }
        }

        internal void CheckUpdate()
        {
            this.iCMAProvisionEngine.SendSoftwareUpdateCheck();
        }

        public static bool FirstTimeTriggered = false;


        public void SendSoftwareUpdateStatus(string status)
        {
            this.iCMAProvisionEngine.SendSoftwareUpdateStatus(status, String.Empty);
        }

    }
}
