using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Xml;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.ServiceEngine;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The database and preference branch of start-up (StartupManager's P2 sequence), run as the
    /// program runs it, on a temp application-data folder.
    /// </summary>
    public class StartupTests : IDisposable
    {
        private readonly ClientDataFolder _data = new ClientDataFolder();

        public void Dispose()
        {
            _data.Dispose();
        }

        [Fact]
        public void FirstStartCreatesTheDatabaseAppliesInstallPresetsAndAddsMissingPreferences()
        {
            // An install preset: the shipped defaults with one item flagged modified="true".
            _data.UseProgramFolderWithPreset(PreferenceKey.GK_ADDRESS, "gk.example.test");

            // P2: DBManager.Initialize, then the preference manager as ModuleContext builds it and
            // InitPreferenceFromDB loads it. ModuleContext.Initialize itself cannot run here: its
            // media controller names WPF types that Mono lacks.
            Assert.True(DBManager.Instance.Initialize());
            Assert.Equal(Path.Combine(_data.AppDataFolder, "RPD.s3db"), SQLiteDBProvider.DBFilePath);
            Assert.True(File.Exists(SQLiteDBProvider.DBBackupFilePath));
            Assert.Subset(TableNames(SQLiteDBProvider.DBFilePath), new HashSet<string>
            {
                "PreferenceTable", "ContactsTable", "DevicesTable", "CallHistoryGroupTable", "CallHistoryDetailTable",
                "ChatHistoryGroupTable", "ChatHistoryDetailTable", "PairHistoryTable"
            });

            UserPreferenceManager preferences = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            Assert.True(preferences.Init());
            Assert.Equal("gk.example.test", preferences.GetPreferenceValue(PreferenceKey.GK_ADDRESS));
            Assert.Null(preferences.GetPreferenceItem(PreferenceKey.ENABLE_H323));

            // ValidateUserPreference ends with this validator over the same file.
            PreferenceValidator validator = new PreferenceValidator(preferences.PreferenceRetriever, preferences.PreferenceStoreManager, @"./Resources/PreferenceInitialValue.xml");
            Assert.True(validator.Validate());
            Assert.Equal("True", preferences.GetPreferenceValue(PreferenceKey.ENABLE_H323));
            Assert.Equal("gk.example.test", preferences.GetPreferenceValue(PreferenceKey.GK_ADDRESS));

            // The added keys were stored: the next start loads them from the database.
            UserPreferenceManager nextStart = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            Assert.True(nextStart.Init());
            Assert.Equal("True", nextStart.GetPreferenceValue(PreferenceKey.ENABLE_H323));
            Assert.Equal("1920", nextStart.GetPreferenceValue(PreferenceKey.SIP_INBOUND_RATE));
        }

        [Fact]
        public void LaterStartKeepsTheUsersValuesAndRestoresALostDatabaseFromItsBackup()
        {
            _data.UseProgramFolderWithPreset(PreferenceKey.GK_ADDRESS, "gk.example.test");
            Assert.True(DBManager.Instance.Initialize());
            UserPreferenceManager preferences = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            Assert.True(preferences.Init());
            preferences.GetPreferenceItem(PreferenceKey.GK_ADDRESS).ChangeValueAndNotify("gk.user.test");

            // Second start: the install preset is not applied again, and the backup is refreshed.
            Assert.True(DBManager.Instance.Initialize());
            Assert.Equal("gk.user.test", StoredValue(PreferenceKey.GK_ADDRESS));

            // The database file is emptied (its tables lost); the next start restores the backup.
            File.WriteAllBytes(SQLiteDBProvider.DBFilePath, new byte[0]);
            Assert.True(DBManager.Instance.Initialize());
            Assert.Equal("gk.user.test", StoredValue(PreferenceKey.GK_ADDRESS));
            Assert.Contains("PairHistoryTable", TableNames(SQLiteDBProvider.DBFilePath));
        }

        private static string StoredValue(PreferenceKey key)
        {
            UserPreferenceManager preferences = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            Assert.True(preferences.Init());
            return preferences.GetPreferenceValue(key);
        }

        private static HashSet<string> TableNames(string dbFile)
        {
            HashSet<string> names = new HashSet<string>();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source = " + dbFile))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
            }
            return names;
        }
    }

    /// <summary>
    /// A temp application-data folder for the client (Mono reads XDG_CONFIG_HOME on every
    /// GetFolderPath call), and the working folder the client reads ./Resources/*.xml from.
    /// Deleted on Dispose.
    /// </summary>
    internal sealed class ClientDataFolder : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "rpd-data-" + Guid.NewGuid().ToString("N"));

        public ClientDataFolder()
        {
            string home = Path.Combine(_root, "home");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RealPresence Desktop");
            // Start-up's first stage (TemporaryCheckFolderExist) creates this folder before P2.
            Directory.CreateDirectory(AppDataFolder);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        public string AppDataFolder { get; private set; }

        /// <summary>
        /// Works from a copy of the program's Resources/PreferenceInitialValue.xml in which one
        /// item is an install preset.
        /// </summary>
        public void UseProgramFolderWithPreset(PreferenceKey key, string value)
        {
            string program = Path.Combine(_root, "program");
            Directory.CreateDirectory(Path.Combine(program, "Resources"));
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "PreferenceInitialValue.xml"));
            XmlElement item = (XmlElement)doc.SelectSingleNode(string.Format("//item[@name='{0}']", key));
            item.SetAttribute("value", value);
            item.SetAttribute("modified", "true");
            doc.Save(Path.Combine(program, "Resources", "PreferenceInitialValue.xml"));
            Directory.SetCurrentDirectory(program);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
