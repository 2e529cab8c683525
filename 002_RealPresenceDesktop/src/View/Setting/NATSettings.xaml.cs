/*
 * Checks the NAT settings fields when they lose keyboard focus, and resets the port fields to a
 * default when their reset buttons are clicked. Each check is done by the NATSettingsViewModel
 * held in DataContext. When a check fails, the handler paints the text box red and handles the
 * event. When it passes, the handler restores the saved foreground and clears ErrorMsg. All three
 * text boxes and both reset buttons share the single originalBrush field, so it holds whichever
 * non-red foreground was replaced most recently.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// Interaction logic for NATSettings.xaml
    /// </summary>
    public partial class NATSettings : UserControl
    {
        /// <summary>
        /// Stays null until some field first fails its check, which is why the restore paths test
        /// it for null before using it.
        /// </summary>
        Brush originalBrush;
        public NATSettings()
        {
            InitializeComponent();
        }

        private void udpStartPortTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(this.DataContext != null && this.DataContext is NATSettingsViewModel)
            {
                NATSettingsViewModel viewModel = this.DataContext as NATSettingsViewModel;
                if (!viewModel.checkUdpStartPort())
                {
                    // The brush is saved only when the box is not already red; otherwise a second
                    // failed check would overwrite the saved brush with red, and the original
                    // color could not be restored.
                    if (udpStartPortTextBox.Foreground != Brushes.Red)
                        originalBrush = udpStartPortTextBox.Foreground;
                    udpStartPortTextBox.Foreground = Brushes.Red;
                    // Handling the preview event cancels the focus change, so the keyboard focus
                    // stays in the invalid field until it is corrected.
                    e.Handled = true;
                }
                else
                {
                    // A blank entry that passes the check re-raises the UdpStartPort change
                    // notification, so the binding refreshes the text box from the view model's
                    // current value instead of leaving it empty.
                    if(String.IsNullOrEmpty(udpStartPortTextBox.Text.Trim()))
                        viewModel.TriggerOnPropertyChanged("UdpStartPort");

                    if (udpStartPortTextBox.Foreground == Brushes.Red)
                        udpStartPortTextBox.Foreground = originalBrush;

                    viewModel.ErrorMsg = string.Empty;
                }
            }
        }

        private void tcpStartPortTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is NATSettingsViewModel)
            {
                NATSettingsViewModel viewModel = this.DataContext as NATSettingsViewModel;
                if (!viewModel.checkTcpStartPort())
                {
                    if (tcpStartPortTextBox.Foreground != Brushes.Red)
                        originalBrush = tcpStartPortTextBox.Foreground;
                    tcpStartPortTextBox.Foreground = Brushes.Red;
                    e.Handled = true;
                }
                else
                {
                    // Same refresh as the UDP field: a blank entry that passes re-raises the
                    // TcpStartPort change notification.
                    if(String.IsNullOrEmpty(tcpStartPortTextBox.Text.Trim()))
                        viewModel.TriggerOnPropertyChanged("TcpStartPort");

                    if (tcpStartPortTextBox.Foreground == Brushes.Red)
                        tcpStartPortTextBox.Foreground = originalBrush;

                    viewModel.ErrorMsg = string.Empty;
                }
            }
        }

        private void natIPTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is NATSettingsViewModel)
            {
                NATSettingsViewModel viewModel = this.DataContext as NATSettingsViewModel;
                if (!viewModel.checkIpFormat())
                {
                    if (natIPTextBox.Foreground != Brushes.Red)
                        originalBrush = natIPTextBox.Foreground;
                    natIPTextBox.Foreground = Brushes.Red;
                    e.Handled = true;
                }
                else
                {
                    //此处要做的是还原文本框的颜色以及清除错误信息,因为检测可以重新触发.
                    if (originalBrush != null)
                        natIPTextBox.Foreground = originalBrush;
                    viewModel.ErrorMsg = string.Empty;
                }
            }
        }

        private void StackPanel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void udpPortRestButton_Click(object sender, RoutedEventArgs e)
        {
            NATSettingsViewModel viewModel = this.DataContext as NATSettingsViewModel;
            // Setting the default through the view model updates the bound text box. The lines
            // after it then undo any red color and error message left by an earlier failed check.
            viewModel.UdpStartPort = NATSettingsViewModel.DEFAULT_START_PORT;

            if(originalBrush != null)
                udpStartPortTextBox.Foreground = originalBrush;
            viewModel.ErrorMsg = string.Empty;
        }

        private void tcpPortRestButton_Click(object sender, RoutedEventArgs e)
        {
            NATSettingsViewModel viewModel = this.DataContext as NATSettingsViewModel;
            // Mirrors the UDP reset for the TCP start port, and shares the same saved brush.
            viewModel.TcpStartPort = NATSettingsViewModel.DEFAULT_START_PORT;

            if (originalBrush != null)
                tcpStartPortTextBox.Foreground = originalBrush;
            viewModel.ErrorMsg = string.Empty;
        }
    }
}
