/*
 * Gives the rest of the program one shared object that owns the preference accessor and the call
 * history, contacts, chat history and pair history tables. Initialize runs once at startup: it
 * prepares the tables, calls SQLiteDBProvider.BackupOrRestoreDb, and seeds preferences from an XML
 * file and a registry value on a fresh database. The properties return the same table objects as
 * interfaces, and the per-user Ensure methods change those shared objects in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Microsoft.Win32;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    public class DBManager
    {
        /// <summary>
        /// Created on first read of Instance and kept for the life of the process.
        /// </summary>
        private static DBManager _instance = null;
        private DbAccessorForPreference _dbAccessorForPreference;
        private SQLiteCallHistoryTable _sqliteCallHistoryTable;
        private SQLiteContactsTable _sqliteContactsTable;
        private SQLiteChatHistoryTable _sqliteChatHistoryTable;
        private SQLitePairHistoryTable _squlitePairHistoryTable;

        /// <summary>
        /// Only constructs the accessors; no table is touched until Initialize runs.
        /// </summary>
        private DBManager()
        {
            _dbAccessorForPreference = new DbAccessorForPreference();
            _sqliteCallHistoryTable = new SQLiteCallHistoryTable();
            _sqliteContactsTable = new SQLiteContactsTable();
            _sqliteChatHistoryTable = new SQLiteChatHistoryTable();
            _squlitePairHistoryTable = new SQLitePairHistoryTable();
        }

        public static DBManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DBManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns false on any exception, including a bad XML entry or a failed registry read in
        /// ApplyInstallParam, so callers learn of failure only from the result.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                string dataPath = System.Windows.Application.Current.GetUserAppDataPath();
                string dbFileName = Path.Combine(dataPath, "RPD.s3db");
                string dbBackupName = String.Format("{0}.bak", dbFileName);
                // Checked before EnsureFilePath and BackupOrRestoreDb run, so it shows whether
                // both the database and its .bak file were already on disk at startup.
                bool dataRestored = File.Exists(dbFileName) && File.Exists(dbBackupName);
                SQLiteDBProvider.EnsureFilePath("RPD.s3db");
                // The four tables are initialized only when SQLiteDBProvider.DBBackupFilePath is
                // absent; the pair history table below is initialized on every start.
                if (!File.Exists(SQLiteDBProvider.DBBackupFilePath))
                {
                    _dbAccessorForPreference.Initialize();
                    _sqliteCallHistoryTable.Initialize();
                    _sqliteContactsTable.Initialize();
                    _sqliteChatHistoryTable.Initialize();
                }
                _squlitePairHistoryTable.Initialize(); // we should create this table for the initial tables lacking this one 
             
                SQLiteDBProvider.BackupOrRestoreDb();
                
                // apply install params from preference initialvalue xml file
                if (!dataRestored)
                {
                    ApplyInstallParam();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void ApplyInstallParam()
        {
            string initialvalueFile = "./Resources/PreferenceInitialValue.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(initialvalueFile);
            XmlNodeList itemNodeList = doc.GetElementsByTagName("item");
            List<KeyValuePair<string, string>> keyValuePairList = new List<KeyValuePair<string, string>>();
            foreach (XmlNode node in itemNodeList)
            {
                string modified = node.Attributes["modified"].Value.Trim();
                // The attribute is trimmed and parsed, so " True " counts and an empty value is
                // skipped; text that is not a boolean throws, and a missing attribute throws too.
                if (!string.IsNullOrEmpty(modified) && Convert.ToBoolean(modified))
                {
                    string name = node.Attributes["name"].Value;
                    string value = node.Attributes["value"].Value;
                    keyValuePairList.Add(new KeyValuePair<string, string>(name, value));
                }
            }
            if (keyValuePairList.Count > 0)
            {
                LogManager.Info("saved {0} install params from PreferenceInitialValue.xml", keyValuePairList.Count);
                _dbAccessorForPreference.SaveSettings(keyValuePairList);
            }

            // corporate deployment
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Dratavia\RealPresence Desktop");
            // Without the registry key, only the XML values are applied.
            if (key == null) return;
            string cmaurl = (string)key.GetValue("CmaAddress", string.Empty);
            if (cmaurl != string.Empty)
            {
                // The list is cleared so the XML items are not saved a second time; the keys are
                // the enum member names, and ENTRANCE_MODE is set to "1" alongside the server
                // address.
                keyValuePairList.Clear();
                keyValuePairList.Add(new KeyValuePair<string, string>(Enum.GetName(typeof(PreferenceKey), PreferenceKey.CMA_SERVER_ADDRESS), cmaurl));
                keyValuePairList.Add(new KeyValuePair<string, string>(Enum.GetName(typeof(PreferenceKey), PreferenceKey.ENTRANCE_MODE), "1"));
                _dbAccessorForPreference.SaveSettings(keyValuePairList);
            }
        }

        /// <summary>
        /// Sets the name on the shared contacts table object and then runs its Initialize again, so
        /// ContactsTable returns that same object with the new name from then on.
        /// </summary>
        public void EnsureContactsTableForSpecificUser(string ldapUserName)
        {
            _sqliteContactsTable.setLdapUserName(ldapUserName);
            _sqliteContactsTable.Initialize();
        }

        /// <summary>
        /// Same pattern for chat history: the name is set first, then Initialize runs on the shared
        /// object behind ChatHistoryTable.
        /// </summary>
        public void EnsureChatHistoryTableForSpecificUser(string userName)
        {
            _sqliteChatHistoryTable.setUserName(userName);
            _sqliteChatHistoryTable.Initialize();
        }

        /// <summary>
        /// Each property returns the instance created in the constructor, never a new one.
        /// </summary>
        public ICallHistoryTable CallHistoryTable
        {
            get { return _sqliteCallHistoryTable;}
        }

        public IContactsTable ContactsTable
        {
            get { return _sqliteContactsTable;}
        }

        public IChatHistoryTable ChatHistoryTable
        {
            get { return _sqliteChatHistoryTable; }
        }

        public IDbAccessorForPreference PreferenceDbAccessor
        {
            get { return _dbAccessorForPreference; }
        }

        public IPairHistoryTable PairHistoryTable
        {
            get { return _squlitePairHistoryTable;}
        }
    }
}
