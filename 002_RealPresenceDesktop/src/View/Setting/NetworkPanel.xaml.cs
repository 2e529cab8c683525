/*
 * Code-behind for a network settings panel whose radio-button handler asks the user to confirm
 * before NeverUseQoS is cleared on the NetworkPanelViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.Setting {

    public partial class NetworkPanel {

        public NetworkPanel() {
            InitializeComponent();
        }

        private void RadioButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Console.WriteLine(e.OriginalSource.ToString());
            NetworkPanelViewModel viewModel = this.DataContext as NetworkPanelViewModel;
            // The prompt appears only while NeverUseQoS is set; otherwise the click goes through
            // untouched.
            if (viewModel.NeverUseQoS) {
                string header = StringUtils.GetString("RPD_SETTING_USE_PROV_QOS_WARN_HEADER");
                string message = StringUtils.GetString("RPD_SETTING_USE_PROV_QOS_WARN_MSG");
                MessageBoxResult result = CustomMessageBoxHelper.Show(message, header, MessageBoxButton.OKCancel);
                // OK clears NeverUseQoS; any other result keeps it true.
                viewModel.NeverUseQoS = result != MessageBoxResult.OK;
                // Marking the preview event handled keeps the radio button from acting on the
                // click, so the view model alone sets the state.
                e.Handled = true;
            }
        }

        private void callRateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        private void h264ProfileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }
    }
}
