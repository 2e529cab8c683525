using System;

namespace RealPresenceDesktop.Model.CallHistory
{
    /// <summary>
    /// Call history: starts the recorder, reads the recorded groups and calls, maps addresses to
    /// contact names, and tells listeners when the history changes.
    /// </summary>
    public interface ICallHistoryManager
    {
        event EventHandler CallHistoryChanged;

        void StartCallHistoryRecorder();

        CallHistoryDetailInfo[] GetDetailInfoOfGroup(CallHistoryGroupInfo groupInfo);

        CallHistoryGroupInfo[] GetGroupInfo();

        int NumberOfDetailInfoInGroup(CallHistoryGroupInfo groupInfo);

        bool MapToUserByH323E164(string h323E164, ref string strMappedName);

        bool MapToUserByH323Alias(string h323Alias, ref string strMappedName);

        bool MapToUserByH323Url(string h323Url, ref string strMappedName);

        bool MapToUserBySIPUri(string sipUri, ref string strMappedName);

        /// <summary>
        /// Deletes every recorded call.
        /// </summary>
        void DeleteRecord();
    }
}
