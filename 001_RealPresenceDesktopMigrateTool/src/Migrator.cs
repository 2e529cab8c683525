/*
 * Moves a user's data from the CMAD application-data folder into the RealPresence Desktop client.
 * A Migrator instance resolves both folders under the roaming AppData folder. MigrateConfigFile
 * converts the CMAD config file, while GetLoginUserList and MigrateForLoginUserFolder carry each
 * login user's contact file into that user's contact database. UninstallCMAD removes the old
 * product through msiexec. Static helpers read and clear a per-user registry flag that says
 * whether the merge is still pending, and CheckCMADConfig reads a version from the CMAD config
 * file without needing an instance. Program runs the config step before the per-user steps and
 * clears the flag afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Sql;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;

namespace RealPresenceDesktop.MigrateTool
{
    public class Migrator
    {
        #region Properties

        /// <summary>
        /// Settable so the source folder can be pointed elsewhere after construction;
        /// GetLoginUserList and MigrateConfigFile read it at call time.
        /// </summary>
        public string CMADAppdataFolder
        {
            get
            {
                return _cmadAppdataFolder;
            }
            set
            {
                _cmadAppdataFolder = value;
            }
        }
        /// <summary>
        /// Read-only; Program builds the database path by appending RPD.s3db to this folder.
        /// </summary>
        public string RPDAppdataPath
        {
            get
            {
                return _rpdAppdataFolder;
            }
        }
            
        #endregion

        private string _cmadAppdataFolder = "";
        private string _rpdAppdataFolder = "";

        //constructor
        public Migrator()
        {
            // Both folders are resolved once here from the static folder-name fields, so changing
            // those fields later does not move an existing instance.
            string appdataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _cmadAppdataFolder = Path.Combine(appdataPath, cmadAppDataFolderName);
            _rpdAppdataFolder = Path.Combine(appdataPath, rpdAppdataFolderName);
        }

        #region Check Methods
        /// <summary>
        /// Returns true with the version text only when a line holding the version tag also
        /// contains the valid-version marker; otherwise version stays empty and false is returned.
        /// </summary>
        public static bool CheckCMADConfig(out string version)
        {
            version = "";
            string appdataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);            
            string cmadAppdataFolder = Path.Combine(appdataPath, cmadAppDataFolderName);
            AppHelper.TraceInfo(string.Format("cmad config path: {0}", cmadAppdataFolder));
            if (Directory.Exists(cmadAppdataFolder) && File.Exists(cmadAppdataFolder+"\\"+AppHelper.CMADConfigFileName))
            {
                AppHelper.TraceInfo("found cmad config file");
                // The checks above guard both the folder and the config file inside it.
                using (StreamReader reader = new StreamReader(cmadAppdataFolder+"\\"+AppHelper.CMADConfigFileName))
                {
                    // The first line is read before the loop, so each pass tests the line already
                    // in hand and then fetches the next one.
                    string line = reader.ReadLine();
                    while (!reader.EndOfStream)
                    {
                        if (line.Contains(AppHelper.CMAD_VERSION_TAG))
                        {
                            AppHelper.TraceInfo("get cmad version tag in the config file");                        
                            AppHelper.TraceInfo(line);
                            if (line.Contains(AppHelper.VALID_VERSION))
                            {
                                // Takes the text between the first '>' and the next '<': for a
                                // line "<Tag>X</Tag>", start is 5 and length is 1, giving "X".
                                int start = line.IndexOf('>') + 1;
                                int length = line.IndexOf('<',start) - start;
                                version = line.Substring(start,length);
                                AppHelper.TraceInfo("version is valid");
                                return true;
                            }
                        }
                        line = reader.ReadLine();
                    } 
                }
            }
            AppHelper.TraceInfo("the cmad version is not valid or not found");
            return false;
        }

        #endregion

        #region Migrate Methods

        /// <summary>
        /// Treats every subfolder of the CMAD folder as one login user's folder and returns their
        /// full paths; Directory.GetDirectories throws if the CMAD folder is missing, so Program
        /// checks that it exists first.
        /// </summary>
        public List<string> GetLoginUserList()
        {            
            string[] userFolders = Directory.GetDirectories(_cmadAppdataFolder);
            if (userFolders != null)
            {
                return new List<string>(userFolders);                
            }
            return null;
        }

        /// <summary>
        /// Returns false without converting anything when the config file is absent, and Program
        /// then skips the contact step; otherwise the result comes from the Config object's own
        /// merge.
        /// </summary>
        public bool MigrateConfigFile()
        {
            AppHelper.TraceInfo("start migrate config file");
            string configFile = Path.Combine(_cmadAppdataFolder, AppHelper.CMADConfigFileName);
            if (!File.Exists(configFile))
            {
                return false;
            }
            Config cmadConfig = Config.GetConfigFromCMADFile(configFile);
            bool isSuccess = cmadConfig.MirgeData();
            AppHelper.TraceInfo(string.Format("migrate config file done: {0}",isSuccess));
            return isSuccess;
        }

        public bool MigrateForLoginUserFolder(string loginuserfolder)
        {
            AppHelper.TraceInfo(string.Format("start to migrate contact in folder: {0}", loginuserfolder));
            // The presence id is the folder name after its first dot, so a folder named
            // "prefix.id" yields "id"; a name with no dot is used whole.
            string presenceid = Path.GetFileName(loginuserfolder);
            if (presenceid.Contains("."))
            {
                presenceid = presenceid.Substring(presenceid.IndexOf(".") + 1);
            }
            string contactFile = Path.Combine(loginuserfolder, AppHelper.CMADContactFileName);
            // Only a missing contact file gives false; an empty or null contact list still returns
            // true with nothing written.
            if (!File.Exists(contactFile))
            {
                return false;
            }
            List<Contact> cmadContacts = Contact.GetListFromCMADFile(contactFile);
            if (cmadContacts != null && cmadContacts.Count>0)
            {
                AppHelper.TraceInfo(string.Format("get contact done, sum: {0}", cmadContacts.Count));
                // Contacts go to the database selected by the presence id taken from the folder
                // name.
                ContactDBHelper contactDB = new ContactDBHelper(presenceid);
                contactDB.UpdateContacts(cmadContacts);                
            }
            return true;
        }

        /// <summary>
        /// Runs msiexec with /x and the CMAD product code in passive mode and blocks until the
        /// uninstaller exits; any failure to start it is logged and swallowed, so the caller
        /// continues either way.
        /// </summary>
        public void UninstallCMAD()
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo("msiexec.exe");
                info.Arguments = String.Format(" /passive /x {0}", AppHelper.CMAD_PRODUCT_CODE);
                info.UseShellExecute = true;
                p.StartInfo = info;
                p.Start();
                p.WaitForExit();
            }
            catch (Exception e)
            {
                AppHelper.TraceInfo(string.Format("Error occured while uninstall CMAD : {0}", e));            
            }                        
        }
        #endregion

        #region Migration Status - static methods

        /// <summary>
        /// True only when the HKCU key exists and its value is the DWORD 1; a missing value reads
        /// as the default 0 and gives false.
        /// </summary>
        public static bool IsNeedMerge()
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey(migrationReqKeyPath);
            if (regkey == null)
            {
                return false;
            } 
           return (int)regkey.GetValue(migrationReqValueName, 0 ) == 1 ?  true : false;
        }

        /// <summary>
        /// Writes 0 as a DWORD to the same value IsNeedMerge reads, so later runs skip the merge;
        /// Registry.SetValue creates the key if it does not exist.
        /// </summary>
        public static void MarkMigerationPerformed()
        {
            Registry.SetValue("HKEY_CURRENT_USER\\"+migrationReqKeyPath, migrationReqValueName, 0, RegistryValueKind.DWord);
        }
        #endregion

        #region Other
        public static bool checkMigrationDirectory()
        {
            return false;
        }

        /// <summary>
        /// The folder names are relative to the roaming AppData folder, and the registry path is
        /// relative to HKEY_CURRENT_USER.
        /// </summary>
        public static string cmadAppDataFolderName = "Dratavia CMA Desktop";
        public static string rpdAppdataFolderName = "RealPresence Desktop";
        public static string migrationReqKeyPath = @"SOFTWARE\Dratavia\RealPresence Desktop";
        public static string migrationReqValueName = "NeedMerge";

        #endregion
    }
}
