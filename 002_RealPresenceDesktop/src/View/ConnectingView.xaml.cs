/*
 * Shows the call-connecting screen and keeps its visibility in step with the call status held by
 * its own ConnectingViewModel. The constructor creates the view model as DataContext. Only once
 * the control has loaded does it subscribe to the view model's PropertyChanged and its own
 * IsVisibleChanged, so status changes before loading get no response here. A CallStatus change
 * shows or collapses the view and the Accept button. Becoming visible hides local video and stores
 * the main window's open central panel so it can be restored later. ShowForEcsContent is a
 * separate entry point that shows the view with text built from a dial string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for ConnectingView.xaml
    /// This class is to show status when call is connecting.
    /// </summary>
    public partial class ConnectingView : UserControl
    {
        /// <summary>
        /// Set once in doBinding to the same object used as DataContext, and returned by the
        /// ViewModel property.
        /// </summary>
        private ViewModel.ConnectingViewModel _viewmodel = null;

        public ConnectingView()
        {
            InitializeComponent();
            doBinding();
            // Handlers are attached at Loaded rather than here, so the view reacts to the view
            // model only after it is in the visual tree.
            this.Loaded += new RoutedEventHandler(ConnectingView_Loaded);
        }

        /// <summary>
        /// One instance serves as DataContext for the XAML bindings and as _viewmodel, so the
        /// bindings, registerEvents and the ViewModel property all see the same object.
        /// </summary>
        private void doBinding()
        {
            ViewModel.ConnectingViewModel viewmodel = new ViewModel.ConnectingViewModel();
            this.DataContext = viewmodel;

            _viewmodel = viewmodel;
        }

        private void ConnectingView_Loaded(object sender, RoutedEventArgs e)
        {
            registerEvents();
        }

        private void registerEvents()
        {
            WPFWindow window = ViewUtils.WPFWindow();
            ViewModel.ConnectingViewModel viewmodel = this.DataContext as ViewModel.ConnectingViewModel;
            // Status and room-control changes reach ViewModel_PropertyChanged through this
            // subscription.
            viewmodel.PropertyChanged += ViewModel_PropertyChanged;
            this.IsVisibleChanged += ConnectingView_IsVisibleChanged;
        }

        private void ConnectingView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == UIElement.IsVisibleProperty)
            {
                bool isShown = (bool)e.NewValue;
                // Only the change to visible is handled; becoming hidden restores nothing here.
                if (isShown)
                {
                    WPFWindow sideWindow = ViewUtils.WPFWindow();
                    DeviceUtils.HideLocalVideo();

                    // The open panel is recorded in NeedsToRestoredCentralPanel before it is
                    // closed and cleared, so it can be brought back after the call; with no panel
                    // open, the recorded value is left as it was.
                    if (sideWindow.CentralPanel != null)
                    {
                        sideWindow.NeedsToRestoredCentralPanel = sideWindow.CentralPanel;
                        ViewUtils.CloseCentralPanel();             // no active operation for any case
                        sideWindow.CentralPanel = null;
                    }
                }
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            LogManager.Debug("ConnectingView::ViewModel_PropertyChanged to {0}", e.PropertyName.ToString());
            switch (e.PropertyName)
            {
                case "CallStatus":
                    {
                        // The status is read from the view model, because the event arguments
                        // carry only the property name.
                        onCallStatusChanged(ViewModel.CallStatus);
                        break;
                    }
                case "IsRoomControlConnected":
                    {
                        // Losing the room-control connection collapses the view; regaining it
                        // shows nothing, so visibility then waits for the next CallStatus change.
                        if (!ViewModel.IsRoomControlConnected)
                        {
                            this.Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
            }
        }

        private void onCallStatusChanged(CallStatus status)
        {
            LogManager.Debug("ConnectingView::onCallStatusChanged respond to {0}", status.ToString());
            WPFWindow sideWindow = ViewUtils.WPFWindow();
            switch (status)
            {
                // Outgoing call: in-call background, no Accept button, and the ppcip and cce
                // backgrounds switched off whenever those views exist.
                case CallStatus.dialPending:
                    ViewUtils.WPFWindow().ChangBackgroundToIncall(true);
                    AcceptButton.Visibility = Visibility.Collapsed;
                    this.Visibility = Visibility.Visible;
                     
                     //Hide ppcip background
                     if (ViewUtils.WPFWindow().siderBar.MainPanel.ppcipBackground != null)
                         ViewUtils.WPFWindow().siderBar.MainPanel.ppcipBackground.ViewModel.IsPPCIPBackgroundVisible = false;
                     //Hide cce background
                     if (ViewUtils.WPFWindow().siderBar.MainPanel.cceMainBackground != null)
                         ViewUtils.WPFWindow().siderBar.MainPanel.cceMainBackground.ViewModel.IsCCEBackgroundVisible = false;
                    break;
                // Ringing keeps whatever dialPending set up.
                case CallStatus.ringing:
                    break;
                case CallStatus.incomingCall:
                    AcceptButton.Visibility = Visibility.Visible;
                    Visibility = Visibility.Visible;
                    // With the sidebar hidden, the scenario-selection view is recorded as the
                    // panel to restore afterwards, replacing any earlier recorded panel.
                    if (!ViewUtils.IsSiderbarVisible())
                    {
                        sideWindow.NeedsToRestoredCentralPanel = sideWindow.selectScenarioView;
                    }
                    //Hide ppcip background
                    if (ViewUtils.WPFWindow().siderBar.MainPanel.ppcipBackground != null)
                        ViewUtils.WPFWindow().siderBar.MainPanel.ppcipBackground.ViewModel.IsPPCIPBackgroundVisible = false;
                    //Hide cce background
                    if (ViewUtils.WPFWindow().siderBar.MainPanel.cceMainBackground != null)
                        ViewUtils.WPFWindow().siderBar.MainPanel.cceMainBackground.ViewModel.IsCCEBackgroundVisible = false;
                    break;
                // Connected, disconnected and closed only collapse the view; the background and
                // recorded central panel are not touched here.
                case CallStatus.connected:
                    Visibility = Visibility.Collapsed;
                    break;
                case CallStatus.disconnected:
                    Visibility = Visibility.Collapsed;
                    break;
                case CallStatus.closed:
                    Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public ViewModel.ConnectingViewModel ViewModel
        {
            get
            {
                return _viewmodel;
            }
        }

        // if dial string is empty, use RPD_RPWS_JOIN_MEETING (Join meeting)
        public void ShowForEcsContent(String dialString)
        {
            if (ViewUtils.WPFWindow().siderBar.MainPanel.ppcipBackground != null)
                ViewUtils.WPFWindow().siderBar.MainPanel.ppcipBackground.ViewModel.IsPPCIPBackgroundVisible = false;
            //Hide cce background
            if (ViewUtils.WPFWindow().siderBar.MainPanel.cceMainBackground != null)
                ViewUtils.WPFWindow().siderBar.MainPanel.cceMainBackground.ViewModel.IsCCEBackgroundVisible = false;

            // Accept is hidden because this path only connects outward and never answers a call.
            Visibility = Visibility.Visible;
            AcceptButton.Visibility = Visibility.Collapsed;
            if (String.IsNullOrEmpty(dialString))
            {
                // The 30-point font size is set only on this branch; the dial-string branch leaves
                // the size as it was.
                this.ViewModel.ConnectingInfo = StringUtils.GetString("RPD_RPWS_JOIN_MEETING");
                this.ViewModel.ConnectingInfoFontSize = 30;
            }
            else
            {
                // Text after the first ':' is shown when ':' comes before '@': "sip:user@host" has
                // ':' at 3 and '@' at 9, giving "user@host". "user@host" (':' is -1) removes zero
                // characters. "host:5060" with no '@' (3 < -1 is false) and "user@host:5060" (9 <
                // 4 is false) are both shown whole.
                var indexOfEntryType = dialString.IndexOf("@");
                var indexOfDialString = dialString.IndexOf(":");
                if (indexOfDialString < indexOfEntryType)
                    this.ViewModel.ConnectingInfo = StringUtils.GetString("RPD_TOOLBAR_CONNECTING") + " " + dialString.Remove(0, indexOfDialString + 1);
                else
                    this.ViewModel.ConnectingInfo = StringUtils.GetString("RPD_TOOLBAR_CONNECTING") + " " + dialString;
            }
        }
    }
}
