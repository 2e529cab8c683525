using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.response
{
    // Answers of the media processor to the licence requests, and the acknowledgement of
    // TrialNotificationReq.

    /// <summary>
    /// Answer to StartLicenseModuleReq: the licence state.
    /// </summary>
    public class StartLicenseModuleResp
    {
        public LicenseStatus LicenseStatus { get; set; }
    }

    /// <summary>
    /// Answer to DoActivateReq: the engine's validity code of the activation.
    /// </summary>
    public class DoActivateResp
    {
        public int valid { get; set; }
    }

    /// <summary>
    /// Acknowledgement of TrialNotificationReq; it carries no data.
    /// </summary>
    public class TrialNotificationResp
    {
    }
}
