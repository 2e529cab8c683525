/*
 * Declares the calls a provisioning-server client offers: login and logout, device-event and XMPP
 * status reports, and software-update checks and status reports.
 */
using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine
{
    public interface ICMAProvisionEngine
    {
        void LoginProvisionServer(LoginInfo info);
        void LogoutProvisionServer();
        void SendProvisionDeviceEvent(ProvisionEventType type, String info, String server);
        void SendSoftwareUpdateCheck();
        void SendSoftwareUpdateStatus(String status, String err);
		void SendXMPPStatus(String server, String status);
    }
}
