using System.Runtime.InteropServices;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// delegate for callback function of sslservice
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate int Delegate_system_verify_certificate(byte* cert_der,
        int length, int isShowCertAlert, int sslVerificationFrom);
}
