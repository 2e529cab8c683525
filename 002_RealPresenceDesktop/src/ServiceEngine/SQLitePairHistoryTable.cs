/*
 * Persists pairing history, meaning location and endpoint pairs with the time of the last pairing,
 * in one SQLite table. It uses connections from SQLiteDBProvider and its shared reader/writer
 * lock. Initialize creates the table, and GetRecentPairList reads every row, newest first.
 * UpdatePairInfo and DeletePairInfo first find a row by LocationID plus EpID, then insert, update
 * or delete while holding a single write lock. The private AddPairInfo and GetPairIDWithPairInfo
 * take no lock of their own and run only inside those callers' locks. Times are stored as
 * DateTime.Ticks in an INTEGER column, and all values travel as named parameters.
 */
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// The SQL text in the fields below is built once per instance from the column-name constants,
    /// with each column's name reused after "@" as its parameter name.
    /// </summary>
    public class SQLitePairHistoryTable : IPairHistoryTable
    {
        // DB Table command templates
        // Create Table
        private string m_strCreatePairHistoryTableCommand =
           string.Format(
               @"CREATE TABLE IF NOT EXISTS {0} (
                {1} INTEGER PRIMARY KEY,
                {2} TEXT NOT NULL, 
                {3} TEXT, 
                {4} TEXT NOT NULL, 
                {5} TEXT,
                {6} TEXT,
                {7} TEXT,
                {8} INTEGER) ",
           PairHistoryTableColumnName.TABLE_NAME,
           PairHistoryTableColumnName.ID,
           PairHistoryTableColumnName.LOCATION_ID,
           PairHistoryTableColumnName.LOCATION_NAME,
           PairHistoryTableColumnName.EP_ID,
           PairHistoryTableColumnName.EP_IP,
           PairHistoryTableColumnName.EP_TYPE, 
           PairHistoryTableColumnName.EP_NAME,
           PairHistoryTableColumnName.LAST_PAIR_TIME
           );

        // Query Pair List
        private string m_strQueryPairInfoCommand =
            string.Format(
                @"SELECT * FROM {0} ORDER BY {1} DESC",
                PairHistoryTableColumnName.TABLE_NAME,
                PairHistoryTableColumnName.LAST_PAIR_TIME);

        // Insert Pair Info
        private string m_strInsertPairInfoCommand =
            string.Format(
                @"INSERT INTO {0} (
                {1}, {2}, {3}, {4}, {5}, {6}, {7}
                ) VALUES (
                @{1}, @{2}, @{3}, @{4}, @{5}, @{6}, @{7})",
                PairHistoryTableColumnName.TABLE_NAME,
                PairHistoryTableColumnName.LOCATION_ID,
                PairHistoryTableColumnName.LOCATION_NAME,
                PairHistoryTableColumnName.EP_ID,
                PairHistoryTableColumnName.EP_IP,
                PairHistoryTableColumnName.EP_TYPE,
                PairHistoryTableColumnName.EP_NAME,
                PairHistoryTableColumnName.LAST_PAIR_TIME);

        // Query Specific Pair Info
        private string m_strQuerySpecificPairCommand =
            string.Format(@"SELECT * FROM {0} WHERE {1} = @{1} AND 
                                                {2} = @{2}",
                                                PairHistoryTableColumnName.TABLE_NAME,
                                                PairHistoryTableColumnName.LOCATION_ID,
                                                PairHistoryTableColumnName.EP_ID);

        // Update Pair Info
        private string m_strUpdatePairInfoCommand =
            string.Format(
                @"UPDATE {0} SET 
                                            {1}=@{1}, 
                                            {2}=@{2}, 
                                            {3}=@{3},
                                            {4}=@{4},
                                            {5}=@{5},
                                            {6}=@{6},
                                            {7}=@{7}
                                            WHERE {8}=@{8}",
                                            PairHistoryTableColumnName.TABLE_NAME,
                                            PairHistoryTableColumnName.LOCATION_ID,
                                            PairHistoryTableColumnName.LOCATION_NAME,
                                            PairHistoryTableColumnName.EP_ID,
                                            PairHistoryTableColumnName.EP_IP,
                                            PairHistoryTableColumnName.EP_TYPE,
                                            PairHistoryTableColumnName.EP_NAME,
                                            PairHistoryTableColumnName.LAST_PAIR_TIME,
                                            PairHistoryTableColumnName.ID);
        // Delete Pair Info
        private string m_strDeletePairInfoCommand =
            string.Format(
                @"DELETE FROM {0} WHERE {1} = @{1}",
                PairHistoryTableColumnName.TABLE_NAME,
                PairHistoryTableColumnName.ID);
        
        public SQLitePairHistoryTable()
        {
        }

        /// <summary>
        /// Create PairHistoryTable table if it does not exit
        /// </summary>
        public bool Initialize()
        {
            // The finally block releases the write lock even if opening the connection or running
            // CREATE throws; such an exception then propagates, so true is returned only after the
            // statement has run.
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand command = conn.CreateCommand();
                    command.CommandText = m_strCreatePairHistoryTableCommand;
                    // Because of IF NOT EXISTS, calling Initialize again leaves an existing table
                    // and its rows untouched.
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Query Pair list
        /// </summary>
        /// <returns>Pair list</returns>
        public List<PairHistoryInfo> GetRecentPairList()
        {
            List<PairHistoryInfo> returnValue = new List<PairHistoryInfo>();
            try
            {
                // A read lock, unlike the write lock taken by the other methods, lets several list
                // queries run at once.
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand command = conn.CreateCommand();
                    // Ticks grow with time, so ordering the stored tick values in descending order
                    // puts the most recent pairing first.
                    command.CommandText = m_strQueryPairInfoCommand;

                    SQLiteDataReader reader = command.ExecuteReader();
                    // LocationName, EpIP, EpType and EpName may be NULL, as the schema allows,
                    // and are read back as null strings.
                    while (reader.Read())
                    {
                        // create all value for pair info
                        string strLocationID = reader.GetString(reader.GetOrdinal(PairHistoryTableColumnName.LOCATION_ID));
                        string strLocationName = reader[PairHistoryTableColumnName.LOCATION_NAME] as string;
                        // EpID, like LocationID, is declared NOT NULL and is read with GetString,
                        // which throws on a NULL value; the nullable columns use "as string"
                        // instead.
                        string strEpID = reader.GetString(reader.GetOrdinal(PairHistoryTableColumnName.EP_ID));
                        string strEpIP = reader[PairHistoryTableColumnName.EP_IP] as string;
                        string strEpType = reader[PairHistoryTableColumnName.EP_TYPE] as string;
                        string strEpName = reader[PairHistoryTableColumnName.EP_NAME] as string;
                        // Only ticks are stored, so the DateTime rebuilt here always has Kind
                        // Unspecified, whatever Kind was saved.
                        DateTime LastPairTime = new DateTime(reader.GetInt64(reader.GetOrdinal(PairHistoryTableColumnName.LAST_PAIR_TIME)));


                        PairHistoryInfo pairInfo = new PairHistoryInfo(strLocationID, strLocationName, strEpID, strEpIP, strEpType, strEpName, LastPairTime);
                        returnValue.Add(pairInfo);
                    }
                    // Closing the reader before the connection is the required order; the using
                    // block would dispose the connection in any case.
                    reader.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }

            return returnValue;
        }

        /// <summary>
        /// Update Pair Info Function
        /// </summary>
        /// <param name="info">pair info</param>
        /// <returns>0: success, other value: failure</returns>
        public int UpdatePairInfo(PairHistoryInfo info)
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                // The lookup and the insert or update that follows run under the same write
                // lock, so no other writer can add the same pair in between.
                int PairID = GetPairIDWithPairInfo(info);
                // -1 is the lookup's value for "no row with this LocationID and EpID".
                if(-1 == PairID)
                {
                    // The insert runs under the write lock taken before the lookup.
                    AddPairInfo(info);
                }
                else
                {
                    using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                    {
                        conn.Open();
                        SQLiteCommand command = conn.CreateCommand();
                        // The UPDATE rewrites every column, including LocationID and EpID, with
                        // the values that were just matched, so the row keeps its key pair while
                        // the name, IP, type and time are replaced.
                        command.CommandText = m_strUpdatePairInfoCommand;

                        // Build the Parameters.
                        command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.LOCATION_ID), info.LocationID));
                        command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.LOCATION_NAME), info.LocationName));
                        command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_ID), info.EpID));
                        command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_IP), info.EpIP));
                        command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_TYPE), info.EpType));
                        command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_NAME), info.EpName));
                        // The time is bound as an Int64 tick count so that it matches the INTEGER
                        // column and the way GetRecentPairList reads it back.
                        SQLiteParameter pr_last_pair_time = new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.LAST_PAIR_TIME), DbType.Int64);
                        pr_last_pair_time.Value = info.LastPairTime.Ticks;
                        command.Parameters.Add(pr_last_pair_time);
                        // The row is targeted by the ID found in the lookup, so only that one row
                        // is changed.
                        SQLiteParameter pr_id = new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.ID), DbType.UInt32);
                        pr_id.Value = PairID;
                        command.Parameters.Add(pr_id);

                        int num_insert = command.ExecuteNonQuery();

                        conn.Close();
                        LogManager.Debug("PairHistoryTable update {0} rows", num_insert);
                    }
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            // Every path that completes returns 0; a database error leaves as an exception once
            // the finally block has released the lock.
            return 0;
        }

        /// <summary>
        /// Delete Pair Info Function
        /// </summary>
        /// <param name="info">pair info</param>
        public void DeletePairInfo(PairHistoryInfo info)
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                int PairID = GetPairIDWithPairInfo(info);
                // If no row matches, nothing is deleted and the method simply returns.
                if(-1 != PairID)
                {
                    using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                    {
                        conn.Open();
                        SQLiteCommand command = conn.CreateCommand();
                        command.CommandText = m_strDeletePairInfoCommand;
                        // Deleting by ID removes only the row the lookup returned.
                        command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.ID), PairID));
                        command.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }
            finally
            {
                // The write lock taken before the lookup is released on every path.
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
        }

        /// <summary>
        /// Add Pair info to PairHistoryTable
        /// </summary>
        /// <param name="info">Pair info</param>
        private int AddPairInfo(PairHistoryInfo info)
        {
            // Takes no lock itself; its one caller, UpdatePairInfo, already holds the write lock.
            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                conn.Open();
                SQLiteCommand command = conn.CreateCommand();
                command.CommandText = m_strInsertPairInfoCommand;

                // Build the Parameters.
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.LOCATION_ID), info.LocationID));
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.LOCATION_NAME), info.LocationName));
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_ID), info.EpID));
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_IP), info.EpIP));
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_TYPE), info.EpType));
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_NAME), info.EpName));
                SQLiteParameter pr_last_pair_time = new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.LAST_PAIR_TIME), DbType.Int64);
                pr_last_pair_time.Value = info.LastPairTime.Ticks;
                command.Parameters.Add(pr_last_pair_time);

                int num_insert = command.ExecuteNonQuery();
                conn.Close();
                LogManager.Debug("PairHistoryTable inserted {0} rows", num_insert);
            }
            // Runs the pair lookup again on a new connection to return the ID SQLite assigned to
            // the new row.
            return GetPairIDWithPairInfo(info);
        }

        private int GetPairIDWithPairInfo(PairHistoryInfo info)
        {
            // Stays -1 when the query returns no rows.
            int nPairID = -1;

            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                conn.Open();
                SQLiteCommand command = conn.CreateCommand();
                command.CommandText = m_strQuerySpecificPairCommand;
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.LOCATION_ID), info.LocationID));
                command.Parameters.Add(new SQLiteParameter(string.Format("@{0}", PairHistoryTableColumnName.EP_ID), info.EpID));

                // No lock is taken here; both callers hold the write lock for the whole lookup.
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // create all value for pair info
                    nPairID = reader.GetInt32(reader.GetOrdinal(PairHistoryTableColumnName.ID));
                }
                reader.Close();
                conn.Close();
            }
            return nPairID;
        }

        /// <summary>
        /// A single source for table and column names, shared by every SQL template and parameter
        /// name, so a rename here keeps them all in step.
        /// </summary>
        private class PairHistoryTableColumnName
        {
            public const string TABLE_NAME = "PairHistoryTable";
            public const string ID = "ID";
            public const string LOCATION_ID = "LocationID";
            public const string LOCATION_NAME = "LocationName";
            public const string EP_ID = "EpID";
            public const string EP_IP = "EpIP";
            public const string EP_TYPE = "EpType";
            public const string EP_NAME = "EpName";
            public const string LAST_PAIR_TIME = "LastPairTime";
        };
    }
}
