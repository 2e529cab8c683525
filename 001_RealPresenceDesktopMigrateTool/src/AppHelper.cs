/*
 * Holds shared constants, table and XML file names, a timestamped trace helper and a routine that
 * restarts the desktop client. StartRPD kills the first process with that name and waits up to two
 * seconds. It then launches the executable from the application's startup folder, and any
 * exception is traced instead of thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace RealPresenceDesktop.MigrateTool
{
    public class AppHelper
    {
        public const String CMAD_VERSION_TAG = "cmadVersion";
        public const String VALID_VERSION = ">5.2.";

        public const String CMAD_PRODUCT_CODE = "{9F67C6B4-CDD6-4B20-B866-049D321F3530}";

        public static void TraceInfo(Object message)
        {
            // String.Format calls ToString on the message, so an exception passed in is logged
            // with its full text.
            Trace.TraceInformation(String.Format("[{0}] -- {1}", DateTime.Now, message)); 
        }

        internal static void StartRPD()
        {
            try
            {
                var processList = Process.GetProcessesByName("RealPresenceDesktop");
                if (processList != null && processList.Length > 0)
                {
                    TraceInfo("rpd instace found, try to kill it!");
                    // Only the first matching process is killed, even if there are several.
                    processList[0].Kill();
                    // Waits at most 2000 ms; the start below runs whether or not the old process
                    // has exited.
                    processList[0].WaitForExit(2000);
                }
                TraceInfo("rpd is not running, start it");
                Process.Start(Path.Combine(Application.StartupPath, "RealPresenceDesktop.exe"));
            }
            catch(Exception e)
            {
                TraceInfo("Error occured while restart rpd");
                TraceInfo(e);
            }
        }

        public static string RPDDeviceTableName = "DevicesTable_";
        public static string RPDContactTableName = "ContactsTable_";
        public static string RPDConfigTalbeName = "PreferenceTable";
        public static string CMADConfigFileName = "configuration.xml";
        public static string CMADContactFileName = "LocalDirectory.xml";
    }
}
