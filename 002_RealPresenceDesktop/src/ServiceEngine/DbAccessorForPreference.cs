/*
 * Keeps string key/value preferences in a SQLite table. Initialize creates the table if it is
 * absent, and it must run before the other methods so that the table exists. GetAllSettings reads
 * every row; SaveSetting and SaveSettings write pairs through UpdateOrSaveSetting, which looks up
 * each key and then updates or inserts it. Each public method opens its own connection from
 * SQLiteDBProvider and holds SQLiteDBProvider.Lock until a finally block releases it: the read
 * lock for reading, the write lock for creating and writing. SaveSettings commits all its pairs in
 * one transaction; SaveSetting uses none.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;

namespace RealPresenceDesktop.ServiceEngine
{
    class DbAccessorForPreference : IDbAccessorForPreference
    {
        public bool Initialize()
        {
            try
            {
                // The lock is taken before the try body does any work, and the finally block
                // releases it even when table creation throws.
                SQLiteDBProvider.Lock.AcquireWriteLock();

                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    connection.Open();

                    SQLiteCommand cmd = connection.CreateCommand();
                    cmd.CommandText = m_strCreateTableCommand;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Returns the pairs in the order the reader yields them. Any failure is rethrown as a
        /// plain Exception that carries only the original message.
        /// </summary>
        public List<KeyValuePair<string, string>> GetAllSettings()
        {
            List<KeyValuePair<string, string>> settingList = new List<KeyValuePair<string, string>>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();

                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    connection.Open();

                    using (SQLiteCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = m_strSelectAllCommand;

                        SQLiteDataReader dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            string key = dbReader.GetString(dbReader.GetOrdinal("Key"));
                            // Value is the one nullable column, so a NULL value comes back as an
                            // empty string and never as null. Key is declared NOT NULL, so
                            // GetString is used on it without a check.
                            string value = "";

                            if (!dbReader.IsDBNull(dbReader.GetOrdinal("Value")))
                            {
                                value = dbReader.GetString(dbReader.GetOrdinal("Value"));
                            }

                            settingList.Add(new KeyValuePair<string, string>(key, value));
                        }

                        dbReader.Close();
                    }

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }

            return settingList;
        }

        /// <summary>
        /// Runs the query and write commands for every pair inside one transaction, committed only
        /// after the whole loop ends. For example, with ("A","1") and ("B","2") where only A is
        /// stored, A is updated, B is inserted, and then both are committed. An empty list commits
        /// a transaction that does nothing, and the method still returns true.
        /// </summary>
        public bool SaveSettings(List<KeyValuePair<string, string>> settings)
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();

                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    connection.Open();


                    SQLiteTransaction myTran = connection.BeginTransaction();

                    // The three commands are created once and reused for every pair;
                    // UpdateOrSaveSetting clears their parameters before each use.
                    SQLiteCommand queryCmd = connection.CreateCommand();
                    queryCmd.CommandText = m_strSelectOneCommand;

                    SQLiteCommand updateCmd = connection.CreateCommand();
                    updateCmd.CommandText = m_strUpdateOneCommand;

                    SQLiteCommand insertCmd = connection.CreateCommand();
                    insertCmd.CommandText = m_strInsertOneCommand;

                    foreach (KeyValuePair<string, string> setting in settings)
                    {
                        UpdateOrSaveSetting(queryCmd, updateCmd, insertCmd, setting);
                    }
                    myTran.Commit();

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Does the same update-or-insert as SaveSettings for a single pair, but runs it without an
        /// explicit transaction.
        /// </summary>
        public bool SaveSetting(KeyValuePair<string, string> setting)
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();

                using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
                {
                    connection.Open();

                    SQLiteCommand queryCmd = connection.CreateCommand();
                    queryCmd.CommandText = m_strSelectOneCommand;

                    SQLiteCommand updateCmd = connection.CreateCommand();
                    updateCmd.CommandText = m_strUpdateOneCommand;

                    SQLiteCommand insertCmd = connection.CreateCommand();
                    insertCmd.CommandText = m_strInsertOneCommand;

                    UpdateOrSaveSetting(queryCmd, updateCmd, insertCmd, setting);

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Decides between update and insert by running the key lookup and testing whether it
        /// returned any rows. The commands passed in must already hold the matching SQL text, and
        /// they must share a connection that is open.
        /// </summary>
        private void UpdateOrSaveSetting(SQLiteCommand queryCmd, SQLiteCommand updateCmd, SQLiteCommand insertCms, KeyValuePair<string, string> setting)
        {
            queryCmd.Parameters.Clear();
            queryCmd.Parameters.Add(new SQLiteParameter("@Key", setting.Key));

            using (SQLiteDataReader reader = queryCmd.ExecuteReader())
            {
                // If the lookup finds one or more rows with this key, the UPDATE sets Value on all
                // of those rows. If it finds none, a new row is inserted, and SQLite assigns its
                // ID.
                if (reader.HasRows)
                {
                    updateCmd.Parameters.Clear();
                    updateCmd.Parameters.Add(new SQLiteParameter("@Value", setting.Value));
                    updateCmd.Parameters.Add(new SQLiteParameter("@Key", setting.Key));

                    updateCmd.ExecuteNonQuery();
                }
                else
                {
                    insertCms.Parameters.Clear();
                    insertCms.Parameters.Add(new SQLiteParameter("@Value", setting.Value));
                    insertCms.Parameters.Add(new SQLiteParameter("@Key", setting.Key));

                    insertCms.ExecuteNonQuery();
                }

                reader.Close();
            }
        }

        /// <summary>
        /// ID is the integer primary key, so SQLite fills it in. Key carries no UNIQUE constraint,
        /// which means only the lookup in UpdateOrSaveSetting decides between update and insert.
        /// </summary>
        private string m_strCreateTableCommand = 
                @"CREATE TABLE IF NOT EXISTS PreferenceTable (
                                            ID INTEGER PRIMARY KEY, 
                                            Key TEXT NOT NULL, 
                                            Value TEXT
                                        ) ";
        /// <summary>
        /// SELECT * is used because GetAllSettings reads the Key and Value columns by name through
        /// GetOrdinal.
        /// </summary>
        private string m_strSelectAllCommand = @"SELECT * FROM PreferenceTable";
        private string m_strSelectOneCommand = @"SELECT * FROM PreferenceTable WHERE Key = @Key";
        private string m_strUpdateOneCommand = @"UPDATE PreferenceTable SET Value = @Value WHERE Key = @Key";
        private string m_strInsertOneCommand = @"INSERT INTO PreferenceTable (Key, Value) VALUES (@Key, @Value)";
    }
}
