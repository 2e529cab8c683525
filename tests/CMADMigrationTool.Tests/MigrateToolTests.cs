/*
 * These tests run the migration executable as a child process, with HOME pointed at a temporary
 * folder that is new for each test instance. That way the application data folder, the database
 * and Mono's file-based registry all sit under a folder that Dispose deletes. Each test first
 * seeds the old client's XML files, the NeedMerge flag or a database file, and then calls RunTool
 * with the command-line argument. Afterwards it checks the database through short-lived SQLite
 * connections (Open, Execute, Scalar, Rows), the flag file, and the logs that the scripted client
 * and msiexec leave behind.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CMADMigrationTool.Tests
{
    /// <summary>
    /// Each test starts CMADMigrationTool.exe as the migration is started for real, with HOME (and
    /// so the application data folder and Mono's registry) pointed at a new temporary folder.
    /// </summary>
    public class MigrateToolTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid, formatted as 32 hex digits
        /// without dashes, gives every test its own home folder.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "migrate-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Mono resolves ApplicationData to HOME/.config when XDG_CONFIG_HOME is unset, which is
        /// why RunTool removes that variable.
        /// </summary>
        private string AppData { get { return Path.Combine(home, ".config"); } }
        private string OldClient { get { return Path.Combine(AppData, "Dratavia CMA Desktop"); } }
        private string Database { get { return Path.Combine(AppData, "RealPresence Desktop", "RPD.s3db"); } }
        /// <summary>
        /// RunTool passes this path to the tool as MSIEXEC_LOG; if the file is absent, no uninstall
        /// command was run.
        /// </summary>
        private string MsiexecLog { get { return Path.Combine(home, "msiexec.log"); } }
        /// <summary>
        /// The shell script that RunTool writes as RealPresenceDesktop.exe appends a line here, so
        /// the file only exists once the tool has started the client.
        /// </summary>
        private string ClientLog { get { return Path.Combine(home, "client.log"); } }
        /// <summary>
        /// Mono keeps each registry key as a values.xml file under ~/.mono/registry, and the key
        /// names in that path are lowercase.
        /// </summary>
        private string RegistryValues
        {
            get { return Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "dratavia", "realpresence desktop", "values.xml"); }
        }

        public void Dispose()
        {
            // The recursive delete removes the seeded data, the copied binaries, the database and
            // the logs together.
            Directory.Delete(home, true);
        }

        [Fact]
        public void WithoutArgumentNothingIsMigrated()
        {
            MakeOldClientData();
            SetNeedMerge(1);

            RunTool(null);

            // With no argument the tool creates no database, and the flag stays at 1; ">1<"
            // matches the text of the value element.
            Assert.False(File.Exists(Database));
            Assert.Contains(">1<", File.ReadAllText(RegistryValues));
        }

        [Fact]
        public void FalseMigratesSettingsAndContactsOnce()
        {
            MakeOldClientData();
            SetNeedMerge(1);

            RunTool("false");

            // The database gets the same user_version here as in the upgrade test and the
            // replacement test.
            Assert.Equal(30400L, Scalar("pragma user_version"));
            // In configuration.xml, networkCallRate 384 becomes CALLRATE384, isRememberPassword
            // "enable" becomes "True", and specCmaServerIpAddress is used because cmaServerType is
            // "specify".
            Assert.Equal("CALLRATE384", Scalar("SELECT Value FROM PreferenceTable WHERE Key = 'DEFAULT_CALL_RATE'"));
            Assert.Equal("True", Scalar("SELECT Value FROM PreferenceTable WHERE Key = 'IS_SAVING_CMA_PASSWORD'"));
            Assert.Equal("cma.example.com", Scalar("SELECT Value FROM PreferenceTable WHERE Key = 'CMA_SERVER_ADDRESS'"));
            Assert.Equal(new[] { "Jane|Doe|sip:jane@example.com", "John|Smith|sip:john@example.com" },
                Rows("SELECT c.LDAP_FirstName || '|' || c.LDAP_LastName || '|' || d.SIPURI FROM \"ContactsTable_alice@example.com\" c " +
                     "JOIN \"DevicesTable_alice@example.com\" d ON d.ContactID = c.ID ORDER BY c.LDAP_FirstName"));
            // Bob's folder has no LocalDirectory.xml, so no table ends with his address; table
            // names use the part of the folder name after the first dot.
            Assert.Equal(0L, Scalar("SELECT count(*) FROM sqlite_master WHERE name LIKE '%bob@example.com'"));
            // After the migration the flag in the registry file reads 0.
            Assert.Contains(">0<", File.ReadAllText(RegistryValues));
            // The argument "false" migrates without uninstalling.
            Assert.False(File.Exists(MsiexecLog));
            // The client is started without waiting for it.
            for (int i = 0; i < 50 && !File.Exists(ClientLog); i++)
            {
                // This polls up to 50 times at 100 ms, about 5 seconds, for the log line of the
                // client that was started without waiting.
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(File.Exists(ClientLog), "the client was not started again");

            // The flag is now 0: a second run leaves the contacts as they are.
            RunTool("false");
            // The count is still 2 and not 4, so the second run imported nothing.
            Assert.Equal(2L, Scalar("SELECT count(*) FROM \"ContactsTable_alice@example.com\""));
        }

        [Fact]
        public void OneWordAndRepeatedNamesAreEachImportedWithTheirOwnDevice()
        {
            MakeOldClientData();
            // This replaces alice's directory with two identical names that have different
            // addresses, a one-word name ending in a comma, and a name with a trailing space.
            File.WriteAllText(Path.Combine(OldClient, "abc.alice@example.com", "LocalDirectory.xml"),
                "<Directory><LocalUser>" +
                "<localUser><displayName>John Smith</displayName><sipURL>sip:john1@example.com</sipURL></localUser>" +
                "<localUser><displayName>John Smith</displayName><sipURL>sip:john2@example.com</sipURL></localUser>" +
                "<localUser><displayName>Smith,</displayName><sipURL>sip:smith@example.com</sipURL></localUser>" +
                "<localUser><displayName>Jane </displayName><sipURL>sip:jane@example.com</sipURL></localUser>" +
                "</LocalUser></Directory>");
            SetNeedMerge(1);

            RunTool("false");

            // The rows are ordered by SIPURI. "Jane " keeps the literal text "(null)" as last
            // name; a real SQL NULL would make the whole concatenation NULL, and GetString would
            // fail. "Smith," gives the first name Smith and an empty last name.
            Assert.Equal(new[] { "Jane|(null)|sip:jane@example.com", "John|Smith|sip:john1@example.com", "John|Smith|sip:john2@example.com", "Smith||sip:smith@example.com" },
                Rows("SELECT c.LDAP_FirstName || '|' || c.LDAP_LastName || '|' || d.SIPURI FROM \"ContactsTable_alice@example.com\" c " +
                     "JOIN \"DevicesTable_alice@example.com\" d ON d.ContactID = c.ID ORDER BY d.SIPURI"));
            // Four distinct ContactIDs show that the two "John Smith" entries were not merged.
            Assert.Equal(4L, Scalar("SELECT count(DISTINCT ContactID) FROM \"DevicesTable_alice@example.com\""));
        }

        [Fact]
        public void TrueMigratesThenUninstallsTheOldClient()
        {
            MakeOldClientData();
            SetNeedMerge(1);

            // The capitalised "True" also migrates, and then uninstalls the old client.
            RunTool("True");

            Assert.Equal(16L, Scalar("SELECT count(*) FROM PreferenceTable"));
            // The log holds the uninstall command line, and Trim drops the trailing newline.
            Assert.Equal("msiexec.exe /passive /x {9F67C6B4-CDD6-4B20-B866-049D321F3530}", File.ReadAllText(MsiexecLog).Trim());
        }

        [Fact]
        public void OlderDatabaseIsUpgradedToCurrentVersion()
        {
            // This builds an older database by hand: user_version 10000, part of the tables, and a
            // per-user DevicesTable for bob.
            Directory.CreateDirectory(Path.GetDirectoryName(Database));
            SQLiteConnection.CreateFile(Database);
            Execute("CREATE TABLE ContactsTable (ID INTEGER PRIMARY KEY, LDAP_UserName TEXT)",
                "CREATE TABLE CallHistoryDetailTable (ID INTEGER PRIMARY KEY)",
                "CREATE TABLE DevicesTable (ID INTEGER PRIMARY KEY, ContactID INTEGER)",
                "CREATE TABLE \"DevicesTable_bob@example.com\" (ID INTEGER PRIMARY KEY, ContactID INTEGER)",
                "CREATE TABLE ChatHistoryGroupTable (ID INTEGER PRIMARY KEY)",
                "INSERT INTO DevicesTable (ContactID) VALUES (7)",
                "pragma user_version = 10000");

            // The tool runs even though no old-client data or registry flag was seeded.
            RunTool("false");

            Assert.Equal(30400L, Scalar("pragma user_version"));
            // The existing row gains the new columns, with the text "(null)" in DeviceModel,
            // LastCallType and DeviceType and 0 in LastCallTime. A SQL NULL in any of them would
            // make the concatenated value NULL.
            Assert.Equal(new[] { "7|(null)|(null)|0|(null)" },
                Rows("SELECT ContactID || '|' || DeviceModel || '|' || LastCallType || '|' || LastCallTime || '|' || DeviceType FROM DevicesTable"));
            Assert.Equal(1L, Scalar("SELECT count(*) FROM pragma_table_info('DevicesTable_bob@example.com') WHERE name = 'DeviceType'"));
            Assert.Equal(1L, Scalar("SELECT count(*) FROM pragma_table_info('ContactsTable') WHERE name = 'IsCustom'"));
            Assert.Equal(1L, Scalar("SELECT count(*) FROM pragma_table_info('ChatHistoryGroupTable') WHERE name = 'LastRcvMsgResourceName'"));
        }

        [Fact]
        public void UpgradeThatFailsKeepsTheDatabase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Database));
            SQLiteConnection.CreateFile(Database);
            // This database has no DevicesTable or ChatHistoryGroupTable, so the upgrade cannot
            // complete.
            Execute("CREATE TABLE ContactsTable (ID INTEGER PRIMARY KEY, LDAP_UserName TEXT)",
                "INSERT INTO ContactsTable (LDAP_UserName) VALUES ('bob')",
                "pragma user_version = 10000");

            RunTool("false");

            // The row and the version 10000 are both unchanged, while RunTool still requires exit
            // code 0.
            Assert.Equal(new[] { "bob" }, Rows("SELECT LDAP_UserName FROM ContactsTable"));
            Assert.Equal(10000L, Scalar("pragma user_version"));
        }

        [Fact]
        public void FileThatIsNoDatabaseIsReplaced()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Database));
            // 4096 'x' characters carry no SQLite header, so the tool replaces the file with a new
            // database.
            File.WriteAllText(Database, new string('x', 4096));

            RunTool("false");

            Assert.Equal(30400L, Scalar("pragma user_version"));
        }

        private void MakeOldClientData()
        {
            // Bob's folder is left empty, and only alice gets a LocalDirectory.xml.
            Directory.CreateDirectory(Path.Combine(OldClient, "def.bob@example.com"));
            Directory.CreateDirectory(Path.Combine(OldClient, "abc.alice@example.com"));
            File.WriteAllText(Path.Combine(OldClient, "configuration.xml"),
                "<Configuration><Varies><isRememberPassword>enable</isRememberPassword><networkCallRate>384</networkCallRate>" +
                "<cmaServerType>specify</cmaServerType><specCmaServerIpAddress>cma.example.com</specCmaServerIpAddress></Varies></Configuration>");
            File.WriteAllText(Path.Combine(OldClient, "abc.alice@example.com", "LocalDirectory.xml"),
                "<Directory><LocalUser>" +
                "<localUser><displayName>John Smith</displayName><sipURL>sip:sip:john@example.com</sipURL></localUser>" +
                "<localUser><displayName>Jane Doe</displayName><sipURL>sip:jane@example.com</sipURL></localUser>" +
                "</LocalUser></Directory>");
        }

        /// <summary>Writes the flag where Mono keeps HKCU\SOFTWARE\Dratavia\RealPresence Desktop.</summary>
        private void SetNeedMerge(int value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RegistryValues));
            // This writes the XML form that Mono uses for a key's values, with NeedMerge stored as
            // an int.
            File.WriteAllText(RegistryValues, "<values>\n<value name=\"NeedMerge\"\ntype=\"int\">" + value + "</value>\n</values>\n");
        }

        private void RunTool(string argument)
        {
            // The tool runs from its own folder, beside a client that records its start.
            string folder = Path.Combine(home, "app");
            // The files are copied with overwrite set, so a second RunTool in the same test copies
            // them again without an error.
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "CMADMigrationTool.exe", "System.Data.SQLite.dll", "SQLite.Interop.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file), true);
            }
            string client = Path.Combine(folder, "RealPresenceDesktop.exe");
            // A shell script stands in for RealPresenceDesktop.exe, and chmod makes it executable
            // before the tool starts it.
            File.WriteAllText(client, "#!/bin/sh\necho started >> \"" + ClientLog + "\"\n");
            Process.Start("chmod", "+x \"" + client + "\"").WaitForExit();
            string exe = Path.Combine(folder, "CMADMigrationTool.exe");
            // Five levels up from the test output folder, stubs/msiexec is put first on PATH, so
            // the tool's msiexec call finds it before any other.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "msiexec"));
            // Under Mono the executable is started as "mono <exe> <argument>", and elsewhere it is
            // started directly. A null argument passes nothing.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + (argument ?? ""));
            // EnvironmentVariables only takes effect when UseShellExecute is false.
            info.UseShellExecute = false;
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            // MONO_IOMAP=all lets Mono resolve the backslashes and case differences in
            // Windows-style paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MSIEXEC_LOG"] = MsiexecLog;
            info.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(info))
            {
                // The tool has up to 60 seconds to exit, and every case, including the failed
                // upgrade, must end with exit code 0.
                Assert.True(process.WaitForExit(60000), "the tool did not exit");
                Assert.Equal(0, process.ExitCode);
            }
        }

        private SQLiteConnection Open()
        {
            // Pooling=False closes the file when the connection is disposed, so the tool and
            // Dispose can use or delete it.
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + Database + ";Pooling=False");
            conn.Open();
            return conn;
        }

        private void Execute(params string[] statements)
        {
            using (SQLiteConnection conn = Open())
            {
                foreach (string sql in statements)
                {
                    new SQLiteCommand(sql, conn).ExecuteNonQuery();
                }
            }
        }

        private object Scalar(string sql)
        {
            using (SQLiteConnection conn = Open())
            {
                // ExecuteScalar returns the first column of the first row, and SQLite integers
                // come back as long, hence 30400L and 2L.
                return new SQLiteCommand(sql, conn).ExecuteScalar();
            }
        }

        private List<string> Rows(string sql)
        {
            List<string> rows = new List<string>();
            using (SQLiteConnection conn = Open())
            using (SQLiteDataReader reader = new SQLiteCommand(sql, conn).ExecuteReader())
            {
                while (reader.Read())
                {
                    // The queries join their columns into one string with '|', so only column 0 is
                    // read.
                    rows.Add(reader.GetString(0));
                }
            }
            return rows;
        }
    }
}
