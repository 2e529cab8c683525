using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Tells whether the terminal's call now runs audio only.
    /// </summary>
    public class AudioOnlyChangedEventArgs : EventArgs
    {
        public AudioOnlyChangedEventArgs(string terminalId, bool flag)
        {
            TerminalId = terminalId;
            Flag = flag;
        }

        public string TerminalId
        {
            get;
            private set;
        }

        public bool Flag
        {
            get;
            private set;
        }
    }
}
