/*
 * Declares starting the license module, which yields a LicenseStatus, and activation from license,
 * keycode and software version returning an int.
 */
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    interface ILicenseManageEngine
    {
        LicenseStatus StartLicenseModule();
        int DoActive(string license, string keycode, string softwareVersion);
    }
}
