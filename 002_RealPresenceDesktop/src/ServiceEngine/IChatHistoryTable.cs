/*
 * Persists chat history as groups holding detail messages, found by buddy name or JID, and
 * inserts, updates, deletes or clears them with bool results.
 */
using RealPresenceDesktop.Model.XMPP;
using System.Collections.Generic;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface IChatHistoryTable
    {
        List<ChatHistoryGroupInfo> GetAllGroupInfos();

        List<ChatHistoryDetailInfo> GetAllDetailInfosInGroup(ChatHistoryGroupInfo groupInfo);

        ChatHistoryGroupInfo GetChatGroupInfoByBuddyName(string buddyName);

        ChatHistoryGroupInfo GetChatGroupInfoByJID(string jid);

        bool InsertGroupInfo(ChatHistoryGroupInfo info);

        bool InsertDetailInfo(ChatHistoryDetailInfo info);

        bool UpdateGroupInfo(ChatHistoryGroupInfo info);

        /// <summary>
        /// Keyed by buddy name rather than by a group object, and it returns nothing, unlike the
        /// bool-returning writes.
        /// </summary>
        void ResetGroupUnReadMsgCount(string buddyName);

        bool DeleteGroupInfo(ChatHistoryGroupInfo info);

        bool DeleteDetailInfo(ChatHistoryDetailInfo info);

        bool ClearHistory();
    }
}
