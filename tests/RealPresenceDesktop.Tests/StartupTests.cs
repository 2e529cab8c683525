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
    /// The database and preference branch of start-up (the P2 sequence of StartupManager's
    /// start-up pipeline), run by StartupManager over the managers ModuleContext holds, on a temp
    /// application-data folder.
    /// </summary>
    public class StartupTests : IDisposable
    {
        public StartupTests()
        {
            ModelHarness.NewDataFolder();
        }

        public void Dispose()
        {
            ModelHarness.Finish();
        }

        [Fact]
        public void FirstStartCreatesTheDatabaseAppliesInstallPresetsAndAddsMissingPreferences()
        {
            // An install preset: the shipped defaults with one item flagged modified="true".
            UseProgramFolderWithPreset(PreferenceKey.GK_ADDRESS, "gk.example.test");

            Assert.True(ModelHarness.Launch());

            Assert.Equal(Path.Combine(ModelHarness.DataFolder, "RPD.s3db"), SQLiteDBProvider.DBFilePath);
            Assert.True(File.Exists(SQLiteDBProvider.DBBackupFilePath));
            Assert.Subset(TableNames(SQLiteDBProvider.DBFilePath), new HashSet<string>
            {
                "PreferenceTable", "ContactsTable", "DevicesTable", "CallHistoryGroupTable", "CallHistoryDetailTable",
                "ChatHistoryGroupTable", "ChatHistoryDetailTable", "PairHistoryTable"
            });
            Assert.Equal("gk.example.test", ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.GK_ADDRESS));

            // The keys the new database lacked were added from the shipped defaults, the H.323
            // name set to the login name, and all stored: the next start loads them.
            Assert.Equal(ModuleContext.Instance.CurrentWindowsLoginName, StoredValue(PreferenceKey.H323_DISPLAYNAME));
            Assert.Equal("True", StoredValue(PreferenceKey.ENABLE_H323));
            Assert.Equal("1920", StoredValue(PreferenceKey.SIP_INBOUND_RATE));
            Assert.Equal("gk.example.test", StoredValue(PreferenceKey.GK_ADDRESS));
            // The managers read the settings merged by the influx, which the last stage starts.
            Assert.Equal("gk.example.test", ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.GK_ADDRESS));
        }

        [Fact]
        public void LaterStartKeepsTheUsersValuesAndRestoresALostDatabaseFromItsBackup()
        {
            UseProgramFolderWithPreset(PreferenceKey.GK_ADDRESS, "gk.example.test");
            Assert.True(ModelHarness.Launch());
            ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.GK_ADDRESS).ChangeValueAndNotify("gk.user.test");

            // Second start: the install preset is not applied again, and the backup is refreshed.
            Assert.True(ModelHarness.Launch());
            Assert.Equal("gk.user.test", ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.GK_ADDRESS));

            // The database file is emptied (its tables lost); the next start restores the backup.
            File.WriteAllBytes(SQLiteDBProvider.DBFilePath, new byte[0]);
            Assert.True(ModelHarness.Launch());
            Assert.Equal("gk.user.test", ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.GK_ADDRESS));
            Assert.Contains("PairHistoryTable", TableNames(SQLiteDBProvider.DBFilePath));
        }

        /// <summary>
        /// Works from a copy of the program's Resources/PreferenceInitialValue.xml in which one
        /// item is an install preset.
        /// </summary>
        private static void UseProgramFolderWithPreset(PreferenceKey key, string value)
        {
            string program = Path.Combine(ModelHarness.DataFolder, "program");
            Directory.CreateDirectory(Path.Combine(program, "Resources"));
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "PreferenceInitialValue.xml"));
            XmlElement item = (XmlElement)doc.SelectSingleNode(string.Format("//item[@name='{0}']", key));
            item.SetAttribute("value", value);
            item.SetAttribute("modified", "true");
            doc.Save(Path.Combine(program, "Resources", "PreferenceInitialValue.xml"));
            Directory.SetCurrentDirectory(program);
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
}
