/*
 * Child panel where the user enters an address and password and pairs in the mode chosen by the
 * parent panel, PPCIP or RoomControl. ConnectBtn_Click acts as a toggle. When the manager's status
 * is Disconnected or Disconnecting, it checks the combo-box text and calls the view model's
 * connect method for that mode; otherwise it disconnects. Passwords are encrypted with
 * AESCryptoUtil before being passed on, and history entries are decrypted into the password box.
 * The manager's connect and disconnect events swap sidebar views and expand a compact window.
 */
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.PPCIP;
using RealPresenceDesktop.ViewModel.Setting;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
namespace RealPresenceDesktop.View.PPCIP
{
    /// <summary>
    /// Interaction logic for PPCIPPanel.xaml
    /// </summary>
    public partial class PPCIPPanel: UserControl
    {
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        /// <summary>
        /// Public so PPCIPMainPanel can clear it on Back; it is what tells a password retry apart
        /// from a first try at a new room address.
        /// </summary>
        public string _lastTryRoomControlAddress = "";
        public PPCIPPanel()
        {
            InitializeComponent();
            
            this.DataContext = new PPCIPPanelViewModel();
            // The handlers are subscribed on the shared manager, so they fire for connections
            // started from any panel.
            registerEvents();
        }

        private void unregisterEvents()
        {
            smartPairingUIMgr.RoomDeviceConnected -= new EventHandler(smartPairingUIMgr_RoomDeviceConnected);
            smartPairingUIMgr.RoomDeviceDisconnected -= new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);
            TxtPassword.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(TxtPassword_IsVisibleChanged);
        }

