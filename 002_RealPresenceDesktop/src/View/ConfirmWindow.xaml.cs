using System.Windows;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Asks whether to upgrade to the newer client version a web meeting server offers.
    /// ShowDialog returns true for Upgrade. The window's view model starts the update when the
    /// caller sees true.
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        public ConfirmWindow(WPFWindowViewModel windowViewModel, string latestVersion)
        {
            InitializeComponent();
            this.Title = StringUtils.GetString("RPD_UPDATE_CONFIRM_TITLE");
            tbMessage.Text = string.Format(StringUtils.GetString("RPD_UPDATE_CONFIRM_MSG"), latestVersion);
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("ConfirmWindow::upgrade chosen");
            this.DialogResult = true;
        }

        private void btnLater_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
