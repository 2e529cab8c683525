namespace RealPresenceDesktop.XMLAPI.request
{
    /// <summary>
    /// Starts the licence check of the media processor; the answer carries the licence state.
    /// </summary>
    public class StartLicenseModuleReq
    {
    }

    /// <summary>
    /// Activates the licence with its key code; the answer tells whether it is valid.
    /// </summary>
    public class DoActivateReq
    {
        public string license { get; set; }
        public string keycode { get; set; }
        public string softwareVersion { get; set; }
    }

    /// <summary>
    /// Notification of the media processor: days left of the trial.
    /// </summary>
    public class TrialNotificationReq
    {
        public int days { get; set; }
    }
}
