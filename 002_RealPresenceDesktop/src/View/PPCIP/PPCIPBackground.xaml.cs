/*
 * Runs the PPCIP in-call background panel. It binds a PPCIPBackgroundViewModel as its DataContext
 * and subscribes to connection, error and call-status events from the shared smart-pairing UI
 * manager. It turns those events into hint-bar messages, connecting-bar visibility and side-bar
 * panel switches. Button clicks update the view model's selected button and flags and send mute,
 * volume, hangup or disconnect commands through it. View-model property changes come back through
 * ViewModel_PropertyChanged on the dispatcher. The view model must be bound before events are
 * registered, because registration subscribes to its PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RealPresenceDesktop.ViewModel.PPCIP;
using RealPresenceDesktop.Model.SmartPairing;
using System.ComponentModel;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.SmartPairing.PPCIP;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.View.PPCIP {

    public partial class PPCIPBackground : Grid {

        /// <summary>
        /// Looked up by resource key in the constructor; FindResource throws if the key is not
        /// found in scope.
        /// </summary>
        private Storyboard ppcipConnectStory = null;
        /// <summary>
        /// Local mute flag that muteButton_Click flips. It is refreshed whenever the view model
        /// raises IsMuted, so a mute change made elsewhere is not reversed by the next click.
        /// </summary>
        private bool _isMuted = false;
        /// <summary>
        /// Shared manager instance; the handlers below read the current smart-pairing mode and the
        /// PPCIP connection state through it.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        public PPCIPBackground()
        {
            InitializeComponent();
            // Must follow InitializeComponent so that resources declared in the markup can be
            // found.
            ppcipConnectStory = (Storyboard)this.FindResource("PPCIPStartupStoryboard");
            // Binding runs before event registration: registerEvents reads ViewModel from
            // DataContext, which is null until doBinding sets it.
            doInit();
        }


        private void doInit()
        {
            doBinding();
            registerEvents();
        }


        private void doBinding()
        {
            // The view model receives this control itself, not only data.
            PPCIPBackgroundViewModel viewModel = new PPCIPBackgroundViewModel(this);
            this.DataContext = viewModel;

        }

        private void unregisterEvents()
        {
            smartPairingUIMgr.RoomDeviceConnected -= new EventHandler(smartPairingUIMgr_RoomDeviceConnected);
            smartPairingUIMgr.RoomDeviceDisconnected -= new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);

            smartPairingUIMgr.SmartPairingManager.PPCIP.RoomDeviceConnectErrored -= new EventHandler<RoomDeviceConnectErrorEventArgs>(PPCIP_RoomDeviceConnectErrored);

            smartPairingUIMgr.PPCIPInRoomControlConnectTimeout -= new EventHandler(smartPairingUIMgr_PPCIPInRoomControlConnectTimeout);
            smartPairingUIMgr.RoomDeviceCallStatusChanged -= new EventHandler<RoomDeviceCallStatusChangedEventArgs>(smartPairingUIMgr_RoomDeviceCallStatusChanged);

            smartPairingUIMgr.PPCIPConnectedInRoomControl -= new EventHandler(smartPairingUIMgr_PPCIPConnectedInRoomControl);
            smartPairingUIMgr.PPCIPDisconnectedInRoomControl -= new EventHandler(smartPairingUIMgr_PPCIPDisconnectedInRoomControl);

            this.ViewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        private void registerEvents()
        {
            // Removing a handler that is not attached is a no-op in C#. Unsubscribing first means
            // calling this twice still leaves one subscription per event, not duplicate handlers.
            unregisterEvents();

            smartPairingUIMgr.RoomDeviceConnected += new EventHandler(smartPairingUIMgr_RoomDeviceConnected);
            smartPairingUIMgr.RoomDeviceDisconnected += new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);
            smartPairingUIMgr.SmartPairingManager.PPCIP.RoomDeviceConnectErrored += new EventHandler<RoomDeviceConnectErrorEventArgs>(PPCIP_RoomDeviceConnectErrored);

            smartPairingUIMgr.PPCIPInRoomControlConnectTimeout += new EventHandler(smartPairingUIMgr_PPCIPInRoomControlConnectTimeout);
            smartPairingUIMgr.RoomDeviceCallStatusChanged += new EventHandler<RoomDeviceCallStatusChangedEventArgs>(smartPairingUIMgr_RoomDeviceCallStatusChanged);

            smartPairingUIMgr.PPCIPConnectedInRoomControl += new EventHandler(smartPairingUIMgr_PPCIPConnectedInRoomControl);
            smartPairingUIMgr.PPCIPDisconnectedInRoomControl += new EventHandler(smartPairingUIMgr_PPCIPDisconnectedInRoomControl);

            this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        /// <summary>
        /// A room-control connect timeout shows the same unknown-error text as
        /// PPCIP_RoomDeviceConnectErrored does for unknownError.
        /// </summary>
        private void smartPairingUIMgr_PPCIPInRoomControlConnectTimeout(object sender, EventArgs e)
        {
            String msg = StringUtils.GetString("RPD_PPCIP_UNKNOWN");
            hintBar.ShowHint(msg, true, true);
        }

        /// <summary>
        /// When the room-control PPCIP link drops, the side bar returns to the main panel.
        /// </summary>
        private void smartPairingUIMgr_PPCIPDisconnectedInRoomControl(object sender, EventArgs e)
        {
            ViewUtils.ShowPanelInSideBar("MainPanel", true);
        }

        private void smartPairingUIMgr_PPCIPConnectedInRoomControl(object sender, EventArgs e)
        {
            showShareAppListPanel();
        }

        void PPCIP_RoomDeviceConnectErrored(object sender, RoomDeviceConnectErrorEventArgs e)
        {
            // Errors only produce a hint in RoomControl mode and only for deviceBusy or
            // unknownError; any other error, or any error in another mode, is ignored here.
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl
                && e.Error == PPCIPError.deviceBusy)
            {
                String msg = StringUtils.GetString("RPD_PPCIP_FAREND_BUSY");
                hintBar.ShowHint(msg, true, true);
            }
            else if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl
                    && e.Error == PPCIPError.unknownError)
            {
                String msg = StringUtils.GetString("RPD_PPCIP_UNKNOWN");
                hintBar.ShowHint(msg, true, true);
            }
        }

        void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            // Only PPCIP mode reacts; the side bar goes back to the main panel.
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
            {
                ViewUtils.ShowPanelInSideBar("MainPanel", true);
            }
        }

        void smartPairingUIMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            // In PPCIP mode a new connection switches the side bar to the share-apps list, hides
            // the side toolbar if it exists, and marks the content button as selected.
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
            {
                showShareAppListPanel();

                if (ViewUtils.WPFWindow().sideViewToolbar != null)
                {
                    ViewUtils.WPFWindow().sideViewToolbar.Visibility = System.Windows.Visibility.Hidden;
                }

                this.ViewModel.CurrentSelectedButton = CurrentSelectedButton.ContentButton;
            }
            else if ( smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl )
            {

            }
         }

        private void smartPairingUIMgr_RoomDeviceCallStatusChanged(object sender, RoomDeviceCallStatusChangedEventArgs e)
        {

            String callAddress = ViewUtils.WPFWindow().siderBar.MainPanel.dialpadPanel.CallAddress;
            
            String hint;
            // Ringing and Incoming show a hint and the connecting bar. Connected and Disconnected
            // show a hint that fades and collapse the bar. Connecting and Disconnecting leave the
            // UI unchanged.
            switch (e.Status)
            {
                case RoomDeviceCallStatus.Ringing:
                    //Call to address...
                     hint = StringUtils.GetString("RPD_CONN_CONNECTING");
                     hintBar.ShowHint(hint, false, false);
                     connectingBar.Visibility = Visibility.Visible;
                     break;
                case RoomDeviceCallStatus.Incoming:
                     //Call to local...
                      hint = StringUtils.GetString("RPD_SMARTPAIRING_INCOMING_CALL");
                      hintBar.ShowHint(hint, false, false);
                      connectingBar.Visibility = Visibility.Visible;
                      break;
                case RoomDeviceCallStatus.Disconnecting:
                      break;
                case RoomDeviceCallStatus.Disconnected:
                      hint = "";
                      // IsOutgoingCall selects which disconnect message is shown, so outgoing and
                      // incoming calls get different texts.
                      if (this.ViewModel.IsOutgoingCall)
                      {
                          hint = StringUtils.GetString("RPD_SMARTPAIRING_OUTGOINGCALL_DISCONNECT");
                      }
                      else
                      {
                          hint = StringUtils.GetString("RPD_SMARTPAIRING_INCOMINGCALL_DISCONNECT");
                      }
                      hintBar.ShowHint(hint, false, false);
                      hintBar.fadeOut();
                      connectingBar.Visibility = Visibility.Collapsed;
                     break;
                case RoomDeviceCallStatus.Connecting:
                     //discard it
                     break;
                case RoomDeviceCallStatus.Connected:
                     //Connected...
                     hint = StringUtils.GetString("RPD_SMARTING_CONNECTED");
                     hintBar.ShowHint(hint, false, false);
                     hintBar.fadeOut();
                     connectingBar.Visibility = Visibility.Collapsed;
                     break;

            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // BeginInvoke queues the handling onto this control's dispatcher thread so it can
            // touch WPF elements. It runs later, so it reads the view-model values current at that
            // time.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                switch (e.PropertyName)
                {
                    case "CurrentSelectedButton":
                        handleButtonSelectedStateChanged(this.ViewModel.CurrentSelectedButton);
                        break;
                    case "IsMuted":
                        this._isMuted = this.ViewModel.IsMuted;
                        break;
                    case "PPCIPPasswordErrLabelVisibility":
                        // The invalid-password hint needs both the error label visible and
                        // NeedShowIncorrectPasswordErr set. Hiding the label hides the hint
                        // whatever the flag is.
                        if (this.ViewModel.PPCIPPasswordErrLabelVisibility == System.Windows.Visibility.Visible)
                        {
                            if(this.ViewModel.NeedShowIncorrectPasswordErr)
                                this.hintBar.ShowHint(StringUtils.GetString("RPD_PPCIP_INVALID_PASSWORD"), false, false);
                        }
                        else
                        {
                            this.hintBar.HideHint(false);
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// Hides the main panel first, then shows the share-apps view, which is looked up by its
        /// enum name.
        /// </summary>
        private void showShareAppListPanel()
        {
            ViewUtils.ShowPanelInSideBar("MainPanel",false);
            ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.ShareAppsView.ToString(),true);            
        }

        private void handleButtonSelectedStateChanged(CurrentSelectedButton button) {
            switch(button){
                case CurrentSelectedButton.AddCallButton:
                    break;
                case CurrentSelectedButton.ContentButton: 
                    break;
                case CurrentSelectedButton.DTMFButton: 
                    break;

            }

            // The volume bar follows the selection: selecting any button other than the volume
            // button hides it, and selecting the volume button shows it.
            if (this.ViewModel.CurrentSelectedButton != CurrentSelectedButton.VolumeButton)
            {
                // possibly user clisk other button
                this.ViewModel.IsShowVolumeBar = false;
            }
            else
            {
                this.ViewModel.IsShowVolumeBar = true;
            }
        }

        private void contentButton_Click(object sender, RoutedEventArgs e)
        {
           


            // If PPCIP is disconnected, it reconnects to the address the PPCIP panel last
            // connected to before trying to show the content panel.
            if(smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus
                 == RoomDeviceConnectionStatus.Disconnected)
            {

                String availableAddress = ViewUtils.WPFWindow().siderBar.MainPanel.ppcipMainView.ppcipPanel.ViewModel.ConnectedAddress;
                String password = "";
                SmartPairingHistoryItem item = smartPairingUIMgr.SmartPairingManager.HistoryManager.FindHistoryItemByAddress(availableAddress);

                // A history entry's password wins only when it is non-null and non-empty. For
                // example, an entry with an empty password falls back to LastTryPPCIPPassword.
                if( (item != null) && (item.PPCIPPassword != null) && item.PPCIPPassword.Length > 0)
                {
                     password = item.PPCIPPassword;
                }
                else
                {
                     password = ViewUtils.WPFWindow().siderBar.MainPanel.ppcipMainView.ppcipPanel.ViewModel.LastTryPPCIPPassword;
                }

                // Both password sources are passed through AESCryptoUtil.Decrypt, so each is
                // expected in encrypted form.
                smartPairingUIMgr.SmartPairingManager.PPCIP.Connect(String.Empty, AESCryptoUtil.Decrypt(password), availableAddress);
           }

            // The share-apps panel opens when the link is connected or content is already playing.
            // Otherwise only the selected button changes.
            if ((smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus
                == RoomDeviceConnectionStatus.Connected)
             || (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus
               == PlayContentStatus.Playing))
            {
                showShareAppListPanel();

                if (ViewUtils.WPFWindow().sideViewToolbar != null)
                {
                    ViewUtils.WPFWindow().sideViewToolbar.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            this.ViewModel.CurrentSelectedButton = CurrentSelectedButton.ContentButton;
        }

        private void addCallButton_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils.ShowPanelInSideBar("MainPanel", true);
            this.ViewModel.CurrentSelectedButton = CurrentSelectedButton.AddCallButton;
        }

        private void muteButton_Click(object sender, RoutedEventArgs e)
        {
            // The mute button is disabled before the command goes out. The local flag is flipped
            // and copied to the view model before the matching command is sent.
            this.ViewModel.IsMuteButtonEnabled = false;
            _isMuted = !_isMuted;
            this.ViewModel.IsMuted = _isMuted;
            if (this._isMuted)
            {
                this.ViewModel.SendMuteCommand();    
            }
            else
            {
                this.ViewModel.SendUnmuteCommand();
            }
 
            this.ViewModel.CurrentSelectedButton = CurrentSelectedButton.MuteButton;
        }

        private void VolumeButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the bar first. Setting CurrentSelectedButton then triggers
            // handleButtonSelectedStateChanged through the dispatcher, and that sets
            // IsShowVolumeBar to true for the volume button.
            this.ViewModel.IsShowVolumeBar = !this.ViewModel.IsShowVolumeBar;
            this.ViewModel.CurrentSelectedButton = CurrentSelectedButton.VolumeButton;
        }

        private void dtmfButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears and focuses the DTMF key box before the send-DTMF view is shown in place of
            // the main panel.
            ViewUtils.GetSidebar().sendDTMFView.dtmfKeys.Text = "";
            ViewUtils.GetSidebar().sendDTMFView.dtmfKeys.Focus();

            this.ViewModel.IsShowDTMF = !this.ViewModel.IsShowDTMF;
            ViewUtils.ShowPanelInSideBar("MainPanel", false);
            ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.SendDTMFView.ToString(), true);

            this.ViewModel.CurrentSelectedButton = CurrentSelectedButton.DTMFButton;
            
        }

        private void hangupButton_Click(object sender, RoutedEventArgs e)
        {
            // The hangup button is disabled before the command is sent.
            this.ViewModel.IsHangupButtonEnabled = false;
            this.ViewModel.SendHangupCommand();                  
        }

        private void disconnectButton_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsDisconnectButtonEnabled = false;

            // we should always send disconnect command to remote device event it's disconnected 
            this.ViewModel.SendDisconnectCommand();

            // The local PPCIP link is torn down only if it is not already disconnected. The remote
            // command above is sent either way.
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus != RoomDeviceConnectionStatus.Disconnected)
            {
                smartPairingUIMgr.SmartPairingManager.PPCIP.Disconnect();
            }

            // An open password prompt is hidden through the view model.
            if (ppcipPasswdInputBox.Visibility == System.Windows.Visibility.Visible)
            {
                this.ViewModel.PPCIPPasswdInputBoxVisibility = System.Windows.Visibility.Hidden;
            }
            // Shows an empty hint and then fades it, which clears any message left from the
            // session.
            hintBar.ShowHint("", false, false);
            hintBar.fadeOut();
        }

        public PPCIPBackgroundViewModel ViewModel
        {
            // The as cast returns null if DataContext holds anything other than a
            // PPCIPBackgroundViewModel.
            get { return this.DataContext as PPCIPBackgroundViewModel; }
        }

        /// <summary>
        /// During a thumb drag this only logs values. The volume is sent once, on drag completion, so the
        /// device is not flooded with commands. Track clicks and key presses send the volume at once.
        /// </summary>
        private void volumeBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Console.WriteLine("value changed to {0}", e.NewValue );
            // Requiring mouse capture or keyboard focus within the slider keeps value changes made
            // in code, such as binding updates, from sending a volume command.
            if (this.ViewModel != null
                && !(System.Windows.Input.Mouse.Captured is System.Windows.Controls.Primitives.Thumb)
                && (volumeBar.IsMouseCaptureWithin || volumeBar.IsKeyboardFocusWithin))
            {
                this.ViewModel.SendSetVolumeCommand((int)volumeBar.Value);
            }
        }

        private void volumeBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The cast truncates, so a thumb left at 42.7 sends 42.
            int volume = (int)volumeBar.Value;
            this.ViewModel.SendSetVolumeCommand(volume);
        }
    }
}
