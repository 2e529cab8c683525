/*
 * Swallows the Windows, Ctrl, Alt and Tab keys system-wide while a low-level keyboard hook is
 * installed, and passes every other key on to the next hook. Block installs the hook and UnBlock
 * removes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;

namespace RealPresenceDesktop.View
{
    public class KeyBoardBlockHelper
    {
        private IntPtr ptrHook;
        private ProcessModule objCurrentModule;
        /// <summary>
        /// The delegate is held in a field for the object's lifetime so it is not garbage-collected
        /// while the native hook can still call it.
        /// </summary>
        private LowLevelKeyboardProc objKeyboardProcess;

        /// <summary>
        /// Mirrors the native hook record that lParam points to; only the key field is checked.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct KBDLLHOOKSTRUCT
        {
            public Keys key;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr extra;
        }
        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);


        //System level functions to be used for hook and unhook keyboard input
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int id, LowLevelKeyboardProc callback, IntPtr hMod, uint dwThreadId);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CallNextHookEx(IntPtr hook, int nCode, IntPtr wp, IntPtr lp);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetModuleHandle(string name);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern short GetAsyncKeyState(Keys key);
        public KeyBoardBlockHelper()
        {
            objCurrentModule = Process.GetCurrentProcess().MainModule;
            objKeyboardProcess = new LowLevelKeyboardProc(captureKey);
        }

        private IntPtr captureKey(int nCode, IntPtr wp, IntPtr lp)
        {
            // Negative codes must be passed straight to CallNextHookEx without processing.
            if (nCode >= 0)
            {
                KBDLLHOOKSTRUCT objKeyInfo = (KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lp, typeof(KBDLLHOOKSTRUCT));
                // Disabling Windows Key(s), Control Keys, Alt and Tab.
                if (objKeyInfo.key == Keys.RWin || objKeyInfo.key == Keys.LWin || 
                    objKeyInfo.key == Keys.RControlKey ||objKeyInfo.key == Keys.LControlKey ||
                    objKeyInfo.key == Keys.LMenu || objKeyInfo.key == Keys.RMenu || objKeyInfo.key == Keys.Tab)
                {
                    // A nonzero return stops the key from reaching the rest of the system; LMenu
                    // and RMenu are the Alt keys.
                    return (IntPtr)1;
                }
            }
            return CallNextHookEx(ptrHook, nCode, wp, lp);
        }

        public void Block()
        {
            // 13 is WH_KEYBOARD_LL. Thread id 0 hooks every thread on the desktop, and the handle
            // of the process's main module serves as the hook module.
            ptrHook = SetWindowsHookEx(13, objKeyboardProcess, GetModuleHandle(objCurrentModule.ModuleName), 0);
        }

        public void UnBlock()
        {
            UnhookWindowsHookEx(ptrHook);
            ptrHook = IntPtr.Zero;
        }
    }
}
