/*
 * Mirrors the Win32 DEVMODE structure in its ANSI form for display-settings calls, with fields
 * laid out sequentially in declaration order.
 */
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.Utilities
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DevMode
    {
        /// <summary>
        /// This is an inline buffer fixed at 32 ANSI characters, so longer text is cut off during
        /// marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        /// <summary>
        /// Set dmSize to the marshalled size of this struct, for example
        /// Marshal.SizeOf(typeof(DevMode)), before passing it to native code.
        /// </summary>
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
 
        /// <summary>
        /// These four ints fill the union slot that the native structure shares with printer
        /// fields; this struct keeps only the display view of it.
        /// </summary>
        public int dmPositionX;
        public int dmPositionY;
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
 
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }
}
