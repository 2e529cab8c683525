/*
 * Sends license requests to the service engine through SendMessageToMP and returns one field from
 * each reply. A missing reply becomes null for the status query and 0 for activation.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;

namespace RealPresenceDesktop.ServiceEngine
{
    class LicenseManageEngine : ILicenseManageEngine
    {
        ServiceEngine _engine;

        public LicenseManageEngine(ServiceEngine engine)
        {
            _engine = engine;
        }

        #region ILicenseManageEngine Members

        public RealPresenceDesktop.XMLAPI.schema.LicenseStatus StartLicenseModule()
        {
            StartLicenseModuleReq requestMessage;
            requestMessage = new StartLicenseModuleReq();
            // This is a direct cast, not as, so a reply of another type throws
            // InvalidCastException and only a null reply reaches the else branch.
            StartLicenseModuleResp response = (StartLicenseModuleResp)_engine.SendMessageToMP(requestMessage);
            if (response != null)
            {
                return response.LicenseStatus;
            }
            else
            {
                return null;
            }
        }

        public int DoActive(string license, string keycode, string softwareVersion)
        {
            DoActivateReq requestMessage = new DoActivateReq();
            requestMessage.license = license;
            requestMessage.keycode = keycode;
            requestMessage.softwareVersion = softwareVersion;
            DoActivateResp response = (DoActivateResp)_engine.SendMessageToMP(requestMessage);
            if (response != null)
            {
                // Callers cannot tell a missing reply from a reply whose valid field is 0, because
                // both return 0.
                return response.valid;
            }
            else
            {
                return 0;
            }
        }
        
        #endregion
    }
}
