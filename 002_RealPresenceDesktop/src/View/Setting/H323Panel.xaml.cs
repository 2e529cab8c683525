/*
 * Settings-panel code-behind: clicking the label wired in Connect flips EnableH323Call on the
 * panel's H323PanelViewModel.
 */
using System.Windows;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.Setting {

    public partial class H323Panel {

        public H323Panel() {
            InitializeComponent();
        }

        private void EnableH323LabelClicked(object sender, RoutedEventArgs e) {
            // A DataContext of any other type makes this cast throw.
            H323PanelViewModel viewModel = (H323PanelViewModel)this.DataContext;
            viewModel.EnableH323Call = !viewModel.EnableH323Call;
        }
    }
}
