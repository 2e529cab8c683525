/*
 * Lets the user pick which of call logs, local contacts and configurations to export, then writes
 * them to a chosen XML file. Clicking Export reads the three check boxes, closes this window and
 * asks for a path with a save dialog. It then builds the XML through ImportExportManager and
 * parses and saves it with XmlDocument. Result ends as OK after a successful save, Cancel when the
 * box or the save dialog is cancelled, and None when parsing or saving throws. The check box
 * handlers keep Export disabled while all three boxes are cleared.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.ImportExport;
using RealPresenceDesktop.Utilities;
using System.Xml;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for ExportMessageBox.xaml
    /// </summary>
    public partial class ExportMessageBox : Window
    {
        /// <summary>
        /// These flags default to true and are overwritten from the check boxes on each Export
        /// click.
        /// </summary>
        private bool _bExportCallLogs = true;
        private bool _bExportLocalContacts = true;
        private bool _bExportConfigurations = true;

        private MessageBoxButton _Buttons = MessageBoxButton.OK;
        private MessageBoxResult _Result = MessageBoxResult.None;

        public ExportMessageBox()
        {
            InitializeComponent();
        }

        internal MessageBoxResult Result
        {
            get { return this._Result; }
            set { this._Result = value; }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            _bExportCallLogs = callLogCheckBox.IsChecked == true;
            _bExportLocalContacts = localContactsCheckBox.IsChecked == true;
            _bExportConfigurations = configurationCheckBox.IsChecked == true;
            // The window closes before the save dialog opens, so the rest of this handler runs
            // with this box already off the screen.
            this.Close();

            
            string dt = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            // The suggested name is RPD_UserProfile_ followed by a 14-digit local timestamp, from
            // year down to seconds, and then .xml.
            string sFileName = string.Format("{0}_{1}.xml", ("RPD_UserProfile"), dt);

            //Save XML file
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "XML Files (*.xml)|*.xml";
            sfd.FileName = sFileName;
            bool? save = sfd.ShowDialog();
            // ShowDialog returns null or false when no file was chosen, and both cases fall
            // through to Cancel.
            if (save != null && (bool)save)
            {
                string savePath = sfd.FileName;

                string root = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

                string export = string.Empty;

                // With all three parts selected, the manager's complete export is used as is. Any
                // other choice wraps the chosen fragments inside an RPD_Export root after an XML
                // declaration, always in the order call logs, contacts, configurations.
                if (_bExportCallLogs && _bExportLocalContacts && _bExportConfigurations)
                {
                    export = ImportExportManager.Instance.GetExportAllXml();                   
                }
                else
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(root);
                    builder.Append("<RPD_Export>");
                    if (_bExportCallLogs)
                    {
                        builder.Append(ImportExportManager.Instance.GetCallLogExportXmlString());
                    }
                    if (_bExportLocalContacts)
                    {
                        builder.Append(ImportExportManager.Instance.GetLocalContactsExportXmlString());
                    }
                    if (_bExportConfigurations)
                    {
                        builder.Append(ImportExportManager.Instance.GetConfigurationExportXmlString());
                    }
                    builder.Append("</RPD_Export>");
                    export = builder.ToString();
                }

                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    // Because the string is parsed before saving, malformed XML throws here and no
                    // file is written. XmlResolver is null, so no external resources named in the
                    // XML are fetched.
                    xmlDoc.LoadXml(export);
                    xmlDoc.Save(savePath);

                    string content = StringUtils.GetString("RPD_EXPORT_SUCCESS_MSG");

                    // The success text adds one line per exported part, in the same order as the
                    // export.
                    if (_bExportCallLogs)
                    {
                        content += "\n";
                        content += StringUtils.GetString("RPD_EXPORT_CALL_LOG");
                    }
                    if (_bExportLocalContacts)
                    {
                        content += "\n";
                        content += StringUtils.GetString("RPD_EXPORT_LOCAL_CONTACTS");
                    }
                    if (_bExportConfigurations)
                    {
                        content += "\n";
                        content += StringUtils.GetString("RPD_EXPORT_CONFIGURATION");
                    }

                    CustomMessageBoxHelper.Show(content, StringUtils.GetString("RPD_MENU_EXPORT"), MessageBoxButton.OK);
                }
                catch (Exception ex)
                {
                    LogManager.Debug("catch exception when save export xml file. ex message : " + ex.Message);
                    CustomMessageBoxHelper.Show(ex.Message, StringUtils.GetString("RPD_MENU_EXPORT"), MessageBoxButton.OK);
                    this.Result = MessageBoxResult.None;
                    return;
                }

                // Result is OK only when a path was chosen and the save completed.
                this.Result = MessageBoxResult.OK;
            }
            else
            {
                this.Result = MessageBoxResult.Cancel;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Export is disabled only when all three boxes are unchecked; clearing one of several
            // leaves it enabled.
            if (callLogCheckBox.IsChecked == false && localContactsCheckBox.IsChecked == false && configurationCheckBox.IsChecked == false)
            {
                btnExport.IsEnabled = false;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // btnExport can still be null when a box's Checked event fires while
            // InitializeComponent is still loading the XAML.
            if (btnExport != null)
            {
                btnExport.IsEnabled = true;
            }
        }
    }
}
