/*
 * Stores call history in two SQLite tables: a group table with one row per name, call type and
 * direction, and a detail table with one row per call that points to its group through GroupID.
 * Every public method opens its own connection from SQLiteDBProvider. All public methods except
 * IsDetailInfoExist and NeedUpdateGroupInfo hold SQLiteDBProvider.Lock for the whole operation,
 * and the private helpers take no lock and run under their caller's. Inserting a call finds or
 * creates its group with the same name fallback that NeedUpdateGroupInfo uses, and after creation
 * a group's LastCallTime is changed only by UpdateGroupInfo. Call types and directions are stored
 * as small integer codes and times as DateTime ticks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Model.CallHistory;
using System.Data.SQLite;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Keeps no per-call state beyond the SQL text fields, so coordination between callers goes
    /// entirely through SQLiteDBProvider.Lock and the database itself.
    /// </summary>
    public class SQLiteCallHistoryTable : ICallHistoryTable
    {
        /// <summary>
        /// Touches no database; the tables appear only once Initialize has run.
        /// </summary>
        public SQLiteCallHistoryTable()
        {

        }

        /// <summary>
        /// Creates the detail table and then the group table under the write lock. IF NOT EXISTS in
        /// both statements means a repeated call leaves existing rows untouched. The method returns
        /// true whenever it finishes, so a failure shows up only as an exception from Open or
        /// ExecuteNonQuery. When CreateConnection returns null, nothing is created and true is
        /// still returned.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                // Because the release sits in finally, the write lock is given back even when one
                // of the CREATE statements throws.
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    if (connection != null)
                    {
                        connection.Open();
                        SQLiteCommand command = connection.CreateCommand();
                        command.CommandText = m_strCreateDetailTableCommand;
                        command.ExecuteNonQuery();
                        command.Dispose();
                        command = connection.CreateCommand();
                        command.CommandText = m_strCreateGroupTableCommand;
                        command.ExecuteNonQuery();
                        connection.Close();
                    }
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return true;
        }

        /// <summary>
        /// Returns at most QUERY_ROW_LIMITATION (20) groups, newest LastCallTime first, as ordered
        /// by m_strQueryGroupCommand. A null connection or an empty table gives an empty array. The
        /// group ID is not copied into the result, so later calls that need the row find it again
        /// by name, type and direction through GetGroupIDWithGroupInfo.
        /// </summary>
        public CallHistoryGroupInfo[] GetAllGroupInfos()
        {
            List<CallHistoryGroupInfo> infos = new List<CallHistoryGroupInfo>();
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    if (connection != null)
                    {
                        connection.Open();
                        SQLiteCommand command = connection.CreateCommand();
                        command.CommandText = m_strQueryGroupCommand;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            CallHistoryGroupInfo info = new CallHistoryGroupInfo();
                            // GroupName becomes DisplayName, and GetGroupIDWithGroupInfo later
                            // matches that DisplayName against GroupName, so the two must stay
                            // equal for a group to be found again.
                            info.DisplayName = reader.GetString(reader.GetOrdinal("GroupName"));
                            Int32 nCallType = reader.GetInt32(reader.GetOrdinal("CallType"));
                            // Stored code 0 is H323 and 1 is SIP, the same codes the writers bind;
                            // any other value leaves CallType at whatever the new object holds.
                            switch (nCallType)
                            {
                                case (Int32)0:
                                    info.CallType = CallType.H323;
                                    break;
                                case (Int32)1:
                                    info.CallType = CallType.SIP;
                                    break;
                            }
                            Int32 nCallDirection = reader.GetInt32(reader.GetOrdinal("CallDirection"));
                            // Direction codes are 0 outgoing, 1 incoming, 2 missed incoming and 3
                            // unreachable outgoing; any other value leaves Direction at its
                            // initial value.
                            switch (nCallDirection)
                            {
                                case 0:
                                    info.Direction = CallDirection.OutgoingCall;
                                    break;
                                case 1:
                                    info.Direction = CallDirection.IncomingCall;
                                    break;
                                case 2:
                                    info.Direction = CallDirection.IncomingCallMissed;
                                    break;
                                case 3:
                                    info.Direction = CallDirection.OutgoingCallUnreachable;
                                    break;
                            }
                            Int64 lnLastCallTime = reader.GetInt64(reader.GetOrdinal("LastCallTime"));
                            // LastCallTime was stored as DateTime.Ticks, so new DateTime(ticks)
                            // restores the same instant; the DateTimeKind is not stored and comes
                            // back Unspecified.
                            info.LastCallTime = new DateTime(lnLastCallTime);
                            infos.Add(info);
                        }
                        reader.Close();
                        connection.Close();
                    }
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Returns the 20 most recent calls across all groups, ordered by StartTime descending.
        /// H323URL and GroupID are not read, so those properties keep their initial values in the
        /// results. A null connection gives an empty array.
        /// </summary>
        public CallHistoryDetailInfo[] GetAllDetailInfos()
        {
            List<CallHistoryDetailInfo> infos = new List<CallHistoryDetailInfo>();
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    if (connection != null)
                    {
                        connection.Open();
                        SQLiteCommand command = connection.CreateCommand();
                        command.CommandText = m_strQueryOrderedDetailCommand;
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            CallHistoryDetailInfo info = new CallHistoryDetailInfo();
                            // This is the call's own DisplayName, which may be empty; the fallback
                            // name chosen for grouping lives only in the group row.
                            info.DisplayName = reader.GetString(reader.GetOrdinal("DisplayName"));
                            info.H323E164 = reader.GetString(reader.GetOrdinal("H323E164"));
                            info.H323Alias = reader.GetString(reader.GetOrdinal("H323Alias"));
                            info.SIPURI = reader.GetString(reader.GetOrdinal("SIPURI"));
                            info.IPAddress = reader.GetString(reader.GetOrdinal("IPAddress"));
                            Int32 nCallType = reader.GetInt32(reader.GetOrdinal("CallType"));
                            switch (nCallType)
                            {
                                case (Int32)0:
                                    info.CallType = CallType.H323;
                                    break;
                                case (Int32)1:
                                    info.CallType = CallType.SIP;
                                    break;
                            }
                            info.CallRate = reader.GetInt32(reader.GetOrdinal("CallRate"));
                            Int32 nCallDirection = reader.GetInt32(reader.GetOrdinal("CallDirection"));
                            switch (nCallDirection)
                            {
                                case 0:
                                    info.CallDirection = CallDirection.OutgoingCall;
                                    break;
                                case 1:
                                    info.CallDirection = CallDirection.IncomingCall;
                                    break;
                                case 2:
                                    info.CallDirection = CallDirection.IncomingCallMissed;
                                    break;
                                case 3:
                                    info.CallDirection = CallDirection.OutgoingCallUnreachable;
                                    break;
                            }
                            Int64 lnStartTime = reader.GetInt64(reader.GetOrdinal("StartTime"));
                            info.StartTime = new DateTime(lnStartTime);
                            // Duration is copied back as the raw Int64 that InsertDetailInfo
                            // wrote, with no unit conversion.
                            info.Duration = reader.GetInt64(reader.GetOrdinal("Duration"));
                            infos.Add(info);
                        }
                        reader.Close();
                        connection.Close();
                    }
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Returns every call whose group is among the 20 groups with the newest LastCallTime. The
        /// outer query has neither a LIMIT nor an ORDER BY, so the result can hold more than 20
        /// calls and comes back in whatever order SQLite returns. Here too H323URL is not read.
        /// </summary>
        public CallHistoryDetailInfo[] GetTopGroupDetailInfos()
        {
            List<CallHistoryDetailInfo> infos = new List<CallHistoryDetailInfo>();
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    connection.Open();
                    SQLiteCommand command = connection.CreateCommand();
                    command.CommandText = m_strQueryTopGroupDetailCommand;
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        CallHistoryDetailInfo info = new CallHistoryDetailInfo();
                        info.DisplayName = reader.GetString(reader.GetOrdinal("DisplayName"));
                        info.H323E164 = reader.GetString(reader.GetOrdinal("H323E164"));
                        info.H323Alias = reader.GetString(reader.GetOrdinal("H323Alias"));
                        info.SIPURI = reader.GetString(reader.GetOrdinal("SIPURI"));
                        info.IPAddress = reader.GetString(reader.GetOrdinal("IPAddress"));
                        Int32 nCallType = reader.GetInt32(reader.GetOrdinal("CallType"));
                        switch (nCallType)
                        {
                            case (Int32)0:
                                info.CallType = CallType.H323;
                                break;
                            case (Int32)1:
                                info.CallType = CallType.SIP;
                                break;
                        }
                        info.CallRate = reader.GetInt32(reader.GetOrdinal("CallRate"));
                        Int32 nCallDirection = reader.GetInt32(reader.GetOrdinal("CallDirection"));
                        switch (nCallDirection)
                        {
                            case 0:
                                info.CallDirection = CallDirection.OutgoingCall;
                                break;
                            case 1:
                                info.CallDirection = CallDirection.IncomingCall;
                                break;
                            case 2:
                                info.CallDirection = CallDirection.IncomingCallMissed;
                                break;
                            case 3:
                                info.CallDirection = CallDirection.OutgoingCallUnreachable;
                                break;
                        }
                        Int64 lnStartTime = reader.GetInt64(reader.GetOrdinal("StartTime"));
                        info.StartTime = new DateTime(lnStartTime);
                        info.Duration = reader.GetInt64(reader.GetOrdinal("Duration"));
                        infos.Add(info);
                    }
                    reader.Close();
                    connection.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Returns up to 20 calls of one group, newest StartTime first. It is the only reader that
        /// also fills H323URL. The ID is used as given, with no check, and an ID that no detail row
        /// carries gives an empty array.
        /// </summary>
        public CallHistoryDetailInfo[] GetAllDetailInfosInGroup(Int32 groupID)
        {
            List<CallHistoryDetailInfo> infos = new List<CallHistoryDetailInfo>();
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    if (connection != null)
                    {
                        connection.Open();
                        SQLiteCommand command = connection.CreateCommand();
                        command.CommandText = m_strQueryDetailForGroupCommand;
                        // The group ID is bound as a parameter rather than concatenated into the
                        // SQL text.
                        SQLiteParameter parameter = new SQLiteParameter("@GroupID", System.Data.DbType.Int32);
                        parameter.Value = groupID;
                        command.Parameters.Add(parameter);
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            CallHistoryDetailInfo info = new CallHistoryDetailInfo();
                            info.DisplayName = reader.GetString(reader.GetOrdinal("DisplayName"));
                            info.H323E164 = reader.GetString(reader.GetOrdinal("H323E164"));
                            info.H323Alias = reader.GetString(reader.GetOrdinal("H323Alias"));
                            info.H323URL = reader.GetString(reader.GetOrdinal("H323URL"));
                            info.SIPURI = reader.GetString(reader.GetOrdinal("SIPURI"));
                            info.IPAddress = reader.GetString(reader.GetOrdinal("IPAddress"));
                            Int32 nCallType = reader.GetInt32(reader.GetOrdinal("CallType"));
                            switch (nCallType)
                            {
                                case (Int32)0:
                                    info.CallType = CallType.H323;
                                    break;
                                case (Int32)1:
                                    info.CallType = CallType.SIP;
                                    break;
                            }
                            info.CallRate = reader.GetInt32(reader.GetOrdinal("CallRate"));
                            Int32 nCallDirection = reader.GetInt32(reader.GetOrdinal("CallDirection"));
                            switch (nCallDirection)
                            {
                                case 0:
                                    info.CallDirection = CallDirection.OutgoingCall;
                                    break;
                                case 1:
                                    info.CallDirection = CallDirection.IncomingCall;
                                    break;
                                case 2:
                                    info.CallDirection = CallDirection.IncomingCallMissed;
                                    break;
                                case 3:
                                    info.CallDirection = CallDirection.OutgoingCallUnreachable;
                                    break;
                            }
                            Int64 lnStartTime = reader.GetInt64(reader.GetOrdinal("StartTime"));
                            info.StartTime = new DateTime(lnStartTime);
                            info.Duration = reader.GetInt64(reader.GetOrdinal("Duration"));
                            infos.Add(info);
                        }
                        reader.Close();
                        connection.Close();
                    }
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Resolves the group ID from the name, type and direction in groupInfo and then hands it
        /// to the ID overload, which takes the read lock again while this method already holds it.
        /// LastCallTime in groupInfo plays no part in the lookup. When no group matches, -1 is
        /// passed on.
        /// </summary>
        public CallHistoryDetailInfo[] GetAllDetailInfosInGroup(CallHistoryGroupInfo groupInfo)
        {
            List<CallHistoryDetailInfo> infos = new List<CallHistoryDetailInfo>();
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                Int32 nGroupID = GetGroupIDWithGroupInfo(groupInfo);
                infos.AddRange(GetAllDetailInfosInGroup(nGroupID));
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Returns 0 for a null group without touching the lock or the database. Otherwise it
        /// counts the group's calls, capped at 20, so the number matches how many rows
        /// GetAllDetailInfosInGroup returns for the same group.
        /// </summary>
        public int CountOfDetailInfosInGroup(CallHistoryGroupInfo groupInfo)
        {
            if (groupInfo == null)
                return 0;

            Int32 nCount = 0;
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                Int32 nGroupID = GetGroupIDWithGroupInfo(groupInfo);
                nCount = CountOfDetailInfosInGroup(nGroupID);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return nCount;
        }

        /// <summary>
        /// Reports whether a call with the same DisplayName, call type code, direction code and
        /// StartTime ticks is already stored; fields such as Duration or IPAddress are not
        /// compared. The match uses the call's own DisplayName, not the fallback name used for
        /// groups.
        /// </summary>
        public bool IsDetailInfoExist(CallHistoryDetailInfo info)
        {
            Boolean isExist = false;
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strQuerySpecificDetailCommand;
                command.Parameters.Add(new SQLiteParameter("@DisplayName", info.DisplayName));
                SQLiteParameter parameter = new SQLiteParameter("@CallType", System.Data.DbType.UInt32);

                switch (info.CallType)
                {
                    case CallType.H323:
                        parameter.Value = 0;
                        break;
                    case CallType.SIP:
                        parameter.Value = 1;
                        break;
                }

                command.Parameters.Add(parameter);
                parameter = new SQLiteParameter("@CallDirection", System.Data.DbType.UInt32);

                switch (info.CallDirection)
                {
                    case CallDirection.OutgoingCall:
                        parameter.Value = 0;
                        break;
                    case CallDirection.IncomingCall:
                        parameter.Value = 1;
                        break;
                    case CallDirection.IncomingCallMissed:
                        parameter.Value = 2;
                        break;
                    case CallDirection.OutgoingCallUnreachable:
                        parameter.Value = 3;
                        break;
                }
                command.Parameters.Add(parameter);
                parameter = new SQLiteParameter("@StartTime", System.Data.DbType.Int64);
                // StartTime is matched as exact ticks, so two calls one tick apart count as
                // different rows.
                parameter.Value = info.StartTime.Ticks;
                command.Parameters.Add(parameter);

                SQLiteDataReader reader = command.ExecuteReader();
                // Any returned row sets the flag, and the loop only drains the reader, so one
                // matching row and several give the same answer.
                while (reader.Read())
                {
                    isExist = true;
                }
                reader.Close();
                connection.Close();
            }
            return isExist;
        }

        /// <summary>
        /// Tells whether the call in info is newer than the LastCallTime of the group it belongs
        /// to. If no group matches, the time stays at DateTime.MinValue.Ticks (0), so any StartTime
        /// after that returns true. For example, a stored LastCallTime of 500 ticks and a StartTime
        /// of 700 ticks give true, while equal ticks give false.
        /// </summary>
        public bool NeedUpdateGroupInfo(CallHistoryDetailInfo info)
        {
            Boolean isNeed = false;
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strQuerySpecificGroupCommand;
                String strDisplayName = String.Empty;
                // This is the same fallback as GetGroupIDWithDetailInfo, so both find the same
                // row. For H323 the order is DisplayName, then H323Alias, then H323E164, then
                // IPAddress, so an empty DisplayName with alias room1 yields room1. The tests
                // compare against String.Empty, so a null field counts as set and is the one
                // chosen.
                switch (info.CallType)
                {
                    case CallType.H323:
                        if (info.DisplayName != String.Empty)
                        {
                            strDisplayName = info.DisplayName;
                        }
                        else if (info.H323Alias != String.Empty)
                        {
                            strDisplayName = info.H323Alias;
                        }
                        else if (info.H323E164 != String.Empty)
                        {
                            strDisplayName = info.H323E164;
                        }
                        else
                        {
                            strDisplayName = info.IPAddress;
                        }
                        break;
                    case CallType.SIP:
                        if (info.DisplayName != String.Empty)
                        {
                            strDisplayName = info.DisplayName;
                        }
                        else if (info.SIPURI != String.Empty)
                        {
                            strDisplayName = info.SIPURI;
                        }
                        else
                        {
                            strDisplayName = info.IPAddress;
                        }
                        break;
                }
                command.Parameters.Add(new SQLiteParameter("@DisplayName", strDisplayName));
                // The codes bound here must match the ones AddGroup stored, or the lookup finds no
                // group and the method answers as if none existed.
                SQLiteParameter parameter = new SQLiteParameter("@CallType", System.Data.DbType.UInt32);

                switch (info.CallType)
                {
                    case CallType.H323:
                        parameter.Value = 0;
                        break;
                    case CallType.SIP:
                        parameter.Value = 1;
                        break;
                }

                command.Parameters.Add(parameter);
                parameter = new SQLiteParameter("@CallDirection", System.Data.DbType.UInt32);

                switch (info.CallDirection)
                {
                    case CallDirection.OutgoingCall:
                        parameter.Value = 0;
                        break;
                    case CallDirection.IncomingCall:
                        parameter.Value = 1;
                        break;
                    case CallDirection.IncomingCallMissed:
                        parameter.Value = 2;
                        break;
                    case CallDirection.OutgoingCallUnreachable:
                        parameter.Value = 3;
                        break;
                }
                command.Parameters.Add(parameter);

                SQLiteDataReader reader = command.ExecuteReader();
                Int64 lnLastCallTime = DateTime.MinValue.Ticks;
                // When several group rows match, the last one read decides the time that is
                // compared.
                while (reader.Read())
                {
                    CallHistoryGroupInfo groupInfo = new CallHistoryGroupInfo();
                    lnLastCallTime = reader.GetInt64(reader.GetOrdinal("LastCallTime"));
                }
                if (lnLastCallTime < info.StartTime.Ticks)
                {
                    isNeed = true;
                }
                reader.Close();
                connection.Close();
            }
            return isNeed;
        }

        /// <summary>
        /// Adds one call row under the write lock. GroupID comes from GetGroupIDWithDetailInfo,
        /// which first creates the group when none matches and gives it this call's StartTime as
        /// LastCallTime. An existing group's LastCallTime is left alone here; UpdateGroupInfo
        /// changes it. No duplicate check runs, since IsDetailInfoExist is the separate test for
        /// that. The method always returns 0, and the affected row count goes only to the debug
        /// log.
        /// </summary>
        public int InsertDetailInfo(CallHistoryDetailInfo info)
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    connection.Open();
                    SQLiteCommand command = connection.CreateCommand();
                    command.CommandText = m_strInsertDetailCommand;
                    SQLiteParameter parameter = new SQLiteParameter("@GroupID", System.Data.DbType.UInt32);
                    // The group lookup, and any group insert, opens its own connections while this
                    // one is open; those helpers take no lock, so they run under the write lock
                    // already held here.
                    parameter.Value = GetGroupIDWithDetailInfo(info);
                    command.Parameters.Add(parameter);
                    command.Parameters.Add(new SQLiteParameter("@DisplayName", info.DisplayName));
                    command.Parameters.Add(new SQLiteParameter("@H323E164", info.H323E164));
                    command.Parameters.Add(new SQLiteParameter("@H323Alias", info.H323Alias));
                    command.Parameters.Add(new SQLiteParameter("@H323URL", info.H323URL));
                    command.Parameters.Add(new SQLiteParameter("@SIPURI", info.SIPURI));
                    command.Parameters.Add(new SQLiteParameter("@IPAddress", info.IPAddress));
                    parameter = new SQLiteParameter("@CallType", System.Data.DbType.UInt32);

                    switch (info.CallType)
                    {
                        case CallType.H323:
                            parameter.Value = 0;
                            break;
                        case CallType.SIP:
                            parameter.Value = 1;
                            break;
                    }

                    command.Parameters.Add(parameter);
                    parameter = new SQLiteParameter("@CallRate", System.Data.DbType.UInt32);
                    parameter.Value = info.CallRate;
                    command.Parameters.Add(parameter);
                    parameter = new SQLiteParameter("@callDirection", System.Data.DbType.UInt32);

                    switch (info.CallDirection)
                    {
                        case CallDirection.OutgoingCall:
                            parameter.Value = 0;
                            break;
                        case CallDirection.IncomingCall:
                            parameter.Value = 1;
                            break;
                        case CallDirection.IncomingCallMissed:
                            parameter.Value = 2;
                            break;
                        case CallDirection.OutgoingCallUnreachable:
                            parameter.Value = 3;
                            break;
                    }

                    command.Parameters.Add(parameter);
                    parameter = new SQLiteParameter("@StartTime", System.Data.DbType.Int64);
                    // Stored as ticks so that IsDetailInfoExist and NeedUpdateGroupInfo can
                    // compare plain integers.
                    parameter.Value = info.StartTime.Ticks;
                    command.Parameters.Add(parameter);
                    parameter = new SQLiteParameter("@Duration", System.Data.DbType.Int64);
                    parameter.Value = info.Duration;
                    command.Parameters.Add(parameter);
                    Int32 count = command.ExecuteNonQuery();
                    connection.Close();
                    LogManager.Debug("CallHistoryTable inserted {0} rows", count);
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return 0;
        }

        /// <summary>
        /// Sets the group's LastCallTime to this call's StartTime without comparing the two;
        /// NeedUpdateGroupInfo is the test for whether the new time is later. A group that does not
        /// exist yet is created first by GetGroupIDWithDetailInfo, with the same time. The method
        /// returns 0 whatever the row count.
        /// </summary>
        public int UpdateGroupInfo(CallHistoryDetailInfo info)
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    connection.Open();
                    SQLiteCommand command = connection.CreateCommand();
                    command.CommandText = m_strUpdateGroupCommand;
                    SQLiteParameter parameter = new SQLiteParameter("@LastCallTime", System.Data.DbType.Int64);
                    parameter.Value = info.StartTime.Ticks;
                    command.Parameters.Add(parameter);
                    parameter = new SQLiteParameter("@GroupID", System.Data.DbType.UInt32);
                    parameter.Value = GetGroupIDWithDetailInfo(info);
                    command.Parameters.Add(parameter);
                    Int32 count = command.ExecuteNonQuery();
                    connection.Close();
                    LogManager.Debug("CallHistoryGroupTable update {0} rows", count);
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return 0;
        }

        /// <summary>
        /// Removes every call row that carries the group ID. It takes no lock and is called only
        /// from DeleteGroupInfo(CallHistoryGroupInfo), which holds the write lock.
        /// </summary>
        private int DeleteDetailInfosInGroup(Int32 groupID)
        {
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strDeleteDetailForGroupCommand;
                SQLiteParameter parameter = new SQLiteParameter("@ID", System.Data.DbType.Int32);
                parameter.Value = groupID;
                command.Parameters.Add(parameter);
                Int32 count = command.ExecuteNonQuery();
                connection.Close();
                LogManager.Debug("CallHistoryTable delete {0} rows", count);
            }
            return 0;
        }

        /// <summary>
        /// Removes the group row itself. It is called only from the public overload, under that
        /// overload's write lock, after the group's calls are gone.
        /// </summary>
        private int DeleteGroupInfo(Int32 groupID)
        {
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strDeleteGroupCommand;
                SQLiteParameter parameter = new SQLiteParameter("@ID", System.Data.DbType.Int32);
                parameter.Value = groupID;
                command.Parameters.Add(parameter);
                Int32 count = command.ExecuteNonQuery();
                connection.Close();
                LogManager.Debug("CallHistoryTable delete {0} rows", count);
            }
            return 0;
        }

        /// <summary>
        /// Looks the group up by name, type and direction, then deletes its calls before its row,
        /// so a failure between the two steps leaves an empty group rather than calls that point at
        /// a removed ID. If no group matches, both deletes run with -1. The method returns 0 in
        /// every case.
        /// </summary>
        public int DeleteGroupInfo(CallHistoryGroupInfo info)
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                Int32 nGroupID = GetGroupIDWithGroupInfo(info);
                DeleteDetailInfosInGroup(nGroupID);
                DeleteGroupInfo(nGroupID);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return 0;
        }

        /// <summary>
        /// Deletes all call rows. It takes no lock and is called only from ClearHistory.
        /// </summary>
        private Int32 ClearDetailHistory()
        {
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strClearDetailCommand;
                Int32 count = command.ExecuteNonQuery();
                connection.Close();
                LogManager.Debug("CallHistoryTable delete {0} rows", count);
            }
            return 0;
        }

        /// <summary>
        /// Deletes all group rows. It takes no lock and is called only from ClearHistory, after the
        /// calls are gone.
        /// </summary>
        private Int32 ClearGroupHistory()
        {
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strClearGroupCommand;
                Int32 count = command.ExecuteNonQuery();
                connection.Close();
                LogManager.Debug("CallHistoryTable delete {0} rows", count);
            }
            return 0;
        }

        /// <summary>
        /// Empties both tables under a single write lock, calls first and groups second, the same
        /// order DeleteGroupInfo uses. The method returns 0.
        /// </summary>
        public int ClearHistory()
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                ClearDetailHistory();
                ClearGroupHistory();
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return 0;
        }

        private int DeleteDetailInfo(CallHistoryDetailInfo info)
        {
            throw new Exception("Not Implemented");
        }

        /// <summary>
        /// Finds a group's ID by GroupName, CallType code and CallDirection code. It returns -1
        /// when no row matches and the last row read when several do. It takes no lock, and each of
        /// its callers runs under SQLiteDBProvider.Lock.
        /// </summary>
        private Int32 GetGroupIDWithGroupInfo(CallHistoryGroupInfo groupInfo)
        {
            Int32 nGroupID = -1;
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strQuerySpecificGroupCommand;
                command.Parameters.Add(new SQLiteParameter("@DisplayName", groupInfo.DisplayName));
                SQLiteParameter parameter = new SQLiteParameter("@CallType", System.Data.DbType.UInt32);
                switch (groupInfo.CallType)
                {
                    case CallType.H323:
                        parameter.Value = 0;
                        break;
                    case CallType.SIP:
                        parameter.Value = 1;
                        break;
                }
                command.Parameters.Add(parameter);
                parameter = new SQLiteParameter("@callDirection", System.Data.DbType.UInt32);
                switch (groupInfo.Direction)
                {
                    case CallDirection.OutgoingCall:
                        parameter.Value = 0;
                        break;
                    case CallDirection.IncomingCall:
                        parameter.Value = 1;
                        break;
                    case CallDirection.IncomingCallMissed:
                        parameter.Value = 2;
                        break;
                    case CallDirection.OutgoingCallUnreachable:
                        parameter.Value = 3;
                        break;
                }
                command.Parameters.Add(parameter);
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    CallHistoryGroupInfo info = new CallHistoryGroupInfo();
                    // ID is the INTEGER PRIMARY KEY that SQLite assigned when AddGroup inserted
                    // the row.
                    nGroupID = reader.GetInt32(reader.GetOrdinal("ID"));
                }
                reader.Close();
                connection.Close();
            }
            return nGroupID;
        }

        /// <summary>
        /// Builds the group key for a call and returns that group's ID, inserting a new group
        /// through AddGroup when the lookup gives -1. The new group takes the call's StartTime as
        /// its LastCallTime. For example, a SIP call with empty DisplayName and empty SIPURI is
        /// grouped under its IPAddress, and a later SIP call in the same direction from that
        /// address reuses the ID.
        /// </summary>
        private Int32 GetGroupIDWithDetailInfo(CallHistoryDetailInfo detailInfo)
        {
            CallHistoryGroupInfo groupInfo = new CallHistoryGroupInfo();
            groupInfo.CallType = detailInfo.CallType;
            groupInfo.Direction = detailInfo.CallDirection;
            switch (detailInfo.CallType)
            {
                case CallType.H323:
                    if (detailInfo.DisplayName != String.Empty)
                    {
                        groupInfo.DisplayName = detailInfo.DisplayName;
                    }
                    else if (detailInfo.H323Alias != String.Empty)
                    {
                        groupInfo.DisplayName = detailInfo.H323Alias;
                    }
                    else if (detailInfo.H323E164 != String.Empty)
                    {
                        groupInfo.DisplayName = detailInfo.H323E164;
                    }
                    else
                    {
                        groupInfo.DisplayName = detailInfo.IPAddress;
                    }
                    break;
                case CallType.SIP:
                    if (detailInfo.DisplayName != String.Empty)
                    {
                        groupInfo.DisplayName = detailInfo.DisplayName;
                    }
                    else if (detailInfo.SIPURI != String.Empty)
                    {
                        groupInfo.DisplayName = detailInfo.SIPURI;
                    }
                    else
                    {
                        groupInfo.DisplayName = detailInfo.IPAddress;
                    }
                    break;
            }
            groupInfo.LastCallTime = detailInfo.StartTime;
            Int32 nGroupID = GetGroupIDWithGroupInfo(groupInfo);
            if (nGroupID == -1)
            {
                nGroupID = AddGroup(groupInfo);
            }
            return nGroupID;
        }

        /// <summary>
        /// Runs COUNT(*) for the group and caps the answer at QUERY_ROW_LIMITATION, so 35 stored
        /// calls give 20 and 7 give 7. It takes no lock; the public overload holds the read lock.
        /// </summary>
        private Int32 CountOfDetailInfosInGroup(Int32 groupID)
        {
            Int32 nCount = 0;
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strCountOfGroupDetailCommand;
                SQLiteParameter parameter = new SQLiteParameter("@GroupID", System.Data.DbType.Int32);
                parameter.Value = groupID;
                command.Parameters.Add(parameter);
                // Convert.ToInt32 turns the 64-bit integer that SQLite returns for COUNT(*) into
                // an int.
                nCount = Convert.ToInt32(command.ExecuteScalar());
                if (nCount >= QUERY_ROW_LIMITATION) nCount = QUERY_ROW_LIMITATION;
                connection.Close();
            }
            return nCount;
        }

        /// <summary>
        /// Inserts a group row and then reads its ID back with GetGroupIDWithGroupInfo rather than
        /// from the insert, so it returns the last match for the same name, type and direction. It
        /// is called only from GetGroupIDWithDetailInfo, after a lookup returned -1.
        /// </summary>
        private Int32 AddGroup(CallHistoryGroupInfo info)
        {
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = m_strInsertGroupCommand;
                command.Parameters.Add(new SQLiteParameter("@GroupName", info.DisplayName));
                SQLiteParameter parameter = new SQLiteParameter("@CallType", System.Data.DbType.UInt32);

                switch (info.CallType)
                {
                    case CallType.H323:
                        parameter.Value = 0;
                        break;
                    case CallType.SIP:
                        parameter.Value = 1;
                        break;
                }
                command.Parameters.Add(parameter);
                parameter = new SQLiteParameter("@callDirection", System.Data.DbType.UInt32);

                switch (info.Direction)
                {
                    case CallDirection.OutgoingCall:
                        parameter.Value = 0;
                        break;
                    case CallDirection.IncomingCall:
                        parameter.Value = 1;
                        break;
                    case CallDirection.IncomingCallMissed:
                        parameter.Value = 2;
                        break;
                    case CallDirection.OutgoingCallUnreachable:
                        parameter.Value = 3;
                        break;
                }
                command.Parameters.Add(parameter);
                parameter = new SQLiteParameter("@LastCallTime", System.Data.DbType.Int64);
                parameter.Value = info.LastCallTime.Ticks;
                command.Parameters.Add(parameter);
                Int32 count = command.ExecuteNonQuery();
                connection.Close();
                LogManager.Debug("CallHistoryTable inserted {0} rows", count);
            }
            return GetGroupIDWithGroupInfo(info);
        }
        
        /// <summary>
        /// Caps every limited query and the group count. It is concatenated into the SQL strings
        /// when they are built, so changing it changes the LIMIT clauses and the count cap
        /// together.
        /// </summary>
        private const Int32 QUERY_ROW_LIMITATION = 20;

        /// <summary>
        /// Nothing in the schema makes GroupName, CallType and CallDirection unique; the lookup
        /// before insert in GetGroupIDWithDetailInfo keeps one row per key. ID is INTEGER PRIMARY
        /// KEY, so SQLite assigns it when AddGroup leaves it out.
        /// </summary>
        private String m_strCreateGroupTableCommand =
            @"CREATE TABLE IF NOT EXISTS CallHistoryGroupTable (
               ID INTEGER PRIMARY KEY,GroupName TEXT NOT NULL,CallType INTEGER  NOT NULL, 
               CallDirection INTEGER NOT NULL,LastCallTime INTEGER NOT NULL ) ";

        /// <summary>
        /// GroupID holds a group row's ID but is declared without a foreign key, so removing a
        /// group depends on DeleteGroupInfo deleting its calls first.
        /// </summary>
        private String m_strCreateDetailTableCommand =
            @"CREATE TABLE IF NOT EXISTS CallHistoryDetailTable (
               ID INTEGER PRIMARY KEY,GroupID INTEGER NOT NULL,DisplayName TEXT NOT NULL,H323E164 TEXT  NOT NULL, 
               H323Alias TEXT NOT NULL,H323URL TEXT NOT NULL,SIPURI TEXT NOT NULL,IPAddress TEXT NOT NULL,
               CallType INTEGER NOT NULL,CallRate INTEGER NOT NULL,CallDirection INTEGER NOT NULL, 
               StartTime INTEGER NOT NULL,Duration INTEGER NOT NULL ) ";

        private String m_strQueryGroupCommand = "SELECT * FROM CallHistoryGroupTable ORDER BY LastCallTime DESC LIMIT " +
            QUERY_ROW_LIMITATION;

        /// <summary>
        /// This is the key lookup shared by NeedUpdateGroupInfo and GetGroupIDWithGroupInfo. The
        /// bound type and direction must use the same codes the writers store.
        /// </summary>
        private String m_strQuerySpecificGroupCommand =
            @"SELECT * FROM CallHistoryGroupTable WHERE   GroupName = @DisplayName AND 
                                                CallType = @CallType AND CallDirection = @CallDirection";

        private String m_strQueryDetailCommand = "SELECT * FROM CallHistoryDetailTable";

        private String m_strQueryTopGroupDetailCommand = "SELECT * FROM CallHistoryDetailTable WHERE GroupID in " +
            "(SELECT ID FROM CallHistoryGroupTable ORDER BY LastCallTime DESC LIMIT " + QUERY_ROW_LIMITATION + " )";

        private String m_strQueryOrderedDetailCommand = "SELECT * FROM CallHistoryDetailTable ORDER BY StartTime DESC LIMIT "
             + QUERY_ROW_LIMITATION;

        /// <summary>
        /// This is the query behind GetAllDetailInfosInGroup; its LIMIT matches the cap in
        /// CountOfDetailInfosInGroup.
        /// </summary>
        private String m_strQueryDetailForGroupCommand = "SELECT * FROM CallHistoryDetailTable WHERE GroupID = @GroupID "
            + "ORDER BY StartTime DESC LIMIT " + QUERY_ROW_LIMITATION;

        private String m_strInsertGroupCommand =
            @"INSERT INTO CallHistoryGroupTable (
               GroupName, CallType, CallDirection, LastCallTime
               ) VALUES (
               @GroupName, @CallType, @CallDirection, @LastCallTime )";

        private String m_strQuerySpecificDetailCommand =
            @"SELECT * FROM CallHistoryDetailTable WHERE DisplayName = @DisplayName AND CallType = @CallType AND CallDirection = @CallDirection AND StartTime = @StartTime";

        private String m_strInsertDetailCommand =
            @"INSERT INTO CallHistoryDetailTable (
               GroupID,DisplayName, H323E164, H323Alias, H323URL, SIPURI, IPAddress,
               CallType, CallRate,CallDirection, StartTime, Duration
               ) VALUES (
               @GroupID,@DisplayName, @H323E164, @H323Alias, @H323URL, @SIPURI, @IPAddress,
               @CallType, @CallRate,@CallDirection, @StartTime, @Duration)";

        /// <summary>
        /// Overwrites LastCallTime for one group ID unconditionally.
        /// </summary>
        private String m_strUpdateGroupCommand = 
            @"UPDATE CallHistoryGroupTable SET LastCallTime=@LastCallTime WHERE ID=@GroupID";

        private String m_strDeleteGroupCommand = "DELETE FROM CallHistoryGroupTable WHERE ID = @ID";

        /// <summary>
        /// Matches calls by GroupID, not by their own ID, so one execution can remove many rows.
        /// </summary>
        private String m_strDeleteDetailForGroupCommand = "DELETE FROM CallHistoryDetailTable WHERE GroupID = @ID";

        private String m_strClearGroupCommand = "DELETE FROM CallHistoryGroupTable";

        private String m_strClearDetailCommand = "DELETE FROM CallHistoryDetailTable";

        /// <summary>
        /// COUNT(*) returns a single row, so the ORDER BY does not change the result.
        /// </summary>
        private String m_strCountOfGroupDetailCommand = "SELECT COUNT(*) FROM CallHistoryDetailTable WHERE GroupID = @GroupID "
            + "ORDER BY StartTime";
    }
}
