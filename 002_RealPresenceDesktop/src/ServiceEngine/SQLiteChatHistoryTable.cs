/*
 * Keeps chat history in two SQLite tables: a group table with one summary row per conversation
 * (JID, buddy name, last message direction and time, message and unread counts) and a detail table
 * with one row per message that points back to its group through GroupID. Table names are worked
 * out on every call from the user name given to setUserName, so that call should come before
 * Initialize, which creates both tables. Reads hold the read lock of SQLiteDBProvider and let
 * exceptions propagate. Insert, update and delete methods open their own connection, log any
 * exception and return false. Times are stored as DateTime ticks, directions as 0 for send and 1
 * for receive, and message text as Base64.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SQLite;

using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Each public method opens a fresh connection from SQLiteDBProvider and closes it before
    /// returning, so no connection is shared between calls.
    /// </summary>
    public class SQLiteChatHistoryTable : IChatHistoryTable
    {
        private const Int32 QUERY_ROW_LIMITATION = 100;

        /// <summary>
        /// The {0} placeholder is filled with ChatHistoryGroupTableName through String.Format. ID
        /// is an INTEGER PRIMARY KEY, so SQLite assigns it on insert. LastRcvMsgResourceName is the
        /// only column that may hold NULL.
        /// </summary>
        private String m_strCreateGroupTableCommand = @"CREATE TABLE IF NOT EXISTS {0} (
               ID INTEGER PRIMARY KEY,JID TEXT NOT NULL,BuddyName TEXT NOT NULL,LastMsgDirection INTEGER  NOT NULL,
               LastMsgTime INTEGER NOT NULL,MsgCount INTEGER NOT NULL,UnReadMsgCount INTEGER NOT NULL,LastRcvMsgResourceName TEXT ) ";

        /// <summary>
        /// GroupID holds the ID of a group row, but no foreign key links the tables.
        /// DeleteGroupInfo therefore removes detail rows itself. Message holds Base64 text, and
        /// Readed holds 0 or 1.
        /// </summary>
        private String m_strCreateDetailTableCommand = @"CREATE TABLE IF NOT EXISTS {0} (
               ID INTEGER PRIMARY KEY,GroupID INTEGER NOT NULL,Message TEXT NOT NULL,MsgDirection INTEGER  NOT NULL, 
               Time INTEGER NOT NULL,Readed INTEGER NOT NULL,SendResult INTEGER NOT NULL ) ";

        /// <summary>
        /// LastMsgTime holds ticks, so numeric order is time order and the most recent conversation
        /// comes first.
        /// </summary>
        private String m_strQueryGroupCommand = @"SELECT * FROM {0} ORDER BY LastMsgTime DESC ";

        /// <summary>
        /// Messages of one group come back newest first, because Time also holds ticks.
        /// </summary>
        private String m_strQueryDetailForGroupCommand = @"SELECT * FROM {0} WHERE GroupID = @GroupID ORDER BY Time DESC ";

        /// <summary>
        /// These two lookups may match several rows. The lookup methods keep only the first row the
        /// reader yields.
        /// </summary>
        private String m_strQueryGroupInfoByBuddyNameCommand = @"SELECT * FROM {0} WHERE BuddyName = @BuddyName";
        private String m_strQueryGroupInfoByJIDCommand = @"SELECT * FROM {0} WHERE JID = @JID";


        /// <summary>
        /// ID is left out so SQLite picks the next key.
        /// </summary>
        private String m_strInsertGroupCommand = @"INSERT INTO {0} (
               JID, BuddyName, LastMsgDirection, LastMsgTime, MsgCount,UnReadMsgCount,LastRcvMsgResourceName
               ) VALUES (
               @JID, @BuddyName, @LastMsgDirection, @LastMsgTime, @MsgCount, @UnReadMsgCount, @LastRcvMsgResourceName )";

        /// <summary>
        /// Time receives DateTime ticks and Message receives Base64 text, both set by
        /// InsertDetailInfo.
        /// </summary>
        private String m_strInsertDetailCommand = @"INSERT INTO {0} (
               GroupID, Message, MsgDirection, Time, Readed , SendResult
               ) VALUES (
               @GroupID, @Message, @MsgDirection, @Time, @Readed, @SendResult)";

        /// <summary>
        /// Every group row with that buddy name is reset, not just one.
        /// </summary>
        private String m_strResetUnReadMsgCommand = @"UPDATE {0} SET UnReadMsgCount=0 WHERE BuddyName=@BuddyName";

        /// <summary>
        /// The row is found by ID. JID and BuddyName are never changed by this statement.
        /// </summary>
        private String m_strUpdateGroupCommand = @"UPDATE {0} SET LastMsgDirection=@LastMsgDirection, LastMsgTime=@LastMsgTime,
               MsgCount=@MsgCount, UnReadMsgCount=@UnReadMsgCount, LastRcvMsgResourceName=@LastRcvMsgResourceName WHERE ID=@GroupID";

        /// <summary>
        /// The same ID-based delete is used for group rows, and m_strDeleteSpecialDetail below is
        /// used for single detail rows.
        /// </summary>
        private String m_strDeleteGroupCommand = @"DELETE FROM {0} WHERE ID = @ID";
        private String m_strDeleteDetailForGroupCommand = @"DELETE FROM {0} WHERE GroupID = @GroupID";
        private String m_strDeleteSpecialDetail = @"DELETE FROM {0} WHERE ID = @ID";
        /// <summary>
        /// With no WHERE clause, these two statements empty their tables but keep the tables
        /// themselves.
        /// </summary>
        private String m_strClearGroupCommand = @"DELETE FROM {0}";
        private String m_strClearDetailCommand = @"DELETE FROM {0}";

        /// <summary>
        /// Empty or null selects the unsuffixed shared table names. Any other value selects
        /// per-user tables.
        /// </summary>
        private string m_strUserName;

        public SQLiteChatHistoryTable()
        {
            m_strUserName = String.Empty;
        }

        /// <summary>
        /// Creates the detail table, then the group table, under the provider's write lock. The
        /// finally block always releases that lock. Exceptions are not caught, so the method either
        /// returns true or throws. Because of IF NOT EXISTS, calling it again leaves existing data
        /// in place.
        /// </summary>
        public Boolean Initialize()
        {
            try
            {
                SQLiteCommand command;
                SQLiteDBProvider.Lock.AcquireWriteLock();

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    // create "ChatHistoryDetailTable" table
                    command = conn.CreateCommand();
                    command.CommandText = String.Format(m_strCreateDetailTableCommand, ChatHistoryDetailTableName);
                    command.ExecuteNonQuery();
                    // The first command is disposed before the variable is reused for the second.
                    command.Dispose();

                    // create "ChatHistoryGroupTable" table
                    command = conn.CreateCommand();
                    command.CommandText = String.Format(m_strCreateGroupTableCommand, ChatHistoryGroupTableName);
                    command.ExecuteNonQuery();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }

            return true;
        }

        /// <summary>
        /// The name is only stored here. It takes effect through the table-name properties on each
        /// later call, including Initialize.
        /// </summary>
        public void setUserName(string userName)
        {
            m_strUserName = userName;
        }

        /// <summary>
        /// Returns "ChatHistoryGroupTable" when no user name is set. For user "bob" it returns
        /// "[ChatHistoryGroupTable_bob]". Square brackets quote the name as a SQLite identifier,
        /// and each "]" is doubled, so "a]b" becomes "[ChatHistoryGroupTable_a]]b]" and the name
        /// cannot close the quote early.
        /// </summary>
        private string ChatHistoryGroupTableName
        {
            get
            {
                if (string.IsNullOrEmpty(m_strUserName))
                {
                    return "ChatHistoryGroupTable";
                }
                else
                {
                    return string.Format("[{0}_{1}]", "ChatHistoryGroupTable", m_strUserName.Replace("]", "]]"));
                }
            }
        }
        /// <summary>
        /// Uses the same naming rule as ChatHistoryGroupTableName. For user "bob" it returns
        /// "[ChatHistoryDetailTable_bob]".
        /// </summary>
        private string ChatHistoryDetailTableName
        {
            get
            {
                if (string.IsNullOrEmpty(m_strUserName))
                {
                    return "ChatHistoryDetailTable";
                }
                else
                {
                    return string.Format("[{0}_{1}]", "ChatHistoryDetailTable", m_strUserName.Replace("]", "]]"));
                }
            }
        }

        /// <summary>
        /// Reads every group row under the read lock, newest first. Returns an empty list when the
        /// table has no rows. Exceptions propagate after the lock is released.
        /// </summary>
        public List<ChatHistoryGroupInfo> GetAllGroupInfos()
        {
            List<ChatHistoryGroupInfo> groups = new List<ChatHistoryGroupInfo>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strQueryGroupCommand, ChatHistoryGroupTableName);
                    SQLiteDataReader queryReader = queryCommand.ExecuteReader();

                    while (queryReader.Read())
                    {
                        ChatHistoryGroupInfo group = new ChatHistoryGroupInfo();
                        // The key is read as Int32 and then cast to UInt32.
                        group.ID = (UInt32)queryReader.GetInt32(queryReader.GetOrdinal("ID"));
                        group.JID = queryReader.GetString(queryReader.GetOrdinal("JID"));
                        group.BuddyName = queryReader.GetString(queryReader.GetOrdinal("BuddyName"));

                        Int32 iDirection = queryReader.GetInt32(queryReader.GetOrdinal("LastMsgDirection"));
                        // A stored direction other than 0 or 1 leaves LastMsgDirection as the new
                        // object set it.
                        switch (iDirection)
                        {
                            case 0:
                                group.LastMsgDirection = MessageDirection.Send;
                                break;
                            case 1:
                                group.LastMsgDirection = MessageDirection.Receive;
                                break;
                            default:
                                break;
                        }

                        // Ticks are turned back into a DateTime whose Kind is Unspecified, because
                        // new DateTime(long) does not record a time zone.
                        group.LastMsgTime = new DateTime(queryReader.GetInt64(queryReader.GetOrdinal("LastMsgTime")));
                        group.MsgCount = queryReader.GetInt32(queryReader.GetOrdinal("MsgCount"));
                        group.UnReadMsgCount = queryReader.GetInt32(queryReader.GetOrdinal("UnReadMsgCount"));
                        // A NULL resource name becomes null rather than an exception from
                        // GetString.
                        group.LastRcvMsgResourceName = queryReader.IsDBNull(queryReader.GetOrdinal("LastRcvMsgResourceName")) ? null : queryReader.GetString(queryReader.GetOrdinal("LastRcvMsgResourceName"));

                        groups.Add(group);
                    }

                    queryReader.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }

            return groups;
        }


        /// <summary>
        /// Only groupInfo.ID is used to select rows. The list is newest first, and empty when the
        /// group has no messages or does not exist.
        /// </summary>
        public List<ChatHistoryDetailInfo> GetAllDetailInfosInGroup(ChatHistoryGroupInfo groupInfo)
        {
            List<ChatHistoryDetailInfo> details = new List<ChatHistoryDetailInfo>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strQueryDetailForGroupCommand, ChatHistoryDetailTableName);

                    SQLiteParameter param = new SQLiteParameter("@GroupID", System.Data.DbType.UInt32);
                    param.Value = groupInfo.ID;
                    queryCommand.Parameters.Add(param);

                    SQLiteDataReader queryReader = queryCommand.ExecuteReader();
                    while (queryReader.Read())
                    {
                        ChatHistoryDetailInfo detail = new ChatHistoryDetailInfo();

                        detail.ID = (UInt32)queryReader.GetInt32(queryReader.GetOrdinal("ID"));
                        detail.GroupID = (UInt32)queryReader.GetInt32(queryReader.GetOrdinal("GroupID"));

                        string msg = queryReader.GetString(queryReader.GetOrdinal("Message"));
                        // Messages are Base64-decoded. If decoding throws, the stored text is kept
                        // unchanged, so rows that are not Base64 can still be read.
                        try
                        {
                            msg = Base64Encoder.Decode(msg);
                        }
                        catch (Exception)
                        { }

                        detail.Message = msg;

                        // Uses the same 0 for send and 1 for receive mapping as the group rows.
                        // Other values leave Direction untouched.
                        Int32 iDirection = queryReader.GetInt32(queryReader.GetOrdinal("MsgDirection"));
                        switch (iDirection)
                        {
                            case 0:
                                detail.Direction = MessageDirection.Send;
                                break;
                            case 1:
                                detail.Direction = MessageDirection.Receive;
                                break;
                            default:
                                break;
                        }
                        
                        detail.Time = new DateTime(queryReader.GetInt64(queryReader.GetOrdinal("Time")));
                        Int32 iReaded = queryReader.GetInt32(queryReader.GetOrdinal("Readed"));
                        // Any nonzero value counts as read. Only 0 counts as unread.
                        detail.Readed = (iReaded == 0) ? false : true;
                        int sendResult = queryReader.GetInt32(queryReader.GetOrdinal("SendResult"));
                        detail.SendResult = sendResult;

                        details.Add(detail);
                    }

                    queryReader.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
                        
            return details;
        }

        /// <summary>
        /// Returns null when no row has this buddy name. The break stops after the first row, so
        /// when several rows share the name, the result is whichever row SQLite yields first.
        /// </summary>
        public ChatHistoryGroupInfo GetChatGroupInfoByBuddyName(string buddyName)
        {
            ChatHistoryGroupInfo group = null;

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strQueryGroupInfoByBuddyNameCommand, ChatHistoryGroupTableName);

                    SQLiteParameter param = new SQLiteParameter("@BuddyName", System.Data.DbType.String);
                    param.Value = buddyName;
                    queryCommand.Parameters.Add(param);

                    SQLiteDataReader queryReader = queryCommand.ExecuteReader();

                    while (queryReader.Read())
                    {
                        // A new object is created only once a row exists, which keeps the null
                        // result for no match.
                        group = new ChatHistoryGroupInfo();
                        group.ID = (UInt32)queryReader.GetInt32(queryReader.GetOrdinal("ID"));
                        group.JID = queryReader.GetString(queryReader.GetOrdinal("JID"));
                        group.BuddyName = queryReader.GetString(queryReader.GetOrdinal("BuddyName"));

                        Int32 iDirection = queryReader.GetInt32(queryReader.GetOrdinal("LastMsgDirection"));
                        switch (iDirection)
                        {
                            case 0:
                                group.LastMsgDirection = MessageDirection.Send;
                                break;
                            case 1:
                                group.LastMsgDirection = MessageDirection.Receive;
                                break;
                            default:
                                break;
                        }

                        group.LastMsgTime = new DateTime(queryReader.GetInt64(queryReader.GetOrdinal("LastMsgTime")));
                        group.MsgCount = queryReader.GetInt32(queryReader.GetOrdinal("MsgCount"));
                        group.UnReadMsgCount = queryReader.GetInt32(queryReader.GetOrdinal("UnReadMsgCount"));
                        group.LastRcvMsgResourceName = queryReader.IsDBNull(queryReader.GetOrdinal("LastRcvMsgResourceName")) ? null : queryReader.GetString(queryReader.GetOrdinal("LastRcvMsgResourceName"));
                        break;
                    }

                    queryReader.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }

            return group;
        }

        /// <summary>
        /// Works like GetChatGroupInfoByBuddyName but matches on JID. It returns null when nothing
        /// matches and the first row otherwise.
        /// </summary>
        public ChatHistoryGroupInfo GetChatGroupInfoByJID(string jid)
        {
            ChatHistoryGroupInfo group = null;

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strQueryGroupInfoByJIDCommand, ChatHistoryGroupTableName);

                    SQLiteParameter param = new SQLiteParameter("@JID", System.Data.DbType.String);
                    param.Value = jid;
                    queryCommand.Parameters.Add(param);

                    SQLiteDataReader queryReader = queryCommand.ExecuteReader();

                    while (queryReader.Read())
                    {
                        group = new ChatHistoryGroupInfo();
                        group.ID = (UInt32)queryReader.GetInt32(queryReader.GetOrdinal("ID"));
                        group.JID = queryReader.GetString(queryReader.GetOrdinal("JID"));
                        group.BuddyName = queryReader.GetString(queryReader.GetOrdinal("BuddyName"));

                        Int32 iDirection = queryReader.GetInt32(queryReader.GetOrdinal("LastMsgDirection"));
                        switch (iDirection)
                        {
                            case 0:
                                group.LastMsgDirection = MessageDirection.Send;
                                break;
                            case 1:
                                group.LastMsgDirection = MessageDirection.Receive;
                                break;
                            default:
                                break;
                        }
                        group.LastMsgTime = new DateTime(queryReader.GetInt64(queryReader.GetOrdinal("LastMsgTime")));
                        group.MsgCount = queryReader.GetInt32(queryReader.GetOrdinal("MsgCount"));
                        group.UnReadMsgCount = queryReader.GetInt32(queryReader.GetOrdinal("UnReadMsgCount"));
                        group.LastRcvMsgResourceName = queryReader.IsDBNull(queryReader.GetOrdinal("LastRcvMsgResourceName")) ? null : queryReader.GetString(queryReader.GetOrdinal("LastRcvMsgResourceName"));
                        break;
                    }

                    queryReader.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }

            return group;
        }

        /// <summary>
        /// Adds one group row. Any ID already in info is ignored. The ID SQLite generates is
        /// neither returned nor written back into info, so GetChatGroupInfoByJID or
        /// GetChatGroupInfoByBuddyName is needed to learn it before adding detail rows. Any
        /// exception is logged and turned into false.
        /// </summary>
        public Boolean InsertGroupInfo(ChatHistoryGroupInfo info)
        {
            try
            {

                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strInsertGroupCommand, ChatHistoryGroupTableName);

                    queryCommand.Parameters.Add(new SQLiteParameter("@JID", info.JID));
                    queryCommand.Parameters.Add(new SQLiteParameter("@BuddyName", info.BuddyName));

                    SQLiteParameter param1 = new SQLiteParameter("@LastMsgDirection", System.Data.DbType.UInt32);
                    // Maps Send to 0 and Receive to 1. This is the inverse of the mapping used by
                    // the read methods.
                    switch (info.LastMsgDirection)
                    {
                        case MessageDirection.Send:
                            param1.Value = 0;
                            break;
                        case MessageDirection.Receive:
                            param1.Value = 1;
                            break;
                        default:
                            break;
                    }
                    queryCommand.Parameters.Add(param1);

                    SQLiteParameter param2 = new SQLiteParameter("@LastMsgTime", System.Data.DbType.Int64);
                    // Storing Ticks keeps full DateTime precision. For example, 1 second is stored
                    // as 10,000,000.
                    param2.Value = info.LastMsgTime.Ticks;
                    queryCommand.Parameters.Add(param2);

                    queryCommand.Parameters.Add(new SQLiteParameter("@MsgCount", info.MsgCount));
                    queryCommand.Parameters.Add(new SQLiteParameter("@UnReadMsgCount", info.UnReadMsgCount));
                    queryCommand.Parameters.Add(new SQLiteParameter("@LastRcvMsgResourceName", info.LastRcvMsgResourceName));

                    // ExecuteNonQuery returns the number of affected rows, which is 1 after a
                    // successful insert.
                    int iRetCode = queryCommand.ExecuteNonQuery();

                    conn.Close();

                    LogManager.Debug("ChatHistoryGroupTable inserted {0} rows", iRetCode);
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("catch exception when insert into chat group table, ex: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds one message row to the group named by info.GroupID. The group row's counts and
        /// last-message fields are not touched here, so UpdateGroupInfo has to be called
        /// separately. Exceptions are logged and returned as false.
        /// </summary>
        public Boolean InsertDetailInfo(ChatHistoryDetailInfo info)
        {
            try
            {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strInsertDetailCommand, ChatHistoryDetailTableName);

                    queryCommand.Parameters.Add(new SQLiteParameter("@GroupID", info.GroupID));

                    string msg = info.Message;
                    // The text is stored Base64-encoded. GetAllDetailInfosInGroup decodes it when
                    // reading back.
                    msg = Base64Encoder.Encode(msg);

                    queryCommand.Parameters.Add(new SQLiteParameter("@Message", msg));

                    SQLiteParameter param = new SQLiteParameter("@MsgDirection", System.Data.DbType.UInt32);
                    switch (info.Direction)
                    {
                        case MessageDirection.Send:
                            param.Value = 0;
                            break;
                        case MessageDirection.Receive:
                            param.Value = 1;
                            break;
                        default:
                            break;
                    }
                    queryCommand.Parameters.Add(param);


                    SQLiteParameter param2 = new SQLiteParameter("@Time", System.Data.DbType.Int64);
                    param2.Value = info.Time.Ticks;
                    queryCommand.Parameters.Add(param2);

                    // The boolean is stored as 1 or 0 to match the INTEGER NOT NULL column.
                    queryCommand.Parameters.Add(new SQLiteParameter("@Readed", (info.Readed == true) ? 1 : 0));
                    queryCommand.Parameters.Add(new SQLiteParameter("@SendResult", info.SendResult));

                    int iRetCode = queryCommand.ExecuteNonQuery();

                    conn.Close();

                    LogManager.Debug("ChatHistoryDetailTable inserted {0} rows", iRetCode);
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("catch exception when insert into chat detail table, ex: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the unread count to 0 for every group row with this buddy name. If no row matches,
        /// nothing changes and no error occurs. Exceptions are only logged, because the method
        /// returns nothing.
        /// </summary>
        public void ResetGroupUnReadMsgCount(string buddyName)
        {
            try
            {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strResetUnReadMsgCommand, ChatHistoryGroupTableName);

                    queryCommand.Parameters.Add(new SQLiteParameter("@BuddyName", buddyName));

                    queryCommand.ExecuteNonQuery();

                    conn.Close();                    
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("catch exception when update group table, ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the direction, time, counts and resource name of the row whose ID equals
        /// info.ID. If no row has that ID, zero rows change and the method still returns true. Only
        /// an exception returns false.
        /// </summary>
        public Boolean UpdateGroupInfo(ChatHistoryGroupInfo info)
        {
            try
            {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strUpdateGroupCommand, ChatHistoryGroupTableName);

                    SQLiteParameter param1 = new SQLiteParameter("@LastMsgDirection", System.Data.DbType.UInt32);
                    switch (info.LastMsgDirection)
                    {
                        case MessageDirection.Send:
                            param1.Value = 0;
                            break;
                        case MessageDirection.Receive:
                            param1.Value = 1;
                            break;
                        default:
                            break;
                    }
                    queryCommand.Parameters.Add(param1);

                    SQLiteParameter param2 = new SQLiteParameter("@LastMsgTime", System.Data.DbType.Int64);
                    param2.Value = info.LastMsgTime.Ticks;
                    queryCommand.Parameters.Add(param2);

                    queryCommand.Parameters.Add(new SQLiteParameter("@MsgCount", info.MsgCount));
                    queryCommand.Parameters.Add(new SQLiteParameter("@UnReadMsgCount", info.UnReadMsgCount));
                    // The parameter is named @GroupID because the statement's WHERE clause uses
                    // that name for the group row's ID.
                    queryCommand.Parameters.Add(new SQLiteParameter("@GroupID", info.ID));
                    queryCommand.Parameters.Add(new SQLiteParameter("@LastRcvMsgResourceName", info.LastRcvMsgResourceName));

                    queryCommand.ExecuteNonQuery();

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("catch exception when update group table, ex: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the detail rows of the group and then the group row itself.
        /// </summary>
        public Boolean DeleteGroupInfo(ChatHistoryGroupInfo info)
        {
            // The two deletes run as separate statements with no transaction around them, so each
            // takes effect on its own. Details go first because group IDs come from INTEGER
            // PRIMARY KEY without AUTOINCREMENT: SQLite can give the highest deleted ID to the
            // next group inserted, which would pick up any detail rows left behind.
            try
            {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strDeleteDetailForGroupCommand, ChatHistoryDetailTableName);
                    queryCommand.Parameters.Add(new SQLiteParameter("@GroupID", info.ID));

                    queryCommand.ExecuteNonQuery();

                    // A new command is created so the @GroupID parameter of the first statement
                    // does not carry over.
                    queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strDeleteGroupCommand, ChatHistoryGroupTableName);
                    queryCommand.Parameters.Add(new SQLiteParameter("@ID", info.ID));

                    int iRetCode = queryCommand.ExecuteNonQuery();
                    LogManager.Debug("ChatHistoryDetailTable deleted rows", iRetCode);

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("catch exception when delete group and its detail, ex: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes one message row by info.ID only. The owning group's MsgCount and UnReadMsgCount
        /// stay as they were. Deleting an ID that does not exist still returns true.
        /// </summary>
        public Boolean DeleteDetailInfo(ChatHistoryDetailInfo info)
        {
            try
            {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strDeleteSpecialDetail, ChatHistoryDetailTableName);
                    queryCommand.Parameters.Add(new SQLiteParameter("@ID", info.ID));

                    queryCommand.ExecuteNonQuery();

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("catch exception when delete detail, ex: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empties both tables for the current user name, group rows first and then detail rows.
        /// The tables themselves remain. After this, SQLite may hand out IDs again starting from 1.
        /// </summary>
        public Boolean ClearHistory()
        {
            try
            {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strClearGroupCommand, ChatHistoryGroupTableName);
                    int iRetCode = queryCommand.ExecuteNonQuery();
                    LogManager.Debug("ChatHistoryGroupTable cleared {0} rows", iRetCode);

                    // A new command is created for the detail table. Each delete commits on its
                    // own, so an exception here leaves the group table already emptied and returns
                    // false.
                    queryCommand = conn.CreateCommand();
                    queryCommand.CommandText = String.Format(m_strClearDetailCommand, ChatHistoryDetailTableName);
                    iRetCode = queryCommand.ExecuteNonQuery();
                    LogManager.Debug("ChatHistoryDetailTable cleared {0} rows", iRetCode);

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("catch exception when clear group and detail, ex: " + ex.Message);
                return false;
            }

            return true;
        }
    }
}
