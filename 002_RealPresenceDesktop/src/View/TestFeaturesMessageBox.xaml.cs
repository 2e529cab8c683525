/*
 * Asks for a password before test features are enabled and reports the outcome through Result. The
 * hyperlink text comes from a string resource, and clicking it opens its URI through the shell. OK
 * closes the dialog only when the password matches a fixed literal; otherwise an error text
 * appears and the dialog stays open.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using RealPresenceDesktop.Utilities;





namespace RealPresenceDesktop.View
{
    public partial class TestFeaturesMessageBox : Window
    {
        public TestFeaturesMessageBox()
        {
            InitializeComponent();
            Run firstRun = new Run(StringUtils.GetString("RPD_SETTING_HAB_INPUTPWD_MESSAGE3"));
            hyperLink.Inlines.Add(firstRun); // Add the first hyperLink run

        }

        private MessageBoxButton _Buttons = MessageBoxButton.OK;

        /// <summary>
        /// Stays None if the window is closed without either button, so callers can tell a plain
        /// close from Cancel.
        /// </summary>
        private MessageBoxResult _Result = MessageBoxResult.None;

        internal MessageBoxResult Result
        {
            get { return _Result; }
            set { _Result = value; }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A wrong entry only shows the error text; it leaves Result unchanged and does not
            // clear the password box.
            if (!"456".Equals(password.Password))
            {
                passwordErrorTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                Result = MessageBoxResult.OK;
                Close();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passing the URI to ProcessStartInfo lets the shell open it with its default handler,
            // and Handled stops the navigation going further.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
