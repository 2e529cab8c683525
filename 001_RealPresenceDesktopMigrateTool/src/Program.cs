/*
 * Entry point of the migration tool, run with one argument that says whether to uninstall CMAD
 * afterwards. It sets up a log file in the RealPresence Desktop folder and brings the client
 * database to the current schema version before anything else. Only if the registry flag asks for
 * a merge does it migrate the CMAD config and each login user's contacts, optionally uninstall
 * CMAD, clear the flag and restart the client. Exceptions from the merge are logged and end the
 * run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace RealPresenceDesktop.MigrateTool
{
    static class Program
    {
        /// <summary>
        /// Schema version the client database must reach; SQLiteDBProvider stores it as 30400 in
        /// user_version.
        /// </summary>
        private const string CURRENT_VERSION = "3.4.0";

        /// <param name="args">command line arguments -- Silent : true or false</param>
        static void Main(string[] args)
        {
            // With no argument the tool exits before touching the database or the registry.
            if (args.Length < 1)
            {
                AppHelper.TraceInfo("No arguments, exit!");
                return;
            }
            string appdataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string rpdRootPath = Path.Combine(appdataPath, Migrator.rpdAppdataFolderName);
            // The log subfolder is created only together with a new root folder.
            if (!Directory.Exists(rpdRootPath))
            {
                Directory.CreateDirectory(rpdRootPath);
                Directory.CreateDirectory(Path.Combine(rpdRootPath, "log"));
            }
            TextWriterTraceListener writer = new TextWriterTraceListener(Path.Combine(appdataPath,
                Migrator.rpdAppdataFolderName, "log", "migration.log"), "migrator trace");
            Trace.Listeners.Add(writer);
            // AutoFlush writes each trace entry to migration.log as soon as it is made.
            Trace.AutoFlush = true;

            // Any first argument other than "true", in any letter case, means CMAD is left
            // installed.
            bool needRemove = args[0].ToLower().Equals("true");

            Migrator migrator = new Migrator();

            // Database setup runs before the merge check, and a failure ends the run with the
            // registry flag untouched, so the merge is attempted again on the next run.
            if (!SQLiteDBProvider.Initialize(migrator.RPDAppdataPath + "\\RPD.s3db", CURRENT_VERSION))
            {
                AppHelper.TraceInfo("An error occurred when migrate DB, please see previous migrate logs.");
                return;
            }

            try
            {
                AppHelper.TraceInfo("check wether need to do the merge");
                if (Migrator.IsNeedMerge())
                {
                    AppHelper.TraceInfo("check cmad data folder existance");
                    if (Directory.Exists(migrator.CMADAppdataFolder))
                    {
                        AppHelper.TraceInfo("migration has not performed");

                        AppHelper.TraceInfo("try to initalize the rpd DB");                        
                      
                        AppHelper.TraceInfo("cmad version is checked");
                        // Contacts are migrated only when the config step succeeded.
                        if (migrator.MigrateConfigFile())
                        {
                            AppHelper.TraceInfo("migrate config succeed");
                            List<string> loginUserList = migrator.GetLoginUserList();
                            if (loginUserList != null)
                            {
                                AppHelper.TraceInfo("cmad login user list got");
                                foreach (string userFolder in loginUserList)
                                {
                                    AppHelper.TraceInfo(string.Format("try to migrate contact of {0}", userFolder));
                                    migrator.MigrateForLoginUserFolder(userFolder);
                                }
                            }
                        }
                        AppHelper.TraceInfo(string.Format("have to remove CMAD--{0}",needRemove.ToString()));
                        // Uninstall is requested regardless of whether the config or contact steps
                        // succeeded.
                        if (needRemove)
                            migrator.UninstallCMAD();
                    }
                    else
                    {
                        AppHelper.TraceInfo("cmad user data not found");
                    }
                    
                    AppHelper.TraceInfo("Mark merge performed");
                    // The flag is cleared even when no CMAD folder was found, so each pending
                    // request is handled once; an exception before this point leaves the flag set.
                    Migrator.MarkMigerationPerformed();
                    // Starts the client again: its migration dialog exits once it has started this tool.
                    AppHelper.StartRPD();
                }
                else
                {
                    AppHelper.TraceInfo("no need to do the merge");
                }
            }
            catch (Exception e)
            {
                AppHelper.TraceInfo(string.Format("Error occured while migrate the data from CMAD -- {0}", e));
            }            
        }
    }
}
