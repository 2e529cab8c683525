/*
 * Runs the settings panel: a list box on the left picks which of thirteen settings pages is
 * visible, and the Save, Cancel, Sign In and Sign Out buttons write or drop the edits and move to
 * other views. All Pads share one SettingsViewModel singleton as their DataContext. The panel
 * listens to the view model's CallStatus, the CMA connection status, the profile editing state and
 * the music-mode preference, and hides pages or closes itself in response. Showing and closing go
 * through the window's single CentralPanel slot, and closing raises PanelClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.ViewModel.Setting;
using System.ComponentModel;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.SmartPairing;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// Interaction logic for SettingPanel.xaml
    /// </summary>
    public partial class SettingPanel : UserControl
    {
        /// <summary>
        /// Backing delegate for PanelClosed. It is changed only through the lock-free add/remove
        /// accessors and is invoked directly by ClosePanel.
        /// </summary>
        private Action<SettingPanel> panelClosedHandler;
        #region Event
        public event Action<SettingPanel> PanelClosed
        {
            add
            {
                // Lock-free subscribe: build the combined delegate, then swap it in only if the
                // field still holds the value it was built from. If another thread changed the
                // field in between, CompareExchange returns that newer value and the loop retries
                // with it.
                Action<SettingPanel> tmp = this.panelClosedHandler;
                Action<SettingPanel> tmp1;
                do
                {
                    tmp1 = tmp;
                    Action<SettingPanel> tmp2 = (Action<SettingPanel>)Delegate.Combine(tmp1, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref this.panelClosedHandler, tmp2, tmp1);
                } while (tmp != tmp1);
            }

            remove
            {
                // Same compare-and-swap retry loop as add, using Delegate.Remove so that a
                // concurrent add or remove is not lost.
                Action<SettingPanel> tmp = this.panelClosedHandler;
                Action<SettingPanel> tmp1;
                do
                {
                    tmp1 = tmp;
                    Action<SettingPanel> tmp2 = (Action<SettingPanel>)Delegate.Remove(tmp1, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref this.panelClosedHandler, tmp2, tmp1);
                } while (tmp != tmp1);
            }
        }
        #endregion Event
        /// <summary>
        /// Index of the last page that passed validation. setListBox_SelectionChanged compares
        /// against it and uses it to undo a rejected selection.
        /// </summary>
        int preIndex = 0;
        /// <summary>
        /// Assigned only in setListBox_SelectionChanged. SaveBtClick and SignInBtnClick read it
        /// without assigning it, so a selection change must have run before they are used.
        /// </summary>
        SettingsViewModel settingsModel = null;
        public SettingPanel()
        {
            InitializeComponent();
            this.Loaded += SettingPanel_Loaded;
        }
        public void EnableCloudFeature()
        {
            // Adds the cloud page back as the second entry. The Contains check keeps repeated
            // calls from inserting it twice.
            if (!settingListBox.Items.Contains(cloudItem)) settingListBox.Items.Insert(1, cloudItem);
        }

        void SettingPanel_Loaded(object sender, RoutedEventArgs e)
        {
            UIElement rootVi = ViewUtils.WPFWindow().rootCanvas;
            SettingsViewModel _vm = SettingsViewModel.getInstance();
            // Setting the DataContext first means the selection change below finds the view model.
            this.DataContext = _vm; // MUST use singletons so all the Pads share the same setting data.

            // Starts on the first page and records it as the accepted index before the cloud entry
            // is removed, so index 0 is the same item before and after the removal.
            settingListBox.SelectedIndex = 0;
            preIndex = settingListBox.SelectedIndex;
            ShowSelectedPanel(0);

            settingListBox.Items.Remove(cloudItem);

            // Subscriptions need the DataContext set above, because registerEvent casts it to
            // SettingsViewModel.
            registerEvent();
            UpdateConnectionStatus();
        }

        /// <summary>
        /// Sets the DataContext to the same shared view model that SettingPanel_Loaded uses.
        /// </summary>
        private void doBinding()
        {
            UIElement rootVi = ViewUtils.WPFWindow().rootCanvas;
            this.DataContext = SettingsViewModel.getInstance();
        }

        private void registerEvent()
        {
            // listen to ViewModel's ChangedEvent
            SettingsViewModel vm = this.DataContext as SettingsViewModel;
            vm.PropertyChanged += ViewModel_PropertyChanged;
            // listen to ConnectionStatus's ChangedEvent
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += OnCmaServerConnectionStatusChanged;
            // Subscribes to a static event on ProfileView while a profile is being edited, so the
            // whole panel is locked.
            ProfileView.WorkStatusChangedEvent += ProfileView_WorkModeChangedEvent;

            // The music-mode preference item is subscribed directly, so a change made elsewhere
            // still updates which pages may stay open.
            PreferenceItem item = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_MUSIC_MODE);
            item.PreferenceItemChanged += OnEnableMusicModeChanged;
        }
        private void ProfileView_WorkModeChangedEvent(object sender, WorkStatusChangedEventArgs args)
        {
            // While a profile is in the Editting state, navigation and the sign-in/out buttons are
            // disabled so the edit cannot be left half-done. Any other status besides Normal
            // leaves the controls unchanged.
            if (args.Status == ProfileWorkingStatus.Editting)
            {
                settingBtns.IsEnabled = false;
                signIn.IsEnabled = false;
                signOut.IsEnabled = false;
                settingListBox.IsEnabled = false;
            }
            else if (args.Status == ProfileWorkingStatus.Normal)
            {
                settingBtns.IsEnabled = true;
                signIn.IsEnabled = true;
                signOut.IsEnabled = true;
                settingListBox.IsEnabled = true;
            }
        }
        /// <summary>
        /// Music mode and the smart pairing page exclude each other. Whichever page the new value
        /// rules out is hidden if it is showing, and the selection falls back to the first page.
        /// </summary>
        private void OnEnableMusicModeChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            string enable = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_MUSIC_MODE);
            // bool.Parse accepts only "True" or "False" (case-insensitive). Any other stored
            // string throws a FormatException here.
            if (bool.Parse(enable))
            {
                if (PPCIPSettingsView.Visibility == Visibility.Visible)
                {
                    PPCIPSettingsView.Visibility = Visibility.Hidden;
                    settingListBox.SelectedIndex = 0;
                }
            }
            else
            {
                if (MusicModeView.Visibility == Visibility.Visible)
                {
                    MusicModeView.Visibility = Visibility.Hidden;
                    settingListBox.SelectedIndex = 0;
                }
            }
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LogManager.Debug("SettingPanel::ViewModel_PropertyChanged enter\n e.PropertyName={0}", e.PropertyName);
            // Only CallStatus changes are handled; every other property change on the shared view
            // model is ignored.
            switch (e.PropertyName)
            {
                case "CallStatus":
                    {
                        LogManager.Debug("Call updateUIForSessionChangeHandler...");
                        SettingsViewModel vm = this.DataContext as SettingsViewModel;
                        this.updateUIForSessionChangeHandler(vm.CallStatus);
                    }
                    break;
                default:
                    break;
            }
        }

        private void updateUIForSessionChangeHandler(CallStatus callStatus)
        {
            LogManager.Debug("SettingPanel::updateUIForSessionChangeHandler - Call status changed to {0}", callStatus.ToString());
            // An incoming call hides the panel and a closed call brings it back. Other call states
            // leave the panel as it is.
            switch (callStatus)
            {
                case CallStatus.incomingCall:
                    this.responseToIncomingCall(Visibility.Hidden);
                    break;

                case CallStatus.closed:
                    this.responseToIncomingCall(Visibility.Visible);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides the panel only if it is visible, and records it in NeedsToRestoredCentralPanel.
        /// When the call closes, the panel is shown again only if a SettingPanel was recorded, and
        /// the record is then cleared so it is restored once.
        /// </summary>
        private void responseToIncomingCall(Visibility v)
        {
            if (this.Visibility == Visibility.Visible && v == Visibility.Hidden)
            {
                ViewUtils.WPFWindow().NeedsToRestoredCentralPanel = this;
                this.ClosePanel();
            }
            else if ((ViewUtils.WPFWindow().NeedsToRestoredCentralPanel is SettingPanel) && v == Visibility.Visible)
            {
                this.ShowPanel();
                ViewUtils.WPFWindow().NeedsToRestoredCentralPanel = null;
            }
        }

        private void SaveBtClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("CMAPanelViewModel::On Save button click!");

            // All three pages must validate. If any one fails, nothing is saved and the panel
            // stays open without a message.
            if (settingsModel.H323PanelVM.CanSave() && settingsModel.SipPanelVM.CanSave() && settingsModel.NATSettingsVM.CanSave())
            {
                // Every page is written to the preferences before the panel closes.
                settingsModel.SaveAll();
                ClosePanel();
                // After closing, the dial pad is reset, and the scenario view is shown if the
                // window is not in its main panel.
                DialPadPanel dialpad = ViewUtils.WPFWindow().siderBar.MainPanel.dialpadPanel;
                dialpad.ResetDialPadPanel(ViewUtils.WPFWindow());

                if(ViewUtils.WPFWindow().NotInMainPanel())
                {
                    ViewUtils.WPFWindow().selectScenarioView.ShowPanel();
                }
            }

            // The camera dirty flag is cleared whether or not the save went through.
            CameraSettingsViewModel.IsDirty = false;
        }

        private void CancelBtClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("CMAPanelViewModel::On cancel button click!");

            // Camera changes apply to the live video input while editing, so a dirty camera page
            // restores the input from the stored preference before the edits are dropped.
            if (CameraSettingsViewModel.IsDirty == true)
            {
                ModuleContext.Instance.AVInputOutputManager.SetVideoInputByPreference();
            }

            // Every page drops its edits and shows the stored preferences again.
            SettingsViewModel.getInstance().CancelAll();
            ClosePanel();

            CameraSettingsViewModel.IsDirty = false;

            if (ViewUtils.WPFWindow().NotInMainPanel())
            {
                ViewUtils.WPFWindow().selectScenarioView.ShowPanel();
            }
        }

        public void ShowPanel()
        {
            WPFWindow w = ViewUtils.WPFWindow();
            DialPadPanel dialPad = w.siderBar.MainPanel.dialpadPanel;
            // The panel takes the central slot only when it is empty. If another panel holds the
            // slot, this call only dims the left button.
            if (w.CentralPanel == null)
            {
                this.Visibility = Visibility.Visible;
                w.CentralPanel = this;
                // Makes the settings confirm button the Enter-key default in place of the dial
                // pad's call button.
                settingConform.IsDefault = true;
                dialPad.callButton.IsDefault = false;
            }

            w.siderBar.MainPanel.leftButton.Opacity = 0.7;
        }

        public void ClosePanel()
        {
            LogManager.Debug("SettingPanel::ClosePanel enter");
            WPFWindow w = ViewUtils.WPFWindow();
            // Clears the central slot only when a SettingPanel holds it. The left button opacity
            // reset and the PanelClosed event happen in every case.
            if (w.CentralPanel != null && w.CentralPanel is SettingPanel)
            {
                ViewUtils.WPFWindow().InPreviewMode = false;

                this.Visibility = Visibility.Hidden;
                w.CentralPanel = null;
            }

            w.siderBar.MainPanel.leftButton.Opacity = 1;

            // Invokes the backing field directly; a null field means there are no subscribers.
            if (this.panelClosedHandler != null)
            {
                this.panelClosedHandler(this);
            }
        }

        private void setViewLayout()
        {
            WPFWindow w = ViewUtils.WPFWindow();
            // Design size in logical units, scaled to the current display by ConvertCoordinatesEx.
            Size defeaultSize = new Size(800, 540);
            Size adjustedSize = new Size();
            ViewUtils.ConvertCoordinatesEx(defeaultSize, ref adjustedSize);
            this.Width = adjustedSize.Width;
            this.Height = adjustedSize.Height;
        }

        private void setListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LogManager.Debug("SettingPanel::setListBox_SelectionChanged enter!");
            ListBox sendor = sender as ListBox;
            settingsModel = this.DataContext as SettingsViewModel;
            string title = StringUtils.GetString("RPD_SETTING_ERROR_TITLE");

            // Resetting SelectedIndex to preIndex below raises this handler again, but the indexes
            // are then equal, so that second call does nothing.
            if (preIndex != sendor.SelectedIndex)
            {
                // Leaving a page is allowed only when the NAT settings validate. Otherwise the
                // list snaps back to the previous page and a message box shows the NAT view
                // model's own error text.
                if (settingsModel != null && settingsModel.NATSettingsVM.CanSave())
                {
                    ShowSelectedPanel(sendor.SelectedIndex);
                    preIndex = sendor.SelectedIndex;
                }
                else
                {
                    if (!settingsModel.NATSettingsVM.CanSave())
                    {
                        LogManager.Error("The required NAT setting fields are invalid");
                        sendor.SelectedIndex = preIndex;
                        string content = settingsModel.NATSettingsVM.ErrorMsg;
                        CustomMessageBoxHelper.Show(content, title, MessageBoxButton.OK);
                    }
                    else
                    {
                        LogManager.Error("The required CMA login fields are empty!");
                        sendor.SelectedIndex = preIndex;
                        string content = StringUtils.GetString("RPD_SETTING_INPUTCHECK_REQUIRED_CMAFIELDS");
                        CustomMessageBoxHelper.Show(content, title, MessageBoxButton.OK);
                    }
                }
            }
        }

        private void ShowSelectedPanel(int index)
        {
            // -1 occurs when the list has no selection, for example while items are being changed,
            // and is ignored.
            if (index == -1)
            {
                LogManager.Error("ShowSelectedPanel the param index value is -1, don't run this method.");
                return;
            }
            ListBoxItem lbItem = settingListBox.Items[index] as ListBoxItem;
            
            // Each page is matched to the selected item's Tag string, and every non-matching page
            // is hidden. For example, Tag "Sip" shows SipView and hides the other twelve pages. A
            // tag matching none of them hides all thirteen.
            ProfileView.Visibility = lbItem.Tag.ToString() == "Profile" ? Visibility.Visible : Visibility.Hidden;
            CloudView.Visibility = lbItem.Tag.ToString() == "Cloud" ? Visibility.Visible : Visibility.Hidden;
            GeneralView.Visibility = lbItem.Tag.ToString() == "General" ? Visibility.Visible : Visibility.Hidden;
            NetworkView.Visibility = lbItem.Tag.ToString() == "Network" ? Visibility.Visible : Visibility.Hidden;
            H323View.Visibility = lbItem.Tag.ToString() == "H323" ? Visibility.Visible : Visibility.Hidden;
            SipView.Visibility = lbItem.Tag.ToString() == "Sip" ? Visibility.Visible : Visibility.Hidden;
            AudioVideoView.Visibility = lbItem.Tag.ToString() == "AudioVideo" ? Visibility.Visible : Visibility.Hidden;
            MusicModeView.Visibility = lbItem.Tag.ToString() == "MusicMode" ? Visibility.Visible : Visibility.Hidden;
            CameraSettingsView.Visibility = lbItem.Tag.ToString() == "CameraSettings" ? Visibility.Visible : Visibility.Hidden;
            NATSettingsView.Visibility = lbItem.Tag.ToString() == "NATSettings" ? Visibility.Visible : Visibility.Hidden;
            PPCIPSettingsView.Visibility = lbItem.Tag.ToString() == "SmartPairingSettings" ? Visibility.Visible : Visibility.Hidden;
            TestFeaturesView.Visibility = lbItem.Tag.ToString() == "TestFeatures" ? Visibility.Visible : Visibility.Hidden;
            AdvancedView.Visibility = lbItem.Tag.ToString() == "Advanced" ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnCmaServerConnectionStatusChanged(object sender, EventArgs e)
        {
            LogManager.Debug("SettingPanel::OnCmaServerConnectionStatusChanged start!");
            UpdateConnectionStatus();
        }

        private void UpdateConnectionStatus()
        {
            LogManager.Debug("SettingPanel::UpdateConnectionStatus start!");
            IServerConnectionStatusIndicator CMAServerIndicator = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus;

            // While signed in to the CMA server, the H.323, NAT and SIP pages cannot be used. Any
            // of them that is open is hidden, and the list goes back to the first page. The smart
            // pairing page is closed the same way, but only when CCE is enabled.
            if (CMAServerIndicator.Status == ServerConnectionStatus.Connected)
            {
                signInViewInSettings.Visibility = Visibility.Hidden;
                signOutViewInSettings.Visibility = Visibility.Visible;

                if (H323View.Visibility == Visibility.Visible)
                {
                    H323View.Visibility = Visibility.Hidden;
                    settingListBox.SelectedIndex = 0;
                }

                if (NATSettingsView.Visibility == Visibility.Visible)
                {
                    NATSettingsView.Visibility = Visibility.Hidden;
                    settingListBox.SelectedIndex = 0;
                }

                if (SipView.Visibility == Visibility.Visible)
                {
                    SipView.Visibility = Visibility.Hidden;
                    settingListBox.SelectedIndex = 0;
                }

                if (ModuleContext.Instance.CCEManager.IsCCEEnable())
                {
                    if (PPCIPSettingsView.Visibility == Visibility.Visible)
                    {
                        PPCIPSettingsView.Visibility = Visibility.Hidden;
                        settingListBox.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                // When not connected, only the sign-in/out buttons swap; no page is closed.
                signInViewInSettings.Visibility = Visibility.Visible;
                signOutViewInSettings.Visibility = Visibility.Hidden;
            }
        }

        private void SignInBtnClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SettingPanel::SignInBtnClick start!");

            // Device discovery is stopped before validating, so it stops even if sign-in is then
            // refused.
            SmartPairingManager.SharedInstance().StopDiscoveringDevices();

            string title = StringUtils.GetString("RPD_SETTING_ERROR_TITLE");

            // Checks run in the order H.323, SIP, NAT, and only the first failing page's message
            // is shown.
            if (settingsModel.H323PanelVM.CanSave() && settingsModel.SipPanelVM.CanSave() && settingsModel.NATSettingsVM.CanSave())
            {
                ViewUtils.ShowNavBar(false, false);
                ShowSignInView();
            }
            else
            {
                if (!settingsModel.H323PanelVM.CanSave())
                {
                    LogManager.Error("The required GK registration fields are empty");
                    string content = StringUtils.GetString("RPD_SETTING_INPUTCHECK_REQUIRED_GKFIELDS");
                    CustomMessageBoxHelper.Show(content, title, MessageBoxButton.OK);
                }
                else if (!settingsModel.SipPanelVM.CanSave())
                {
                    LogManager.Error("The required SIP server registration fields are empty");
                    string content = StringUtils.GetString("RPD_SETTING_INPUTCHECK_REQUIRED_SIPFIELDS");
                    CustomMessageBoxHelper.Show(content, title, MessageBoxButton.OK);
                }
                else if (!settingsModel.NATSettingsVM.CanSave())
                {
                    LogManager.Error("The required NAT setting fields are invalid");
                    string content = settingsModel.NATSettingsVM.ErrorMsg;
                    CustomMessageBoxHelper.Show(content, title, MessageBoxButton.OK);
                }
            }
        }

        private void SignOutBtnClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SettingPanel::SignOutBtnClick start!");

            SmartPairingManager.SharedInstance().StopDiscoveringDevices();

            // Order: stop the camera, set the sign-in mode to Nothing, log out, then set
            // ENABLE_CMA to false and ENTRANCE_MODE to "0" and send the pending preference
            // notifications in one batch.
            ViewUtils.WPFWindow().StopCamera();
            // The sign-in mode is set to none before Logout runs.
            ModuleContext.Instance.CurrentSigninMode = (int)LoginMode.Nothing;
            ModuleContext.Instance.CmaSigninAssistant.Logout();
            ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_CMA).ChangeValueAndNotify(false.ToString(), null);
            ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENTRANCE_MODE).ChangeValueAndNotify("0", null);
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();
            this.ShowSignInView();
            ViewUtils.ShowNavBar(false, false);
        }

        private void ShowSignInView()
        {
            // This panel is closed first. Any other panel still in the central slot is then closed
            // too, so the entrance view is left alone on screen.
            ClosePanel();
            if (ViewUtils.WPFWindow().CentralPanel != null)
            {
                ViewUtils.CloseCentralPanel();
            }
            EntranceView entranceView = (EntranceView)ViewUtils.WPFWindow().FindName("entranceView");
            entranceView.ShowPanel();
        }
    }
}
