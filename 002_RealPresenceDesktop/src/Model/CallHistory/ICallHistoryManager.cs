using System;

namespace RealPresenceDesktop.Model.CallHistory
{
    /// <summary>
    /// Call history: starts the recorder, reads and deletes the recorded groups and calls, and
    /// tells listeners when the history changes.
    /// </summary>
    public interface ICallHistoryManager
    {
        event EventHandler CallHistoryChanged;

        void StartCallHistoryRecorder();

        CallHistoryDetailInfo[] GetDetailInfoOfGroup(CallHistoryGroupInfo groupInfo);

        CallHistoryGroupInfo[] GetGroupInfo();

        int NumberOfDetailInfoInGroup(CallHistoryGroupInfo groupInfo);

        /// <summary>
        /// Deletes every recorded call.
        /// </summary>
        void DeleteRecord();
    }
}
