/*
 * Immutable event data carrying one double DBFS reading, set once in the constructor.
 */
using System;

namespace RealPresenceDesktop.Model.MusicMode
{
    public class DBFSChangedEventArgs : EventArgs
    {
        public DBFSChangedEventArgs(double newDBFS)
        {
            DBFS = newDBFS;
        }

        public double DBFS
        {
            get;
            private set;
        }
    }
}
