/*
 * Reads and changes stored chat history, kept as groups that each hold detail entries; groups can
 * be found by buddy name or JID.
 */
using System;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.XMPP
{
    public interface IChatHistoryManager
    {
        event EventHandler ChatHistoryChanged;

        List<ChatHistoryGroupInfo> GetAllGroupInfos();
        List<ChatHistoryDetailInfo> GetAllDetailInfosInGroup(ChatHistoryGroupInfo groupInfo);
        ChatHistoryGroupInfo GetChatGroupInfoByBuddyName(string buddyName);
        ChatHistoryGroupInfo GetChatGroupInfoByJID(string jid);
        /// <summary>
        /// These members match IChatHistoryTable's, except that the table also has
        /// ResetGroupUnReadMsgCount and only this manager declares a change event.
        /// </summary>
        bool InsertGroupInfo(ChatHistoryGroupInfo info);
        bool InsertDetailInfo(ChatHistoryDetailInfo info);
        bool UpdateGroupInfo(ChatHistoryGroupInfo info);
        bool DeleteGroupInfo(ChatHistoryGroupInfo info);
        bool DeleteDetailInfo(ChatHistoryDetailInfo info);
        bool ClearHistory();
    }
}
