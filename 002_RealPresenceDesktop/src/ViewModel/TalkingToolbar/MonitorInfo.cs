/*
 * Holds a monitor's name and a position number, where the position read back is one higher than
 * the value stored.
 */
using System;
using RealPresenceDesktop.ViewModel.TalkingToolbar;

namespace RealPresenceDesktop.ViewModel.TalkingToolbar
{
    public class MonitorInfo
    {          
        string monitorname;
        public string MonitorName
        {
            get { return monitorname; }
            set
            {
                if (monitorname != value)
                {
                    monitorname = value;
                }
            }
        }

        int index;
        public int Index
        {
            // Setting 0 reads back as 1, so assigning Index to itself raises it by one.
            get { return index + 1; }
            set
            {
                if (index != value)
                {
                    index = value;
                }
            }
        }

    }
}
