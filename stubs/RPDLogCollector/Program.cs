// Stand-in for the log collector the desktop client starts from its system menu. The original
// tool is not part of this code; this one puts the client's log folder into a zip file on the
// desktop and says where it is.
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace RPDLogCollector
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RealPresence Desktop", "log");
            if (!Directory.Exists(logFolder))
            {
                MessageBox.Show("No logs were found in " + logFolder + ".", "Log collector");
                return;
            }
            string zipFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                string.Format("RealPresenceDesktopLogs_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now));
            // The client keeps its log open: each file is copied through a shared read first.
            string copy = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(zipFile));
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(logFolder))
            {
                using (FileStream source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream target = File.Create(Path.Combine(copy, Path.GetFileName(file))))
                {
                    source.CopyTo(target);
                }
            }
            ZipFile.CreateFromDirectory(copy, zipFile);
            Directory.Delete(copy, true);
            MessageBox.Show("The logs were saved to " + zipFile + ".", "Log collector");
        }
    }
}
