namespace RealPresenceDesktop.XMLAPI.schema
{
    /// <summary>
    /// Server whose registration state a ProvisionDeviceEventReq reports.
    /// </summary>
    public enum ProvisionEventType
    {
        GK,
        SIP,
        LDAP,
        XMPP
    }

    /// <summary>
    /// State of the provisioning: Unknown after sign-out, Inprogress while signing in, Resolved
    /// once the settings arrived.
    /// </summary>
    public enum ProvisionStatus
    {
        ProvisionStatus_Unknown,
        ProvisionStatus_Inprogress,
        ProvisionStatus_Resolved
    }

    /// <summary>
    /// Kind of provisioning server.
    /// </summary>
    public enum ServerType
    {
        CMA
    }

    /// <summary>
    /// Sign-in to the provisioning server. The password is sent encrypted.
    /// </summary>
    public class LoginInfo
    {
        public ServerType serverType { get; set; }
        public string deviceType { get; set; }
        public string model { get; set; }
        public string version { get; set; }
        public string serverAddress { get; set; }
        public int port { get; set; }
        public string serialNumber { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Everything the provisioning server hands the client after sign-in.
    /// softwareUpdateInterval and inCallStatsPostInterval are kept as text; aesEncryption is
    /// Off or On.
    /// </summary>
    public class ProvisionSetting
    {
        public ProvisionStatus statusCode { get; set; }
        public string systemName { get; set; }
        public string aesEncryption { get; set; }
        public string softwareUpdateInterval { get; set; }
        public string inCallStatsPostInterval { get; set; }
        public H323Setting H323Setting { get; set; }
        public SIPSetting SIPSetting { get; set; }
        public CallSetting CallSetting { get; set; }
        public CDRSetting CDRSetting { get; set; }
        public QoSSetting QoSSetting { get; set; }
        public CalendarSetting CalendarSetting { get; set; }
        public CCESetting CCESetting { get; set; }
        public LDAPSetting LDAPSetting { get; set; }
        public XMPPSetting XMPPSetting { get; set; }
    }

    /// <summary>
    /// Provisioned H.323 settings; h460FireWallTraversal is Disabled or Enabled.
    /// </summary>
    public class H323Setting
    {
        public bool enableCall { get; set; }
        public bool enableRegistration { get; set; }
        public string gkAddress { get; set; }
        public string h323Name { get; set; }
        public string h323Extension { get; set; }
        public int inboundCallRate { get; set; }
        public int outBoundCallRate { get; set; }
        public string h460FireWallTraversal { get; set; }
    }

    /// <summary>
    /// Provisioned SIP settings; protocol is the transport.
    /// </summary>
    public class SIPSetting
    {
        public bool enableCall { get; set; }
        public bool enableRegistration { get; set; }
        public string registrarServer { get; set; }
        public string proxyServer { get; set; }
        public string protocol { get; set; }
        public int inboundCallRate { get; set; }
        public int outBoundCallRate { get; set; }
        public string userName { get; set; }
        public string domain { get; set; }
        public string authorizationName { get; set; }
        public string password { get; set; }
        public int sipClientListeningPort { get; set; }
        public int sipClientListeningTLSPort { get; set; }
        public bool bVerifyCert { get; set; }
    }

    /// <summary>
    /// Provisioned network settings of calls; NATConfig is auto, on or off.
    /// </summary>
    public class CallSetting
    {
        public bool useFixedPorts { get; set; }
        public string NATConfig { get; set; }
        public string NATWANAddress { get; set; }
        public int tcpPortStart { get; set; }
        public int tcpPortEnd { get; set; }
        public int udpPortStart { get; set; }
        public int udpPortEnd { get; set; }
    }

    /// <summary>
    /// Provisioned call detail record settings; enableCDR is Disabled or Enabled, CdrServer
    /// useCMA or external.
    /// </summary>
    public class CDRSetting
    {
        public string enableCDR { get; set; }
        public string CdrServer { get; set; }
        public string CdrServerAddress { get; set; }
        public string transport { get; set; }
        public bool useADLoginCredentials { get; set; }
        public string CdrUserName { get; set; }
        public string CdrPassword { get; set; }
    }

    /// <summary>
    /// Provisioned quality of service markings.
    /// </summary>
    public class QoSSetting
    {
        public string serviceType { get; set; }
        public string audio { get; set; }
        public string video { get; set; }
        public string fecc { get; set; }
    }

    /// <summary>
    /// Provisioned calendar settings; alertTone is Off or On.
    /// </summary>
    public class CalendarSetting
    {
        public bool enableCalendar { get; set; }
        public string exchangeServer { get; set; }
        public string alertTone { get; set; }
        public bool displayPrivateMeeting { get; set; }
        public int meetingReminderTime { get; set; }
        public int checkMsgInterval { get; set; }
        public string emailAddress { get; set; }
    }

    /// <summary>
    /// Provisioned cloud collaboration settings.
    /// </summary>
    public class CCESetting
    {
        public bool enableCCE { get; set; }
        public string cceServiceUrl { get; set; }
    }

    /// <summary>
    /// Provisioned directory server; the password is encrypted.
    /// </summary>
    public class LDAPSetting
    {
        public string ldapServerType { get; set; }
        public string serverAddress { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string baseDN { get; set; }
        public string deviceDN { get; set; }
        public bool bUsingSSL { get; set; }
        public string authenticationType { get; set; }
        public string defaultGroup { get; set; }
    }

    /// <summary>
    /// Provisioned chat (XMPP) settings.
    /// </summary>
    public class XMPPSetting
    {
        public bool allowIM { get; set; }
        public bool enableXMPPDirectory { get; set; }
        public string jid { get; set; }
        public string uri { get; set; }
        public bool verifyCert { get; set; }
        public bool autoAcceptInvitation { get; set; }
        public bool allowIMStorage { get; set; }
    }

    /// <summary>
    /// Software update offered by the provisioning server; appUpdate is "required" for a
    /// mandatory update.
    /// </summary>
    public class SoftwareUpdateMessage
    {
        public string appUpdate { get; set; }
        public string uri { get; set; }
        public string newVersion { get; set; }
    }
}
