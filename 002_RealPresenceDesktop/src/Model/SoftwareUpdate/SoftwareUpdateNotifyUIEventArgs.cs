/*
 * Event data carrying whether an update is required, a path and a new version to UI handlers; the
 * values are set once at construction and read-only afterward.
 */
using System;

namespace RealPresenceDesktop.Model.SoftwareUpdate
{
    public class SoftwareUpdateNotifyUIEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments are stored unchecked, so null strings pass through.
        /// </summary>
        public SoftwareUpdateNotifyUIEventArgs(Boolean required, String path, String newVersion)
        {
            IsRequired = required;
            Path = path;
            NewVersion = newVersion;
        }

        // input values
        public Boolean IsRequired { get; private set; }

        // input value
        public String Path { get; private set; }

        // input value
        public String NewVersion { get; private set; }
    }
}
