using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.request
{
    /// <summary>
    /// Signs in to the provisioning server; the result comes back in a ProvisionResultReq.
    /// </summary>
    public class LoginProvisionServerReq
    {
        public LoginInfo LoginInfo { get; set; }
    }

    /// <summary>
    /// Signs out of the provisioning server; isKickedOff tells that the chat session was taken
    /// over by a login elsewhere.
    /// </summary>
    public class LogoutProvisionServerReq
    {
        public bool isKickedOff { get; set; }
    }

    /// <summary>
    /// Reports the registration state of one server to the provisioning server.
    /// </summary>
    public class ProvisionDeviceEventReq
    {
        public ProvisionEventType provisionEventType { get; set; }
        public string eventInfo { get; set; }
        public string configuredServer { get; set; }
    }

    /// <summary>
    /// Asks the provisioning server for a software update; the answer comes in a
    /// SoftwareUpdateNotifyReq.
    /// </summary>
    public class SoftwareUpdateCheckReq
    {
    }

    /// <summary>
    /// Reports the state of a software update.
    /// </summary>
    public class SoftwareUpdateStatusReq
    {
        public string status { get; set; }
        public string err { get; set; }
    }

    /// <summary>
    /// Notification: result of the provisioning.
    /// </summary>
    public class ProvisionResultReq
    {
        public ProvisionSetting ProvisionSetting { get; set; }
    }

    /// <summary>
    /// Notification: a software update is offered.
    /// </summary>
    public class SoftwareUpdateNotifyReq
    {
        public SoftwareUpdateMessage SoftwareUpdateMessage { get; set; }
    }
}
