namespace RealPresenceDesktop.XMLAPI.response
{
    // Answers of the call-control engine to the provisioning requests, and acknowledgements of the
    // provisioning notifications.

    /// <summary>
    /// Answer to LoginProvisionServerReq; it carries no data.
    /// </summary>
    public class LoginProvisionServerResp
    {
    }

    /// <summary>
    /// Answer to LogoutProvisionServerReq; it carries no data.
    /// </summary>
    public class LogoutProvisionServerResp
    {
    }

    /// <summary>
    /// Answer to ProvisionDeviceEventReq; it carries no data.
    /// </summary>
    public class ProvisionDeviceEventResp
    {
    }

    /// <summary>
    /// Answer to SoftwareUpdateCheckReq; it carries no data.
    /// </summary>
    public class SoftwareUpdateCheckResp
    {
    }

    /// <summary>
    /// Answer to SoftwareUpdateStatusReq; it carries no data.
    /// </summary>
    public class SoftwareUpdateStatusResp
    {
    }

    /// <summary>
    /// Acknowledgement of ProvisionResultReq; it carries no data.
    /// </summary>
    public class ProvisionResultResp
    {
    }

    /// <summary>
    /// Acknowledgement of SoftwareUpdateNotifyReq; it carries no data.
    /// </summary>
    public class SoftwareUpdateNotifyResp
    {
    }
}
