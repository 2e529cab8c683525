using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Carries one free-text message from the media processor, such as
    /// "YouAreMuted|Notify|true" or a "[CC]" caption line.
    /// </summary>
    public class MP2UIEventArgs : EventArgs
    {
        public string m_value;

        public MP2UIEventArgs(string value)
        {
            m_value = value;
        }
    }
}
