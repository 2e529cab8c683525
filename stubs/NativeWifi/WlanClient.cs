// Stand-in for the NativeWifi library (a managed wrapper over wlanapi.dll): only the members the client's NetworkMonitor reads.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    /// <summary>
    /// A handle to the Windows WLAN service and the wireless interfaces it knows. The constructor
    /// throws Win32Exception when the service is not available.
    /// </summary>
    public class WlanClient
    {
        private const uint ClientVersion = 2;
        private readonly IntPtr _clientHandle;

        /// <summary>
        /// This constructor only opens the handle. The NativeWifi constructor also registers a
        /// notification callback with the WLAN service, and this stub does not do that.
        /// </summary>
        public WlanClient()
        {
            uint negotiatedVersion;
            int error = Wlan.WlanOpenHandle(ClientVersion, IntPtr.Zero, out negotiatedVersion, out _clientHandle);
            Wlan.ThrowIfError(error);
        }

        ~WlanClient()
        {
            // Zero when the constructor failed, then there is nothing to close.
            if (_clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(_clientHandle, IntPtr.Zero);
            }
        }

        /// <summary>
        /// The wireless interfaces present now.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            // Each read builds new WlanInterface objects. NativeWifi keeps one object per
            // interface GUID and returns the same instances on later reads.
            get
            {
                IntPtr listPointer;
                Wlan.ThrowIfError(Wlan.WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out listPointer));
                try
                {
                    // WLAN_INTERFACE_INFO_LIST: item count, current index, then the items.
                    int count = Marshal.ReadInt32(listPointer, 0);
                    int itemSize = Marshal.SizeOf(typeof(Wlan.WlanInterfaceInfo));
                    WlanInterface[] interfaces = new WlanInterface[count];
                    for (int i = 0; i < count; i++)
                    {
                        IntPtr itemPointer = new IntPtr(listPointer.ToInt64() + 8 + (long)i * itemSize);
                        Wlan.WlanInterfaceInfo info = (Wlan.WlanInterfaceInfo)Marshal.PtrToStructure(itemPointer, typeof(Wlan.WlanInterfaceInfo));
                        interfaces[i] = new WlanInterface(this, info.interfaceGuid);
                    }
                    return interfaces;
                }
                finally
                {
                    Wlan.WlanFreeMemory(listPointer);
                }
            }
        }

        /// <summary>
        /// One wireless network interface.
        /// </summary>
        public class WlanInterface
        {
            private readonly WlanClient _client;
            private readonly Guid _interfaceGuid;

            internal WlanInterface(WlanClient client, Guid interfaceGuid)
            {
                _client = client;
                _interfaceGuid = interfaceGuid;
            }

            public Guid InterfaceGuid
            {
                get { return _interfaceGuid; }
            }

            /// <summary>
            /// The connection the interface has now; throws Win32Exception when it is not
            /// connected.
            /// </summary>
            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    int dataSize;
                    IntPtr data;
                    int opcodeValueType;
                    Guid guid = _interfaceGuid;
                    Wlan.ThrowIfError(Wlan.WlanQueryInterface(_client._clientHandle, ref guid, Wlan.WlanIntfOpcode.CurrentConnection,
                        IntPtr.Zero, out dataSize, out data, out opcodeValueType));
                    try
                    {
                        return (Wlan.WlanConnectionAttributes)Marshal.PtrToStructure(data, typeof(Wlan.WlanConnectionAttributes));
                    }
                    finally
                    {
                        Wlan.WlanFreeMemory(data);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The wlanapi.dll calls and structures used above.
    /// </summary>
    public static class Wlan
    {
        private const int MaxNameLength = 256;

        internal enum WlanIntfOpcode
        {
            CurrentConnection = 7
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxNameLength)]
            public string interfaceDescription;
            public int isState;
        }

        /// <summary>
        /// WLAN_ASSOCIATION_ATTRIBUTES: wlanSignalQuality is the signal quality in percent, 0 to
        /// 100.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            private uint dot11SsidLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private byte[] dot11Ssid;
            private int dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            private byte[] dot11Bssid;
            private int dot11PhyType;
            private uint dot11PhyIndex;
            public uint wlanSignalQuality;
            private uint rxRate;
            private uint txRate;
        }

        /// <summary>
        /// WLAN_CONNECTION_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            /// <summary>
            /// These fields are private here, as are most fields of WlanAssociationAttributes, so
            /// wlanAssociationAttributes and wlanSignalQuality are the only ones that can be read.
            /// In NativeWifi the fields of both structures are public.
            /// </summary>
            private int isState;
            private int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxNameLength)]
            private string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            private int securityEnabled;
            private int oneXEnabled;
            private int dot11AuthAlgorithm;
            private int dot11CipherAlgorithm;
        }

        [DllImport("wlanapi.dll")]
        internal static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanIntfOpcode opCode,
            IntPtr reserved, out int dataSize, out IntPtr data, out int opcodeValueType);

        [DllImport("wlanapi.dll")]
        internal static extern void WlanFreeMemory(IntPtr memory);

        internal static void ThrowIfError(int error)
        {
            if (error != 0)
            {
                throw new Win32Exception(error);
            }
        }
    }
}
