using System;
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.Model.MusicMode
{
    /// <summary>
    /// P/Invoke declarations for the winmm wave input API.
    /// </summary>
    class WaveInHelper
    {
        /// <summary>
        /// Values mirror the winmm MMRESULT return codes.
        /// </summary>
        public enum MMRESULT : uint
        {
            MMSYSERR_NOERROR = 0,   /* no error */
            MMSYSERR_ERROR = 1,   /* unspecified error */
            MMSYSERR_BADDEVICEID = 2,   /* device ID out of range */
            MMSYSERR_NOTENABLED = 3,   /* driver failed enable */
            MMSYSERR_ALLOCATED = 4,   /* device already allocated */
            MMSYSERR_INVALHANDLE = 5,   /* device handle is invalid */
            MMSYSERR_NODRIVER = 6,   /* no device driver present */
            MMSYSERR_NOMEM = 7,   /* memory allocation error */
            MMSYSERR_NOTSUPPORTED = 8,   /* function isn't supported */
            MMSYSERR_BADERRNUM = 9,   /* error value out of range */
            MMSYSERR_INVALFLAG = 10,   /* invalid flag passed */
            MMSYSERR_INVALPARAM = 11,   /* invalid parameter passed */
            MMSYSERR_HANDLEBUSY = 12,   /* handle being used */
            /* simultaneously on another thread (eg callback) */
            MMSYSERR_INVALIDALIAS = 13,   /* specified alias not found */
            MMSYSERR_BADDB = 14,   /* bad registry database */
            MMSYSERR_KEYNOTFOUND = 15,   /* registry key not found */
            MMSYSERR_READERROR = 16,   /* registry read error */
            MMSYSERR_WRITEERROR = 17,   /* registry write error */
            MMSYSERR_DELETEERROR = 18,   /* registry delete error */
            MMSYSERR_VALNOTFOUND = 19,   /* registry value not found */
            MMSYSERR_NODRIVERCB = 20,   /* driver does not call DriverCallback */
            WAVERR_BADFORMAT = 32,   /* unsupported wave format */
            WAVERR_STILLPLAYING = 33,   /* still something playing */
            WAVERR_UNPREPARED = 34,   /* header not prepared */
        }

        [Flags()]
        public enum WaveHdrFlags : uint
        {
            WHDR_DONE = 0x00000001,   /* done bit */
            WHDR_PREPARED = 0x00000002,   /* set if this header has been prepared */
            WHDR_BEGINLOOP = 0x00000004,   /* loop start block */
            WHDR_ENDLOOP = 0x00000008,   /* loop end block */
            WHDR_INQUEUE = 0x00000010    /* reserved for driver */
        }


        /// <summary>
        /// The field order and pointer-sized members must match the native WAVEHDR layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WAVEHDR
        {
            public IntPtr lpData;                 // pointer to locked data block 
            public uint dwBufferLength;           // length of data block 
            public uint dwBytesRecorded;          // used for input only 
            public IntPtr dwUser;                 // for client's use 
            public WaveHdrFlags dwFlags;                  // assorted flags (see defines) 
            public uint dwLoops;                  // loop control counter 
            public IntPtr lpNext;                 // PWaveHdr, reserved for driver 
            public IntPtr reserved;               // reserved for driver 
        }

        /// <summary>
        /// cbwh must be the marshalled size of WAVEHDR.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true)]
        static extern MMRESULT waveInUnprepareHeader(
            IntPtr hwi,
            ref WAVEHDR pwh,
            uint cbwh);
    }
}