        private void registerEvents()
        {
            unregisterEvents();

            smartPairingUIMgr.RoomDeviceConnected += new EventHandler(smartPairingUIMgr_RoomDeviceConnected);
            smartPairingUIMgr.RoomDeviceDisconnected += new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);
            TxtPassword.IsVisibleChanged += new DependencyPropertyChangedEventHandler(TxtPassword_IsVisibleChanged);
        }

        

        private void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            // Runs on every disconnect, whatever the mode, returning the sidebar to the main
            // panel.
            ViewUtils.ShowPanelInSideBar("MainPanel", true);
        }

        private void smartPairingUIMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            // Only PPCIP swaps the sidebar to the share-apps view; both modes expand a compact
            // window.
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
            {   
                // we will share content
                ViewUtils.ShowPanelInSideBar("MainPanel", false);
                ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.ShareAppsView.ToString(), true);

                WPFWindow wpfWindow = ViewUtils.WPFWindow();
                if (wpfWindow != null)
                {
                    if (wpfWindow.IsCompact)
                    {
                        // The dial pad's flag is set from the window's IsCompact read after the
                        // click, not assumed.
                        wpfWindow.CompactButtonClick();

                        DialPadView dialpadView = wpfWindow.siderBar.MainPanel;

                        dialpadView.ViewModel.IsWindowCompact = !ViewUtils.WPFWindow().IsCompact;
                    }
                }
            }
            else if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
            {
                WPFWindow wpfWindow = ViewUtils.WPFWindow();
                if (wpfWindow != null)
                {
                    if (wpfWindow.IsCompact)
                    {
                        wpfWindow.CompactButtonClick();

                        DialPadView dialpadView = wpfWindow.siderBar.MainPanel;

                        dialpadView.ViewModel.IsWindowCompact = !ViewUtils.WPFWindow().IsCompact;
                    }
                }
            }
        }

        private void TxtPassword_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on both hide and show; the Visibility check clears the box
            // only when it appears.
            if (this.TxtPassword.Visibility == Visibility.Visible)
            {
                this.TxtPassword.Password = "";
            }
        }

        private void OnAutoDetectedListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem itemSelected = sender as ListBoxItem;
            // Copies the picked device's address into CmbIP, which is the text ConnectBtn_Click
            // later reads.
            if (itemSelected != null && itemSelected.Content != null)
                this.CmbIP.Text = ((SmartPairingItem)itemSelected.Content).Address;
        }

        private void connectPPCIP(string ip)
        {
            // Encrypted before any check; if ip is empty nothing is sent and no error is shown.
            string newPasswd = TxtPassword.Password;
            newPasswd = AESCryptoUtil.Encrypt(newPasswd);

            if (!string.IsNullOrEmpty(ip))
            {
                // Accepts dotted parts of 0 to 255; a failed match sets an error message and skips
                // the connect.
                Regex reg = new Regex(@"((?:(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d)))\.){3}(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d))))");
                if (!reg.IsMatch(ip))
                {
                    this.ViewModel.ErrorMessage = StringUtils.GetString("RPD_PPCIP_ERROR_INVALIDIPFORMAT");
                    return;
                }

                this.ViewModel.ConnectPPCIP("RPD-WIN", newPasswd, ip);
            }
        }

        private void disconnectPPCIP()
        {
            this.ViewModel.DisconnectPPCIP();
        }

        private void connectRoomControl(string ip)
        {
            bool isTryNewRoomControl = false;
            if (ip != _lastTryRoomControlAddress)
            {
                isTryNewRoomControl = true;

                if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl && smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnected && smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnecting)
                {
                    // disconnect before connecting when select a new ip or input a new one
                    this.disconnectRoomControl();
                }
            }

            if (this.ViewModel.NeedPassword && !isTryNewRoomControl)
            {
                string pin = TxtPassword.Password;

                // encrypt the password before communication
                pin = AESCryptoUtil.Encrypt(pin);

                this.ViewModel.SendRoomDevicePassword(pin);
            }
            else
            {
                if (!string.IsNullOrEmpty(ip))
                {
                    Regex reg = new Regex(@"((?:(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d)))\.){3}(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d))))");
                    if (!reg.IsMatch(ip))
                    {
                        this.ViewModel.ErrorMessage = StringUtils.GetString("RPD_PPCIP_ERROR_INVALIDIPFORMAT");
                        return;
                    }

                    this.ViewModel.ConnectRoomControl(ip);
                    // Recorded only after a connect call, so an empty or rejected address leaves
                    // the last try unchanged.
                    _lastTryRoomControlAddress = ip;
                }
            }
        }

        private void disconnectRoomControl()
        {
            this.ViewModel.DisconnectRoomControl();
        }

        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // if not connected or is disconnecting
                if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Disconnected || smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Disconnecting)
                {
                    // connect
                    if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
                    {
                        this.connectPPCIP(this.CmbIP.Text);
                    }
                    else if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
                    {
                        connectRoomControl(this.CmbIP.Text);
                    }
                }
                else
                {
                    // disconnect
                    if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
                    {
                        this.disconnectPPCIP();
                    }
                    else if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
                    {
                        this.disconnectRoomControl();
                    }
                }
            }
            catch (Exception ignored)
            {
                // Any failure is only written to the debug log; the button shows no error to the
                // user.
                LogManager.Debug("When connect in smartpairing, catch exception. ex: " + ignored.Message);
            }
        }

        // recent ips selection
        private void RecentIPs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SmartPairingHistoryItem item = null;
            string pp = "";

            // Maps the clicked Border's data item to its ComboBoxItem container to reach the
            // SmartPairingHistoryItem; with no history, item stays null and nothing changes.
            if (ViewModel.SmartPairingHistories.Count > 0)
            {
                Border resourceItem = sender as Border;
                object data = resourceItem.DataContext;
                ComboBoxItem lbi = CmbIP.ItemContainerGenerator.ContainerFromItem(data) as ComboBoxItem;
                item = lbi.DataContext as SmartPairingHistoryItem;
            }

            if (item != null)
            {
                // Each history entry stores separate passwords for the two modes, so the current
                // mode picks which one fills the box.
                if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
                {
                    pp = item.PPCIPPassword;
                }
                else if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
                {
                    pp = item.RoomControlPassword;
                }

                // History keeps the encrypted form, and the box takes the plain password that
                // connecting encrypts.
                this.TxtPassword.Password = AESCryptoUtil.Decrypt(pp);
                pp = AESCryptoUtil.Encrypt(pp);
            }
        }

        public PPCIPPanelViewModel ViewModel
        {
            get { return this.DataContext as PPCIPPanelViewModel; }
        }
    }
}
