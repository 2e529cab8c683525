/*
 * Turns provisioning-server operations (login, logout, device events, software update check and
 * status) into request objects and passes each to the owning ServiceEngine's SendMessageToCC. Each
 * of those five methods casts the returned object to its matching response type and keeps nothing
 * from it. SendXMPPStatus sends nothing. The event-args class carries a SoftwareUpdateMessage to
 * handlers.
 */
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.schema;
using System;
using RealPresenceDesktop.XMLAPI.response;
namespace RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine
{
    class CMAProvisionEngine : ICMAProvisionEngine
    {
        /// <summary>
        /// Set once by the constructor; every send goes through this engine.
        /// </summary>
        private ServiceEngine _engine = null;
        public CMAProvisionEngine(ServiceEngine engine)
        {
            _engine = engine;
        }

        public void LoginProvisionServer(LoginInfo info)
        {
            LoginProvisionServerReq req = new LoginProvisionServerReq();
            req.LoginInfo = info;
            // A direct cast throws InvalidCastException if SendMessageToCC returns an object of
            // another type, while a null result passes the cast without error.
            LoginProvisionServerResp resp = (LoginProvisionServerResp)_engine.SendMessageToCC(req);
        }

        public void LogoutProvisionServer()
        {
            LogoutProvisionServerReq req = new LogoutProvisionServerReq();
            // The kicked-off flag is read from the XMPP manager at the moment of logout, so it
            // reflects whatever state that manager holds when this call is made.
            req.isKickedOff = ModuleContext.Instance.XMPPManager.IsKickedOff;
            LogoutProvisionServerResp resp = (LogoutProvisionServerResp)_engine.SendMessageToCC(req);
        }

        public void SendProvisionDeviceEvent(ProvisionEventType type, string info, string server)
        {
            ProvisionDeviceEventReq req = new ProvisionDeviceEventReq();
            req.provisionEventType = type;
            req.eventInfo = info;
            req.configuredServer = server;
            ProvisionDeviceEventResp resp = (ProvisionDeviceEventResp)_engine.SendMessageToCC(req);
        }

        public void SendSoftwareUpdateCheck()
        {
            SoftwareUpdateCheckReq req = new SoftwareUpdateCheckReq();
            SoftwareUpdateCheckResp resp = (SoftwareUpdateCheckResp)_engine.SendMessageToCC(req);
        }

        public void SendSoftwareUpdateStatus(string status, string err)
        {
            SoftwareUpdateStatusReq req = new SoftwareUpdateStatusReq();
            req.err = err;
            req.status = status;
            SoftwareUpdateStatusResp resp = (SoftwareUpdateStatusResp)_engine.SendMessageToCC(req);
        }

        public void SendXMPPStatus(string server, string status)
        {
        }
    }

    /// <summary>
    /// CMA software udpate resp from UI to MP
    /// </summary>
    public class SoftwareUpdateResponseEventArgs : EventArgs
    {
        /// <summary>
        /// The message is set once here; the private setter keeps handlers from replacing it.
        /// </summary>
        public SoftwareUpdateResponseEventArgs(SoftwareUpdateMessage resp)
        {
            SoftwareResponse = resp;
        }
        public SoftwareUpdateMessage SoftwareResponse { get; private set; }
    }

}
