/*
 * Code-behind for a user control wired the same way as the email view. Its home and
 * resolve-address clicks are handed to delegates that the owning code assigns. The resolve click
 * is logged first, and the view makes no decisions itself.
 */
using System.Windows;
using System.Windows.Controls;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.View.Setting {
    /// <summary>
    /// Interaction logic for EnterpriseSignInServerView.xaml
    /// </summary>
    public partial class EnterpriseSignInServerView : UserControl {
        public RoutedEventHandler OnResolveAddressClicked = null;
        public RoutedEventHandler OnBackToHomeClicked = null;

        public EnterpriseSignInServerView() {
            InitializeComponent();
        }


        private void homeBtn_Click(object sender, RoutedEventArgs e) {
            // If no owner has assigned a handler, the click is ignored and nothing is logged.
            if (OnBackToHomeClicked != null) {
                OnBackToHomeClicked.Invoke(sender, e);
            }
        }

        private void OnResolveAddressClick(object sender, RoutedEventArgs e) {
            LogManager.Debug("SignInPanel::OnShowSignInDetailsClick start!");
            // A null check guards the call, so the view still works before an owner subscribes.
            if (OnResolveAddressClicked != null) {
                OnResolveAddressClicked.Invoke(sender, e);
            }
        }
    }
}
