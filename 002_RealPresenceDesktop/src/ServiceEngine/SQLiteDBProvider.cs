/*
 * Keeps one process-wide SQLite database path, its backup path and a SqliteLock for that path, all
 * set by EnsureFilePath, which therefore must run first. CreateConnection builds unopened
 * connections from the path and returns null until a path is set. BackupOrRestoreDb relies on
 * CheckDBIntegrity, which opens one connection per required table and queries sqlite_master. The
 * result decides whether the backup is refreshed from the live file or the live file is replaced
 * from the backup.
 */
using System.Data.SQLite;
using System.IO;
using RealPresenceDesktop.Utilities;
using System.Windows;
using System.Collections.Generic;

namespace RealPresenceDesktop.ServiceEngine
{
    public static class SQLiteDBProvider
    {
        #region private parameters
        static string _dbFilePath;
        static string _dbBackupFilePath;
        static long _dbVersion;
        static SqliteLock _lock;
        #endregion

        #region public properties
        public static string DBFilePath
        {
            get { return _dbFilePath; }
            private set { _dbFilePath = value; }
        }

        public static string DBBackupFilePath
        {
            get { return _dbBackupFilePath; }
            private set { _dbBackupFilePath = value; }
        }

        public static long DBVersion
        {
            get { return _dbVersion; }
            private set { _dbVersion = value; }
        }

        public static SqliteLock Lock
        {
            get { return _lock; }
            private set { _lock = value; }
        }
        #endregion

        #region public methods
        public static SQLiteConnection CreateConnection()
        {
            // Null and empty paths are treated alike; the returned connection is not opened, and
            // the caller owns and disposes it.
            if (DBFilePath == null || DBFilePath == string.Empty)
            {
                return null;
            }
            else
            {
                return new SQLiteConnection("Data Source = " + DBFilePath);
            }
        }

        public static void EnsureFilePath(string dbFileName)
        {
            string dbdir = SpecialFolderExtention.GetUserAppDataPath(Application.Current);

            string dbFilePath = Path.Combine(dbdir, dbFileName);
            // For example, a dbFileName of app.db gives <user app data>\app.db and <user app
            // data>\app.db.bak.
            string dbFileBackupPath = string.Format("{0}.bak", dbFilePath);

            DBFilePath = dbFilePath;
            DBBackupFilePath = dbFileBackupPath;
            // Lock state lives in SqliteLock's static dictionaries keyed by this path, so a new
            // SqliteLock for the same path sees the same holders.
            Lock = new SqliteLock(DBFilePath);
        }

        public static void BackupOrRestoreDb()
        {
            // On the first run there is no backup, so the live file is copied; File.Copy throws if
            // the live database file does not exist.
            if (!File.Exists(DBBackupFilePath))
            {
                File.Copy(DBFilePath, DBBackupFilePath);
                Utilities.LogManager.Info("No Database backup file, backup it.");
            }
            else
            {
                //check the db file is broken or not
                //if broken,copy backup file and overwrite the db file
                if (!CheckDBIntegrity())
                {
                    //restore
                    File.Delete(DBFilePath);
                    // The delete just before this is needed because File.Copy without the
                    // overwrite flag throws when the destination exists.
                    File.Copy(DBBackupFilePath, DBFilePath);
                    LogManager.Info("Database table missed, restore from backup file.");
                }
                else //if not, update backup file
                {
                    // The backup is refreshed only after the integrity check passes, so a live
                    // file with a missing table never overwrites the backup.
                    File.Delete(DBBackupFilePath);
                    File.Copy(DBFilePath, DBBackupFilePath);
                    LogManager.Info("Updated the backup database file.");
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Check whether any required DB table is missing.
        /// </summary>
        static bool CheckDBIntegrity()
        {
            // Checks only that the five listed tables exist, not their columns or data, and stops
            // at the first missing one.
            bool result = true;
            List<string> tableList = new List<string>();

            #region table names add to tableList
            tableList.Add("PreferenceTable");
            tableList.Add("ContactsTable");
            tableList.Add("DevicesTable");
            tableList.Add("CallHistoryGroupTable");
            tableList.Add("CallHistoryDetailTable");

            #endregion

            foreach (string item in tableList)
            {
                //if the table not exist, return FALSE
                if (!CheckTableExist(item))
                {
                    LogManager.Info("Table : {0} is missed.", item);
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Check whether the specified table exists.
        /// </summary>
        static bool CheckTableExist(string tableName)
        {
            bool isExist = false;

            // When no path is set, CreateConnection returns null and the table counts as missing,
            // so the integrity check fails.
            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                if (conn != null)
                {
                    conn.Open();

                    // The table name is bound as a parameter; HasRows is true when sqlite_master
                    // has at least one table entry with that name.
                    string sql = "SELECT * FROM sqlite_master WHERE name = @name and type='table'";

                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@name", tableName);
                    SQLiteDataReader sdr = cmd.ExecuteReader();

                    if (sdr.HasRows)
                    {
                        isExist = true;
                    }
                    sdr.Close();
                    cmd.Dispose();
                }
            }
            return isExist;
        }
        #endregion
    }
}
