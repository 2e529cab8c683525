/*
 * Stdcall callback shape for native callers: the managed side fills two caller-supplied text
 * buffers and returns an int.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.Utilities
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int Delegate_getSelfCertificatePathAndKeyPWD(StringBuilder pPath, StringBuilder pPwd);
}
