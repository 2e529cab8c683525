using System;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.LicenseManage
{
    /// <summary>
    /// The licence of this installation as the media engine reports it, and activation with a
    /// licence number and key code. The engine's answer decides; nothing here grants a licence.
    /// </summary>
    public interface ILicenseManager
    {
        event EventHandler<TrialNotificationEventArgs> TrialNotificationEvent;

        event EventHandler ActiveStatusChanged;

        ActiveStatus Status { get; }

        /// <summary>
        /// Days of trial left in the last trial notice of the licence module; -1 before any.
        /// </summary>
        int TrialDays { get; }

        LicenseStatus StartLicenseModule();

        ActiveSoftwareResult DoActive(string license, string keycode);

        /// <summary>
        /// Activates with the licence number and key code read from a licence file.
        /// </summary>
        ActiveSoftwareResult ImportLicenseFile(string filePathName, out string licenseNumber);
    }
}
