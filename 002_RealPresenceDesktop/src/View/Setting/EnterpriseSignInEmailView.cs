/*
 * Code-behind for a user control that passes two clicks, home and resolve-address, to delegates
 * that the owning code assigns. Only the resolve path writes a debug log. The control keeps no
 * state of its own.
 */
using System.Windows;
using System.Windows.Controls;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.View.Setting {
    /// <summary>
    /// Interaction logic for EnterpriseSignInEmailView.xaml
    /// </summary>
    public partial class EnterpriseSignInEmailView : UserControl {
        /// <summary>
        /// These are public fields, not events, so an owner can replace or clear a handler with
        /// plain assignment.
        /// </summary>
        public RoutedEventHandler OnResolveAddressClicked = null;
        public RoutedEventHandler OnBackToHomeClicked = null;

        public EnterpriseSignInEmailView() {
            InitializeComponent();
        }

        private void homeBtn_Click(object sender, RoutedEventArgs e) {
            if (OnBackToHomeClicked != null) {
                OnBackToHomeClicked.Invoke(sender, e);
            }
        }

        private void OnResolveAddressClick(object sender, RoutedEventArgs e) {
            LogManager.Debug("SignInPanel::OnShowSignInDetailsClick start!");
            // The original sender and event args go through unchanged.
            if (OnResolveAddressClicked != null) {
                OnResolveAddressClicked.Invoke(sender, e);
            }
        }
    }
}
