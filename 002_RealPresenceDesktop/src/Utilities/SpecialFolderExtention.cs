using System;
using System.IO;
using System.Windows;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Where the client keeps its per-user files (RPD.s3db, ProvisionData.xml, PPCIPHistory.xml,
    /// the client certificate, the log folder): "%APPDATA%\RealPresence Desktop", the folder the
    /// migrate tool (CMADMigrationTool) writes the database and its log into. The folder is not
    /// created here; StartupManager creates it at start.
    /// </summary>
    public static class SpecialFolderExtention
    {
        private const string APPLICATION_NAME = "RealPresence Desktop";

        public static string GetUserAppDataPath(this Application app)
        {
            return UserAppDataFolder;
        }

        public static string GetApplicationName(this Application app)
        {
            return APPLICATION_NAME;
        }

        /// <summary>
        /// The same folder as GetUserAppDataPath, for code that has no Application (the log).
        /// </summary>
        internal static string UserAppDataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APPLICATION_NAME);
            }
        }
    }
}
