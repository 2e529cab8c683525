/*
 * Hosts the pairing screen, where three buttons switch the shared smart-pairing manager between
 * PPCIP, RoomControl and None modes. Choosing either mode shows the one ppcipPanel child with a
 * matching title. Back tears down any live or password-pending connection, resets the child's
 * view-model fields and returns the mode to None. A PropertyChanged handler restores the default
 * title whenever CurrentPanel becomes null. init must run after InitializeComponent, because it
 * sets the DataContext that ViewModel reads.
 */
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.PPCIP;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
namespace RealPresenceDesktop.View.PPCIP
{
    /// <summary>
    /// Interaction logic for PPCIPMainPanel.xaml
    /// </summary>
    public partial class PPCIPMainPanel : UserControl
    {
        /// <summary>
        /// Obtained through the same SharedInstance call as in PPCIPPanel, which reads the mode
        /// written here when its connect button is pressed.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        public PPCIPMainPanel()
        {
            InitializeComponent();
            init();
        }

        private void doBinding()
        {
            // Must come before registerEvents: ViewModel reads DataContext, and subscribing
            // through a null ViewModel throws NullReferenceException.
            this.DataContext = new PPCIPMainViewModel(this);
        }

        private void unregisterEvents()
        {
            this.ViewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        private void registerEvents()
        {
            // Removing first keeps a single subscription if registerEvents runs twice; removing a
            // handler that isn't attached does nothing.
            unregisterEvents();

            this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        private void init()
        {
            doBinding();
            registerEvents();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentPanel":
                    handleCurrentPanelChanged();
                    break;
            }
        }

        private void handleCurrentPanelChanged()
        {
            // Only the null case is handled here; the button handlers set the title for a non-null
            // panel themselves.
            if (CurrentPanel == null)
            {
                ViewModel.MainPanelTitle = StringUtils.GetString("RPD_PPCIP_PANELTITLE");
            }
        }

        private void BackButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Clearing CurrentPanel raises PropertyChanged, so handleCurrentPanelChanged has
            // already reset the title before the disconnect logic runs.
            CurrentPanel = null;

            // Disconnect with smarter pairing
            // OR if already connected, but the ConnectionStatus turned to NotPaired because the smarter pairing remote controller is idle.
            // OR if smarter pairing password is wrong, go back, PW flag has to be cleared.
            if ((smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP && (smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnected)) ||
                (ppcipPanel.ViewModel.NeedPassword && smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode != SmartPairingMode.RoomControl))
            {
                // Taken when the mode is PPCIP and not Disconnected, or when a password is pending
                // in any mode except RoomControl, e.g. mode None with NeedPassword true.
                ppcipPanel.ViewModel.DisconnectPPCIP();
            }
            else if ((smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl && (smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnected)) ||
                ppcipPanel.ViewModel.NeedPassword)
            {
                // Taken for RoomControl with any status but Disconnected, or NeedPassword true in
                // RoomControl mode; if neither branch matches, nothing is disconnected.
                ppcipPanel.ViewModel.DisconnectRoomControl();
            }

            // Clearing _lastTryRoomControlAddress makes the next RoomControl attempt count as a
            // new address, so it connects instead of sending a password.
            ppcipPanel.ViewModel.CurrentPanel = null;

            ppcipPanel.ViewModel.NeedPassword = false;

            ppcipPanel.ViewModel.ErrorMessage = "";

            ppcipPanel._lastTryRoomControlAddress = "";

            ppcipPanel.ViewModel.PairUnPairBtnContent = StringUtils.GetString("RPD_SMARTPAIRING_PAIR");

            this.ViewModel.MainPanelTitle = StringUtils.GetString("RPD_PPCIP_PANELTITLE");

            // Set last, because both branch conditions above read the mode before it changes.
            smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode = SmartPairingMode.None;
        }

        private void RoomControlButton_Clicked(object sender, RoutedEventArgs e)
        {
            // The same child panel serves both modes; what its connect button does depends on the
            // mode set at the end of this handler.
            CurrentPanel = ppcipPanel;

            ppcipPanel.ViewModel.CurrentPanel = ppcipPanel;

            this.ViewModel.MainPanelTitle = StringUtils.GetString("RPD_SMARTPAIRING_ROOMCONTROL");

            ppcipPanel.ViewModel.PairUnPairBtnContent = StringUtils.GetString("RPD_SMARTPAIRING_PAIR");

            smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode = SmartPairingMode.RoomControl;
        }

        private void PPCIPButton_Clicked(object sender, RoutedEventArgs e)
        {
            CurrentPanel = ppcipPanel;

            ppcipPanel.ViewModel.CurrentPanel = ppcipPanel;

            this.ViewModel.MainPanelTitle = StringUtils.GetString("RPD_TOOLBAR_SHARECONTENT");

            smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode = SmartPairingMode.PPCIP;
        }

        public PPCIPMainViewModel ViewModel
        {
            get { return this.DataContext as PPCIPMainViewModel; }
        }

        public UIElement CurrentPanel
        {
            get { return this.ViewModel.CurrentPanel; }
            set
            {
                // Writes only when the reference changes, so re-selecting the panel already shown
                // leaves the view model untouched.
                if (this.ViewModel.CurrentPanel != value)
                {
                    this.ViewModel.CurrentPanel = value;
                }
            }
        }  
    }
}
