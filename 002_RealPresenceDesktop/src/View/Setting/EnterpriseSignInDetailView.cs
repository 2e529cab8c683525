/*
 * Code-behind for a user control that logs a click on its back action, then passes the click to a
 * delegate that the owning code assigns; the control itself does no navigation.
 */
using System.Windows;
using System.Windows.Controls;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.View.Setting {
    /// <summary>
    /// Interaction logic for EnterpriseSignInDetailView.xaml
    /// </summary>
    public partial class EnterpriseSignInDetailView : UserControl {
        public RoutedEventHandler OnBackToSignInViewClicked = null;

        public EnterpriseSignInDetailView() {
            InitializeComponent();
        }

        private void OnBackToSignInViewClick(object sender, RoutedEventArgs e) {
            LogManager.Debug("SignInPanel::OnBackToSignInViewClick start!");
            // The delegate stays null until an owner assigns it, so a click before that is logged
            // and then dropped.
            if (OnBackToSignInViewClicked != null) {
                OnBackToSignInViewClicked.Invoke(sender, e);
            }
        }
    }
}
