using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Tells whether the shared application window is now covered by another window.
    /// </summary>
    public class ContentChangedEventArgs : EventArgs
    {
        public ContentChangedEventArgs(bool changeFlag)
        {
            ChangeFlag = changeFlag;
        }

        public bool ChangeFlag
        {
            get;
            private set;
        }
    }
}
