using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries one free-text message from call control, a ';'-separated list of key=value items
    /// starting with MessageType.
    /// </summary>
    public class CC2UIEventArgs : EventArgs
    {
        public string m_value;

        public CC2UIEventArgs(string value)
        {
            m_value = value;
        }
    }
}
