/*
 * Stores call history as detail records grouped under group records. Callers read groups, all
 * details or a top group's details, check existence, count details, and insert, update, delete or
 * clear records; the write methods return an int.
 */
using RealPresenceDesktop.Model.CallHistory;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface ICallHistoryTable
    {
        CallHistoryGroupInfo[] GetAllGroupInfos();

        CallHistoryDetailInfo[] GetAllDetailInfos();

        CallHistoryDetailInfo[] GetTopGroupDetailInfos();

        CallHistoryDetailInfo[] GetAllDetailInfosInGroup(CallHistoryGroupInfo groupInfo);

        bool IsDetailInfoExist(CallHistoryDetailInfo info);

        /// <summary>
        /// NeedUpdateGroupInfo and UpdateGroupInfo take a detail record rather than a group record.
        /// </summary>
        bool NeedUpdateGroupInfo(CallHistoryDetailInfo info);

        int InsertDetailInfo(CallHistoryDetailInfo info);

        int UpdateGroupInfo(CallHistoryDetailInfo info);

        int DeleteGroupInfo(CallHistoryGroupInfo info);

        int ClearHistory();

        int CountOfDetailInfosInGroup(CallHistoryGroupInfo groupInfo);
    }
}
