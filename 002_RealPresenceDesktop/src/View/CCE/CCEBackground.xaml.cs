/*
 * Runs the CCE screen: the constructor gives it its own CCEBackgroundViewModel and subscribes to
 * the CCEManager's pair-status event, which starts or stops the pairing storyboard and picks the
 * paired or unpaired image. The PIN pad's buttons append characters to meetingPinLabel, and
 * confirm passes the text to the view model's RetryJoinMeeting, then clears it. Whenever the pad
 * or the wrong-PIN message changes visibility or enablement, a dispatcher callback moves focus
 * back to meetingPinLabel and makes confirmButton the default button, so Enter submits the PIN.
 * The hang-up confirmation's buttons call the view model, then hide the confirmation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace RealPresenceDesktop.View.CCE
{
    /// <summary>
    /// The CCE screen in the video area: the paired room system, pairing progress and errors, the
    /// meeting's number and duration, the PIN pad when a meeting asks for a PIN, and the hang-up
    /// confirmation.
    /// </summary>
    public partial class CCEBackground
    {
        /// <summary>
        /// The pairing animation, fetched once in doInit. Begin and Stop both run against this
        /// element, so they act on the same controllable instance.
        /// </summary>
        private Storyboard story;

        /// <summary>
        /// ViewModel property.
        /// </summary>
        public RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel ViewModel
        {
            get
            {
                // Null when the DataContext is not a CCEBackgroundViewModel. doBinding sets one in
                // the constructor.
                return this.DataContext as RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel;
            }
        }

        public CCEBackground()
        {
            this.InitializeComponent();
            this.Loaded += CCEBackground_Loaded;
            this.dialpad.IsVisibleChanged += dialpad_IsVisibleChanged;
            this.dialpad.IsEnabledChanged += dialpad_IsEnabledChanged;
            this.wrongPinCodeStack.IsVisibleChanged += wrongPinCodeStack_IsVisibleChanged;
            doInit();
        }

        /// <summary>
        /// Deferred at Render priority so focus is set after the new visibility has been applied;
        /// an element that is not visible does not take focus.
        /// </summary>
        void wrongPinCodeStack_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate()
            {
                this.SetMeetingPinInputFocus(this);
                meetingPinLabel.Focus();
            }));
        }

        void dialpad_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Here the focus scope is the main window from ViewUtils.WPFWindow, not this control,
            // and the callback runs at the default Normal priority.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                this.SetMeetingPinInputFocus(RealPresenceDesktop.Utilities.ViewUtils.WPFWindow());
            }));
        }

        void dialpad_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                this.SetMeetingPinInputFocus(RealPresenceDesktop.Utilities.ViewUtils.WPFWindow());
            }));
        }

        void CCEBackground_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetMeetingPinInputFocus(this);
        }

        /// <summary>
        /// Focuses meetingPinLabel within rangeObj's focus scope only while this control is enabled
        /// and visible. confirmButton becomes the default in every case, so Enter always activates
        /// confirm.
        /// </summary>
        void SetMeetingPinInputFocus(DependencyObject rangeObj)
        {
            // An element that isn't focusable can't take focus, so this is turned on first.
            if (!meetingPinLabel.Focusable)
                meetingPinLabel.Focusable = true;
            if (this.IsEnabled && this.IsVisible)
            {
                FocusManager.SetFocusedElement(rangeObj, meetingPinLabel);
            }
            confirmButton.IsDefault = true;
        }
        private void doInit()
        {
            story = this.FindResource("PairingStoryboard") as Storyboard;

            doBinding();
            registerEvents();
        }
        private void doBinding()
        {
            // Each CCEBackground gets a new view model of its own. The toolbar, by contrast, uses
            // a shared Instance.
            RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel vm = new RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel();
            this.DataContext = vm;
        }
        private void registerEvents()
        {
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += new EventHandler<RealPresenceDesktop.Model.CCE.CCEPairStatusChangedEventArgs>(CCEManager_CCEPairStatusChanged);
        }
        private void CCEManager_CCEPairStatusChanged(object sender, RealPresenceDesktop.Model.CCE.CCEPairStatusChangedEventArgs e)
        {
            // JOINING and JOINED leave the storyboard and images as they are. Only the three
            // pairing states change this view.
            switch (e.CCEPairStatus)
            {
                case RealPresenceDesktop.Model.CCE.CCE_PAIR_STATUS.UNPAIRED:
                    ResponseForUnpaired();
                    break;
                case RealPresenceDesktop.Model.CCE.CCE_PAIR_STATUS.PAIRING:
                    ResponseForPairing();
                    break;
                case RealPresenceDesktop.Model.CCE.CCE_PAIR_STATUS.PAIRED:
                    ResponseForPaired();
                    break;
                case RealPresenceDesktop.Model.CCE.CCE_PAIR_STATUS.JOINING:
                    break;
                case RealPresenceDesktop.Model.CCE.CCE_PAIR_STATUS.JOINED:
                    break;
            }
        }

        private void ResponseForPairing()
        {
            // Begun on this element, whose names the storyboard targets; controllable so it can
            // be stopped.
            story.Begin(this, true);
        }

        private void ResponseForPaired()
        {
            // Stops the animation before the final image is chosen. Hidden, unlike Collapsed,
            // keeps the other image's layout space.
            story.Stop(this);
            pairedImg.Visibility = Visibility.Visible;
            unpairImg.Visibility = Visibility.Hidden;
        }

        private void ResponseForUnpaired()
        {
            story.Stop(this);
            unpairImg.Visibility = Visibility.Visible;
            pairedImg.Visibility = Visibility.Hidden;
        }
        private void volumeBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The volume is applied once, when the slider drag ends, through the shared toolbar
            // view model.
            RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel.Instance.SetVolume();
        }
        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Null when Content is not a string; the switch then matches no case and nothing is
            // appended.
            string buttonTxt = (button.Content) as string;
            // Digits, the dot and # append their Content, so pressing 1, 2 and # gives "12#". Any
            // other content is ignored here.
            switch (buttonTxt)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case ".":
                case "#":
                    meetingPinLabel.Text += buttonTxt;
                    break;
                default:
                    break;
            }
            // A button whose Tag is "delButton" (after trimming spaces) clears the whole PIN, not
            // one character.
            if (button.Tag != null && String.Compare("delButton", button.Tag.ToString().Trim()) == 0)
            {
                meetingPinLabel.Text = String.Empty;
            }
            meetingPinLabel.SelectionStart = meetingPinLabel.GetLineLength(0);
            this.SetMeetingPinInputFocus(this);
        }


        private void confirmButton_Click(object sender, RoutedEventArgs e)
        {
            string pincode = meetingPinLabel.Text;
            // An empty PIN is not sent.
            if (!String.IsNullOrEmpty(pincode))
            {
                RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel vm = (RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel)this.DataContext;
                vm.RetryJoinMeeting(pincode);
                // Clears the box after the retry, so the next attempt starts from an empty PIN.
                this.delButton_Click(this, null);
            }
        }

        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            meetingPinLabel.Text = String.Empty;
        }

        private void PairButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button pairBut = sender as Button;
                // The endpoint to pair with travels in the button's Tag. A Tag of any other type
                // does nothing.
                RealPresenceDesktop.ViewModel.CCE.LocationAndEpListItem item = pairBut.Tag as RealPresenceDesktop.ViewModel.CCE.LocationAndEpListItem;
                if (item != null)
                {
                    // StartPair runs only when the DataContext is a CCEPairPanelViewModel.
                    RealPresenceDesktop.ViewModel.CCE.CCEPairPanelViewModel vm = this.DataContext as RealPresenceDesktop.ViewModel.CCE.CCEPairPanelViewModel;
                    if (vm != null)
                    {
                        vm.StartPair(item);
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and swallowed, so a failed attempt doesn't escape the
                // click handler.
                RealPresenceDesktop.Utilities.LogManager.Debug("When connect in smartpairing, catch exception. ex: " + exp.Message);
            }
        }

        private void CancelPairButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button pairBut = sender as Button;
                RealPresenceDesktop.ViewModel.CCE.LocationAndEpListItem item = pairBut.Tag as RealPresenceDesktop.ViewModel.CCE.LocationAndEpListItem;
                if (item != null)
                {
                    // The Tag item is only checked for presence. The cancel goes to the shared
                    // CCEManager and is not tied to that item.
                    ModuleContext.Instance.CCEManager.CancelPairing();
                }
            }
            catch (Exception exp)
            {
                RealPresenceDesktop.Utilities.LogManager.Debug("When connect in smartpairing, catch exception. ex: " + exp.Message);
            }
        }

        private void btnHangUp_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("CCE meeting user hangup");
            this.ViewModel.CCEHangUp();
            // The confirmation is hidden only after the hang-up request has been made.
            this.ViewModel.HideHangUpConfirm();
        }

        private void btnUnpair_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("CCE meeting user unpair");
            this.ViewModel.CCEUnpair();
            this.ViewModel.HideHangUpConfirm();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.HideHangUpConfirm();
            // Cancelling returns to the CCE web view unless the toolbar reports a P2P call.
            if (!RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel.Instance.IsP2PCall)
            {
                RealPresenceDesktop.Utilities.ViewUtils.ShowCCEWebView(true);
            }
        }
    }
}
