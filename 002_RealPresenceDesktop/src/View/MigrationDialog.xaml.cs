/*
 * Asks whether to import settings from an older installed client and hands the work to a separate
 * migration tool. The caller sets CMADVersion to put the found version into the prompt. Yes starts
 * the tool from the application's own folder and shuts the application down. No records the
 * migration as done and closes with a false DialogResult.
 */
using System;
using System.Windows;

using System.IO;
using System.Diagnostics;
using RealPresenceDesktop.MigrateTool;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for MigrationDialog.xaml
    /// </summary>
    public partial class MigrationDialog : Window
    {
        private static String txtLbl = "CMAD {0} is found on your machine, do you want to import the existing settings of CMAD to RealPresence Desktop?";
        public String CMADVersion
        {
            set
            {
                // The setter only formats the prompt text; there is no getter, so the version is
                // not kept.
                txtMigration.Text = String.Format(txtLbl, value);
            }
        }

        public MigrationDialog()
        {
            InitializeComponent();
            // Fills the placeholder with an empty version so the prompt is never left without
            // text.
            CMADVersion = "";
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // Finds the tool beside the running executable rather than relative to the working
            // directory.
            String appFullPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            String exeFile = Path.Combine(appFullPath, "CMADMigrationTool.exe");
            Process exe = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo(exeFile);
            // "true" also uninstalls the old client; "false" only migrates (the tool does nothing
            // without an argument).
            startInfo.Arguments = chkUninstall.IsChecked.Value ? " true" : " false";
            exe.StartInfo = startInfo;
            exe.Start();
            // Shuts down at once without waiting for the tool, so the tool runs after this process
            // has exited.
            Application.Current.Shutdown();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            // Marks the migration as performed even though nothing was imported.
            Migrator.MarkMigerationPerformed();
            DialogResult = false;
            this.Close();
        }
    }
}
