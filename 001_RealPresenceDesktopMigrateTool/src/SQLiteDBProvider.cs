/*
 * Keeps the client's SQLite database file at the schema version the tool requires. Initialize
 * resolves the file path, creates the file or restores it from a .bak copy, reads the version from
 * SQLite's user_version header field, runs the column-adding steps needed to reach the target and
 * writes the new version back; a corrupt file is deleted and built again. Versions are stored
 * packed as major*10000 + minor*100 + build. The static path properties set by EnsureDBFileExists
 * are what CreateConnection and every later step use. SqliteLock tracks reentrant per-path read
 * and write claims for threads in static tables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.Data;
using System.IO;

namespace RealPresenceDesktop.MigrateTool
{
    public static class SQLiteDBProvider
    {
        /// <summary>
        /// Full path of the database file, set by EnsureDBFileExists; CreateConnection returns null
        /// until it is set.
        /// </summary>
        public static string DBFilePath { get; private set; }
        /// <summary>
        /// The database path with .bak appended, used as a restore source when the main file is
        /// missing.
        /// </summary>
        public static string DBBackupFilePath { get; private set; }
        /// <summary>
        /// Dotted version text last read from or written to user_version, such as "3.4.0".
        /// </summary>
        public static string DBVersion { get; private set; }
        /// <summary>
        /// Created in Initialize for the resolved database path; all instances share the static
        /// claim tables in SqliteLock.
        /// </summary>
        public static SqliteLock Lock { get; private set; }


        /// <summary>
        /// Returns false when a needed upgrade fails or the database cannot be read. A database
        /// that SQLite reports as corrupt or as no database is deleted and recreated at the
        /// required version, and true is still returned.
        /// </summary>
        public static bool Initialize(string dbFileName, string dbVersionReuired)
        {
            // Starts true, so the version-match path and the corrupt-database recovery both report
            // success.
            bool result = true;

            // To see if exsits the db file or db backup file,
            // if we could not find the db file, then we will try to
            // restore db file from db backup file.
            // if we could not find the db file or db backup file,
            // we will create a new db file.
            EnsureDBFileExists(dbFileName, dbVersionReuired);

            // Made after EnsureDBFileExists so that it is keyed by the resolved full path.
            Lock = new SqliteLock(DBFilePath);
            
            try
            {
            // A freshly created file already carries the required version, so no migration follows
            // for it.
            DBVersion = GetDBVersion();

            // To see if it is need to migrate db
            if (DBVersion != dbVersionReuired)
            {
                // MigrateDB refuses equal or lower targets, so a database newer than this tool
                // returns false here and its stored version is left unchanged.
                result = MigrateDB(DBVersion, dbVersionReuired);

                // To write version information to db
                if (result)
                {
                        // The version is written only after the migration steps returned; a step
                        // that throws skips this line and ends in the catch below.
                        SetDBVersion(dbVersionReuired);
                    }
                }
            }
            catch (SQLiteException e)
            {
                // Only Corrupt and NotADb lead to deletion; every other SQLite error code returns
                // false.
                if (e.ResultCode != SQLiteErrorCode.Corrupt && e.ResultCode != SQLiteErrorCode.NotADb)
                {
                    // A busy file or a failed step leaves the user's data in place.
                    AppHelper.TraceInfo(e);
                    return false;
                }
                AppHelper.TraceInfo("We will clean the db3 database, because it is corrupt");
                AppHelper.TraceInfo(e);

                // The same file-name argument resolves to the same full path as before, so this
                // deletes the file DBFilePath points at.
                File.Delete(GetDatabaseFullPath(dbFileName));

                // Because the original database was corrupt,
                // so we need re-create another one.
                EnsureDBFileExists(dbFileName, dbVersionReuired);
                // If a .bak file exists, EnsureDBFileExists restores it rather than creating a
                // blank file, so the version read here is the backup's and no migration is run for
                // it.
                DBVersion = GetDBVersion();
            }

            return result;
        }

        //to create connection string
        public static SQLiteConnection CreateConnection()
        {
            // A null or empty path means EnsureDBFileExists has not run yet.
            if (null == DBFilePath || DBFilePath == string.Empty)
                return null;

            // Each call returns a new, unopened connection that the caller must open and dispose.
            return new SQLiteConnection("Data Source = " + DBFilePath);
        }

        // This method is using for window application, find the full path of folder
        // RealPresence Desktop in when you input file name.
        private static string GetDatabaseFullPath(string fileName)
        {
            // Path.Combine returns its second argument unchanged when that argument is rooted, so
            // Program's full path to RPD.s3db passes through as is, while a bare file name lands
            // in the RealPresence Desktop AppData folder.
            return Path.Combine(Path.Combine(System.Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "RealPresence Desktop"), fileName);
        }

        private static void EnsureDBFileExists(string fileName, string dbVersion)
        {
            string dbFilePath = GetDatabaseFullPath(fileName);
            // For a database at X\RPD.s3db the backup is X\RPD.s3db.bak.
            string dbBackupFilePath = string.Format("{0}.bak", dbFilePath);

            // The static paths are set on every call, before any branch, so CreateConnection works
            // even when the file already exists and nothing else here runs.
            DBFilePath = dbFilePath;
            DBBackupFilePath = dbBackupFilePath;

            // if no database file and no backup database file, create a new database
            if (!File.Exists(dbFilePath) && !File.Exists(dbBackupFilePath))
            {
                AppHelper.TraceInfo("Creating Database ...");

                string dir = Path.GetDirectoryName(dbFilePath);
                // GetDirectoryName returns an empty string for a path with no folder part, and
                // that case skips directory creation.
                if (dir != string.Empty && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Creates an empty SQLite file; setting user_version at once marks it current so
                // Initialize does not migrate it.
                SQLiteConnection.CreateFile(dbFilePath);
                // Create a new one, don't need to migrate
                SetDBVersion(dbVersion);
                AppHelper.TraceInfo(string.Format("Database created, version = {0}", dbVersion));
            }
            // If the database was missing, but there was a backup, restore from backup first.
            else if (!File.Exists(dbFilePath) && File.Exists(dbBackupFilePath))
            {
                // The backup is copied, not moved, so the .bak file stays as a restore point; when
                // the main file exists, neither branch runs and the file is used as found.
                File.Copy(dbBackupFilePath, dbFilePath);
                AppHelper.TraceInfo("Database file is missed,restore from backup file");
            }
        }

        private static string GetDBVersion()
        {
            long versionInDB = 0;

            using (SQLiteConnection conn = CreateConnection())
            {
                conn.Open();
                // user_version is a 64-bit integer in SQLite's file header, returned here as a
                // long; a new SQLite file holds 0.
                versionInDB = (long)new SQLiteCommand("pragma user_version", conn).ExecuteScalar();
            }

            // A stored 0 converts to an empty string.
            return ConvertSqliteDBVersionToNormalVersion(versionInDB);
        }

        private static void SetDBVersion(string dbVersion)
        {
            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                conn.Open();
                long dbVer = ConvertNormalVersionToSqliteDBVersion(dbVersion);
                new SQLiteCommand("pragma user_version = " + dbVer.ToString(), conn).ExecuteNonQuery();
                DBVersion = dbVersion;
            }
        }

        /// <summary>
        /// Chooses which upgrade steps to run from the stored version's major number.
        /// </summary>
        private static bool MigrateDB(string fromVersion, string toVersion)
        {
            bool result = false;

            AppHelper.TraceInfo(string.Format("Start migrating DB v_{0} to v_{1}", fromVersion, toVersion));

            Version v1 = new Version(fromVersion);
            Version v2 = new Version(toVersion);
            // Equal or lower targets are rejected: from 3.4.0 to 3.4.0, or from 3.4.0 to 3.0.0,
            // nothing runs and false is returned.
            if (v1 >= v2)
            {
                AppHelper.TraceInfo(string.Format("Failed to migrate DB from v_{0} to v_{1}", fromVersion, toVersion));
                return result;
            }

            // Versions below 2 run both steps in order: the v2 step adds contact and call-history
            // columns, then the v3 step adds device and chat-history columns. Only the v3 step's
            // result is kept, and both steps return true when they finish.
            if (v1.Major < 2)
            {
                result = MigrateDBToVersion_2("0");
                result = MigrateDBToVersion_3("2");
            }
            else if (v1.Major == 2)
            {
                // A 2.x database needs only the v3 step.
                result = MigrateDBToVersion_3(fromVersion);
            }
            else if (v1 < v2)
            {
                // Reached for major 3 and above, where v1 is already known to be below v2, so a
                // 3.0.0 database headed for 3.4.0 also runs the v3 step; its column checks skip
                // columns that are already present.
                result = MigrateDBToVersion_3(fromVersion);
            }

            return result;
        }

        /// <summary>
        /// Migrate Database from v_* to v_2
        /// </summary>
        /// <param name="fromVersion"></param>
        /// <returns></returns>
        private static bool MigrateDBToVersion_2(string fromVersion)
        {            
            // Every ALTER below is guarded by a schema lookup, so running this step on a database
            // that already has the columns changes nothing.
            using (SQLiteConnection conn = CreateConnection())
            {
                conn.Open();

                // The Columns schema lists one row per column of every table, with TABLE_NAME and
                // COLUMN_NAME fields.
                DataTable dtSchema = conn.GetSchema("Columns");

                // add local dial count column
                bool isFoundLocalDialCountCol = false;
                bool isFoundLocalIsCustomCol = false;
                bool isFoundH323UrlCol = false;
                foreach (DataRow row in dtSchema.Rows)
                {
                    AppHelper.TraceInfo(string.Format("Table = {0}, Column = {1}", row["TABLE_NAME"], row["COLUMN_NAME"]));
                    if (row["TABLE_NAME"].ToString().Equals("ContactsTable"))
                    {
                        if (row["COLUMN_NAME"].ToString().Equals("LOCAL_DialCount"))
                        {
                            isFoundLocalDialCountCol = true;
                        }
                        else if (row["COLUMN_NAME"].ToString().Equals("IsCustom"))
                        {
                            isFoundLocalIsCustomCol = true;
                        }
                    }

                    // Call-history columns are matched independently of the contact-table checks
                    // above.
                    if (row["TABLE_NAME"].ToString().Equals("CallHistoryDetailTable"))
                        {
                        if (row["COLUMN_NAME"].ToString().Equals("H323URL"))
                            {
                                isFoundH323UrlCol = true;
                            }
                        }
                    }

                // One command object is reused, with its text replaced before each statement.
                SQLiteCommand cmd;
                cmd = conn.CreateCommand();

                if (!isFoundLocalDialCountCol)
                {
                    cmd.CommandText = "ALTER TABLE ContactsTable ADD COLUMN LOCAL_DialCount INTEGER;";
                    cmd.ExecuteNonQuery();
                }

                if (!isFoundLocalIsCustomCol)
                {
                    cmd.CommandText = "ALTER TABLE ContactsTable ADD COLUMN IsCustom INTEGER;";
                    cmd.ExecuteNonQuery();
                }

                if (!isFoundH323UrlCol)
                {
                    // The new column is then filled for every existing row, so old call-history
                    // entries get a value in H323URL.
                    cmd.CommandText = "ALTER TABLE CallHistoryDetailTable ADD COLUMN H323URL TEXT;";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "update CallHistoryDetailTable set H323URL=\"\"";
                    cmd.ExecuteNonQuery();
                }
            }

            AppHelper.TraceInfo(string.Format("Migrating DB to v_2 successed, the previous DB is v_{0}", fromVersion));
            // Returns true whenever no statement threw; SQLite errors propagate to Initialize.
            return true;
        }

        //Migrate Database to v_3 
        private static bool MigrateDBToVersion_3(string fromVersion)
        {
            // Adds four columns to the base DevicesTable and to every table whose name starts with
            // DevicesTable, and one column to the ChatHistoryGroupTable family. Whether a column
            // is added is decided from the base table's column list. Every added text column is
            // filled with the string '(null)', not SQL NULL.
            using (SQLiteConnection conn = CreateConnection())
            {
                conn.Open();
                #region DevicesTable
                ///
                /// add DeviceModel columns
                ///
                List<string> deviceTables = new List<string>();
                // LIKE with a trailing % matches the base table and any suffixed copies, and
                // SQLite's LIKE ignores ASCII letter case.
                string selecttablecommand = "SELECT name FROM sqlite_master WHERE type = 'table' and name like 'DevicesTable%'";
                SQLiteCommand tablecmd = conn.CreateCommand();
                tablecmd.CommandText = selecttablecommand;
                SQLiteDataReader reader = tablecmd.ExecuteReader();
                while (reader.Read())
                {
                    deviceTables.Add(reader.GetString(reader.GetOrdinal("name")));
                }

                List<string> columnlist = new List<string>();
                // Only the base table's columns are read here; for LastCallType, LastCallTime and
                // DeviceType this single list decides for all matching tables.
                string selectcolumnscommand = "PRAGMA TABLE_INFO(DevicesTable)";
                SQLiteCommand selectcmd = conn.CreateCommand();
                selectcmd.CommandText = selectcolumnscommand;
                // The reader is not in a using block, so it is closed explicitly before each new
                // command reads.
                reader.Close();
                reader = selectcmd.ExecuteReader();
                while (reader.Read())
                {
                    columnlist.Add(reader.GetString(reader.GetOrdinal("name")));
                }
                reader.Close();

                if (!columnlist.Contains("DeviceModel"))
                {
                    foreach (string row in deviceTables)
                    {
                        string finalTableName = "None";
                        // The base table is altered directly, since its column list was just
                        // checked.
                        if (row == "DevicesTable")
                        {
                            finalTableName = row;
                        }
                        else
                        {
                            ///
                            /// check devices table columns for each login user
                            List<string> subcolumnlist = new List<string>();
                            // Each suffixed device table is checked on its own for DeviceModel, so
                            // a table that already has it is skipped instead of being altered a
                            // second time.
                            string selectsubcolumnscommand = "PRAGMA TABLE_INFO(" + QuoteIdentifier(row) + ")";
                            SQLiteCommand selectsubcmd = conn.CreateCommand();
                            selectsubcmd.CommandText = selectsubcolumnscommand;
                            reader = selectsubcmd.ExecuteReader();
                            while (reader.Read())
                            {
                                subcolumnlist.Add(reader.GetString(reader.GetOrdinal("name")));
                            }
                            reader.Close();
                            if (subcolumnlist.Contains("DeviceModel"))
                            {
                                continue;
                            }
                        }
                        string editcommand = "ALTER TABLE " + QuoteIdentifier(row) + " ADD COLUMN DeviceModel TEXT";
                        SQLiteCommand editcmd = conn.CreateCommand();
                        editcmd.CommandText = editcommand;
                        editcmd.ExecuteNonQuery();

                        // Sets the literal text '(null)' in every existing row.
                        string updatecommand = "UPDATE " + QuoteIdentifier(row) + " SET DeviceModel = '(null)'";
                        SQLiteCommand updatecmd = conn.CreateCommand();
                        updatecmd.CommandText = updatecommand;
                        updatecmd.ExecuteNonQuery();
                    }
                }
                ///
                /// add LastCallType column
                ///
                if (!columnlist.Contains("LastCallType"))
                {
                    foreach (string row in deviceTables)
                    {
                        string editcommand = "ALTER TABLE " + QuoteIdentifier(row) + " ADD COLUMN LastCallType TEXT";
                        SQLiteCommand editcmd = conn.CreateCommand();
                        editcmd.CommandText = editcommand;
                        editcmd.ExecuteNonQuery();

                        string updatecommand = "UPDATE " + QuoteIdentifier(row) + " SET LastCallType = '(null)'";
                        SQLiteCommand updatecmd = conn.CreateCommand();
                        updatecmd.CommandText = updatecommand;
                        updatecmd.ExecuteNonQuery();
                    }
                }
                ///
                /// add LastCallTime column
                ///
                if (!columnlist.Contains("LastCallTime"))
                {
                    foreach (string row in deviceTables)
                    {
                        string editcommand = "ALTER TABLE " + QuoteIdentifier(row) + " ADD COLUMN LastCallTime INTEGER";
                        SQLiteCommand editcmd = conn.CreateCommand();
                        editcmd.CommandText = editcommand;
                        editcmd.ExecuteNonQuery();

                        // DateTime.MinValue has 0 ticks, so every existing row gets LastCallTime
                        // 0.
                        DateTime datetime = DateTime.MinValue;
                        string updatecommand = "UPDATE " + QuoteIdentifier(row) + " SET LastCallTime = @dt";
                        SQLiteCommand updatecmd = conn.CreateCommand();
                        updatecmd.CommandText = updatecommand;
                        // The value is bound as a parameter, while table names cannot be bound and
                        // go through QuoteIdentifier.
                        updatecmd.Parameters.Add(new SQLiteParameter("@dt", datetime.Ticks));
                        updatecmd.ExecuteNonQuery();

                    }
                }
                ///
                /// add DeviceType column
                ///
                if (!columnlist.Contains("DeviceType"))
                {
                    foreach (string row in deviceTables)
                    {
                        string editcommand = "ALTER TABLE " + QuoteIdentifier(row) + " ADD COLUMN DeviceType TEXT";
                        SQLiteCommand editcmd = conn.CreateCommand();
                        editcmd.CommandText = editcommand;
                        editcmd.ExecuteNonQuery();

                        string updatecommand = "UPDATE " + QuoteIdentifier(row) + " SET DeviceType = '(null)'";
                        SQLiteCommand updatecmd = conn.CreateCommand();
                        updatecmd.CommandText = updatecommand;
                        updatecmd.ExecuteNonQuery();
                    }
                }

                #endregion

                #region ChatHistoryGroupTable
                /// <summary>
                /// add LastRcvMsgResourceName column
                /// </summary>
                List<string> tables = new List<string>();
                string selecttablescommand = "SELECT name FROM sqlite_master WHERE type = 'table' and name like 'ChatHistoryGroupTable%'";
                SQLiteCommand tablescmd = conn.CreateCommand();
                tablescmd.CommandText = selecttablescommand;
                reader.Close();
                reader = tablescmd.ExecuteReader();
                while (reader.Read())
                {
                    tables.Add(reader.GetString(reader.GetOrdinal("name")));
                }


                List<string> columns = new List<string>();
                // As with the device tables, only the base ChatHistoryGroupTable's columns decide
                // whether every matching table is altered.
                string selectscommand = "PRAGMA TABLE_INFO(ChatHistoryGroupTable)";
                SQLiteCommand selectscmd = conn.CreateCommand();
                selectscmd.CommandText = selectscommand;
                reader.Close();
                reader = selectscmd.ExecuteReader();
                while (reader.Read())
                {
                    columns.Add(reader.GetString(reader.GetOrdinal("name")));
                }
                reader.Close();
                if (!columns.Contains("LastRcvMsgResourceName"))
                {
                    foreach (string row in tables)
                    {
                        string editcommand = "ALTER TABLE " + QuoteIdentifier(row) + " ADD COLUMN LastRcvMsgResourceName TEXT";
                        SQLiteCommand editcmd = conn.CreateCommand();
                        editcmd.CommandText = editcommand;
                        editcmd.ExecuteNonQuery();

                        string updatecommand = "UPDATE " + QuoteIdentifier(row) + " SET LastRcvMsgResourceName = '(null)'";
                        SQLiteCommand updatecmd = conn.CreateCommand();
                        updatecmd.CommandText = updatecommand;
                        updatecmd.ExecuteNonQuery();
                    }
                }

                #endregion
            }

            AppHelper.TraceInfo(string.Format("Migrating DB to v_3 successed, the previous DB is v_{0}", fromVersion));
            // Returns true whenever no statement threw; the version number itself is written by
            // Initialize.
            return true;
        }

        // Quotes a table name so it can be placed in a statement safely.
        private static string QuoteIdentifier(string name)
        {
            // Embedded double quotes are doubled, so a name my"table becomes "my""table".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Decodes the packed integer as major*10000 + minor*100 + build: 30400 gives "3.4.0" and
        /// 20105 gives "2.1.5".
        /// </summary>
        private static string ConvertSqliteDBVersionToNormalVersion(long versionInDB)
        {
            string normalVersion = "";

            if (versionInDB != 0)
            {
                //For compatible with 2.0
                if (versionInDB == 2 || versionInDB == 3)
                {
                    // Stored values 2 and 3 are read as whole major versions, giving "2.0.0" and
                    // "3.0.0" instead of "0.0.2" and "0.0.3".
                    normalVersion = string.Format("{0}.0.0", versionInDB);
                }
                else
                {
                    normalVersion += (versionInDB / 10000).ToString();
                    normalVersion += "."; 
                    normalVersion += ((versionInDB % 10000) / 100).ToString();
                    normalVersion += "."; 
                    normalVersion += (versionInDB % 100).ToString();
                }
            }

            return normalVersion;
        }

        private static long ConvertNormalVersionToSqliteDBVersion(string normalVersion)
        {
            // get parameters
            Version v = new Version(normalVersion);

            // Packs the first three parts, so "3.4.0" gives 3*10000 + 4*100 + 0 = 30400; minor and
            // build must stay below 100 to decode back to the same text.
            return (v.Major * 10000 + v.Minor * 100 + v.Build);
        }

    }

    /// <summary>
    /// Reentrant per-thread claims on a database path, kept in static dictionaries shared by every
    /// instance: one write owner and one read owner per path, each with an entry count. The Acquire
    /// methods poll every WAIT_TIME milliseconds until the claim can be taken, and each Acquire
    /// must be matched by a Release on the same thread.
    /// </summary>
    public class SqliteLock
    {
        /// <summary>
        /// Holds the database file path given by Initialize; it is the key into the path-to-owner
        /// dictionaries.
        /// </summary>
        private readonly string _connString;
        private static readonly object writeLocker = new object();
        private static readonly object readLocker = new object();
        /// <summary>
        /// Maps a path to the thread id that owns its write claim; the count dictionaries beside it
        /// are keyed by thread id alone.
        /// </summary>
        private static Dictionary<string, int> _dbWriteThreadIdDict = new Dictionary<string, int>();
        private static Dictionary<int, int> _writeEnterCountDict = new Dictionary<int, int>();
        private static Dictionary<string, int> _dbReadThreadIdDict = new Dictionary<string, int>();
        private static Dictionary<int, int> _readEnterCountDict = new Dictionary<int, int>();
        /// <summary>
        /// Poll interval in milliseconds between failed attempts.
        /// </summary>
        private const short WAIT_TIME = 10; // 10ms
        /// <summary>
        /// The parameterless constructor is private, so every instance has a path.
        /// </summary>
        private SqliteLock() { }

        public SqliteLock(string connString)
        {
            _connString = connString;
        }

        /// <summary>
        /// To make database in thread safe, so when you operate the database,
        /// you must use Monitor mechanism here
        /// </summary>
        public void AcquireWriteLock()
        {
            int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // Waits while another thread holds the write entry for this path, or while any read
            // entry exists that is not this thread's read of this path. The check and the claim
            // are made together while holding both lockers.
            while (true)
            {
                // Both Acquire methods take writeLocker first and readLocker second, the same
                // order in each, so the two cannot hold one locker each and wait on each other.
                lock (writeLocker)
                {
                    lock (readLocker)
                    {
                        // Example: thread 5 holds the only read entry, on this path, and asks to
                        // write; there is no other writer and the only read entry is its own, so
                        // it takes the write entry with count 1.
                        if (!(_dbWriteThreadIdDict.ContainsKey(_connString) && _dbWriteThreadIdDict[_connString] != currentThreadId
                            || (_dbReadThreadIdDict.Count >0 && !(_dbReadThreadIdDict.Count == 1 && _dbReadThreadIdDict[_connString] == currentThreadId))))
                        {
                            // A repeat call from the owning thread only raises its count, and it
                            // must then call ReleaseWriteLock the same number of times.
                            if (!_dbWriteThreadIdDict.ContainsKey(_connString))
                            {
                                _dbWriteThreadIdDict.Add(_connString, currentThreadId);
                                _writeEnterCountDict.Add(currentThreadId, 1);
                                AppHelper.TraceInfo(string.Format("ThreadID: {0} get write key", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString()));
                            }
                            else
                            {
                                _writeEnterCountDict[currentThreadId] += 1;
                                AppHelper.TraceInfo(string.Format("ThreadID: {0} get write key, Count : {1}", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(),
                                    _writeEnterCountDict[currentThreadId]));
                            }
                            return;
                        }
                    }
                }

                // Why use 10, since 0 will cause the thread unfair
                System.Threading.Thread.Sleep(WAIT_TIME);
            }
        }

        public void AcquireReadLock()
        {

            int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            // A writer on any path blocks readers, unless it is a single writer on this path owned
            // by the current thread. A read entry on this path owned by another thread also waits.
            while (true)
            {
                lock (writeLocker)
                {
                    lock (readLocker)
                    {
                        // Example: thread 7 holds the only write entry, on this path, and asks to
                        // read; the single writer is itself, so it gets the read entry, while a
                        // different thread asking the same would wait.
                        if (!(_dbWriteThreadIdDict.Count > 0 && !(_dbWriteThreadIdDict.Count == 1 && _dbWriteThreadIdDict[_connString] == currentThreadId))
                            && !(_dbReadThreadIdDict.ContainsKey(_connString) && _dbReadThreadIdDict[_connString] != currentThreadId))
                        {
                            // As with writes, a repeat call from the owning thread only raises its
                            // read count.
                            if (!_dbReadThreadIdDict.ContainsKey(_connString))
                            {
                                _readEnterCountDict.Add(currentThreadId, 1);
                                _dbReadThreadIdDict.Add(_connString, currentThreadId);
                                AppHelper.TraceInfo(string.Format("ThreadID: {0} get read key", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString()));
                            }
                            else
                            {
                                _readEnterCountDict[currentThreadId] += 1;
                                AppHelper.TraceInfo(string.Format("ThreadID: {0} get read key, Count : {1}", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(),
                                    _readEnterCountDict[currentThreadId]));
                            }
                            return;
                        }
                    }
                }

                // Why use 10, since 0 will cause the thread unfair
                System.Threading.Thread.Sleep(WAIT_TIME);
            }
        }

        /// <summary>
        /// Takes only writeLocker, since it touches only the write dictionaries; at count 1 the
        /// entry and the count are removed, freeing the path, otherwise the count drops by one.
        /// </summary>
        public void ReleaseWriteLock()
        {
            int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            lock (writeLocker)
            {
                if (_dbWriteThreadIdDict.ContainsKey(_connString))
                {
                    // The count looked up belongs to the calling thread, so release must happen on
                    // the thread that acquired.
                    if (_writeEnterCountDict[currentThreadId] == 1)
                    {
                        _dbWriteThreadIdDict.Remove(_connString);
                        _writeEnterCountDict.Remove(currentThreadId);
                        AppHelper.TraceInfo(string.Format("ThreadID: {0} release write key", currentThreadId));
                    }
                    else
                    {
                        _writeEnterCountDict[currentThreadId] -= 1;
                        AppHelper.TraceInfo(string.Format("ThreadID: {0} decrease write enter count to: {1}", currentThreadId, _writeEnterCountDict[currentThreadId]));
                    }
                }
            }
        }

        /// <summary>
        /// Works like ReleaseWriteLock for read claims, under readLocker only.
        /// </summary>
        public void ReleaseReadLock()
        {
            int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            lock (readLocker)
            {
                if (_dbReadThreadIdDict.ContainsKey(_connString))
                {
                    if (_readEnterCountDict[currentThreadId] == 1)
                    {
                        _dbReadThreadIdDict.Remove(_connString);
                        _readEnterCountDict.Remove(currentThreadId);
                        AppHelper.TraceInfo(string.Format("ThreadID: {0} release read key",currentThreadId));
                    }
                    else
                    {
                        _readEnterCountDict[currentThreadId] -= 1;
                        AppHelper.TraceInfo(string.Format("ThreadID: {0} decrease read enter count to: {1}", currentThreadId, _readEnterCountDict[currentThreadId]));
                    }
                }
            }
        }

        /// <summary>
        /// Releases one read level and one write level for the calling thread, and each release
        /// does nothing when this path has no entry of that kind; SqliteLock declares no interface,
        /// so callers invoke this directly rather than through a using block.
        /// </summary>
        public void Dispose()
        {
            ReleaseReadLock();
            ReleaseWriteLock();
        }
    }
}
