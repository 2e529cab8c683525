using System;
using RealPresenceDesktop.Model.CallHistory;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// A call history entry chosen in the recents list.
    /// </summary>
    public class CallHistoryGroupInfoArgs : EventArgs
    {
        public CallHistoryGroupInfoArgs(CallHistoryGroupInfo groupInfo)
        {
            GroupInfo = groupInfo;
        }

        public CallHistoryGroupInfo GroupInfo { get; private set; }
    }
}
