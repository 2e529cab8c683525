#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace RealPresenceDesktop.View.CCE {
    
    
    /// <summary>
    /// CCEBackground
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class CCEBackground : System.Windows.Controls.Grid, System.Windows.Markup.IComponentConnector {
        
        private Storyboard story;
        
        #line 12 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 15 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Grid endPointControlGrid;
        
        #line default
        #line hidden
        
        
        #line 17 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Label meetingNumber;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Grid pairLogo;
        
        #line default
        #line hidden
        
        
        #line 27 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Image unpairImg;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Image image;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Image image1;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Image image2;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Image pairedImg;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Label statusInfo;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.StackPanel pairErrorStackPanel;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Label errorMessage;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Label meetingTime;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Grid meetingPinCodeErrorGrid;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Label missingPinCodeLabel;
        
        #line default
        #line hidden
        
        
        #line 63 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.StackPanel wrongPinCodeStack;
        
        #line default
        #line hidden
        
        
        #line 64 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Label wrongPinCodeLabel;
        
        #line default
        #line hidden
        
        
        #line 68 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Grid dialpad;
        
        #line default
        #line hidden
        
        
        #line 86 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.TextBox meetingPinLabel;
        
        #line default
        #line hidden
        
        
        #line 118 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Button delButton;
        
        #line default
        #line hidden
        
        
        #line 125 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Grid keyarea;
        
        #line default
        #line hidden
        
        
        #line 201 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Button confirmButton;
        
        #line default
        #line hidden
        
        
        #line 204 "..\..\..\View\CCE\CCEBackground.xaml"
        internal RealPresenceDesktop.View.CCE.IEUpgradePromptView iePromptView;
        
        #line default
        #line hidden
        
        
        #line 206 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Grid hangUpConfirm;
        
        #line default
        #line hidden
        
        
        #line 215 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Button btnHangUp;
        
        #line default
        #line hidden
        
        
        #line 222 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Button btnUnpair;
        
        #line default
        #line hidden
        
        
        #line 229 "..\..\..\View\CCE\CCEBackground.xaml"
        internal System.Windows.Controls.Button btnCancel;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// ViewModel property.
        /// </summary>
        public RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel ViewModel
        {
            get
            {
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

        void SetMeetingPinInputFocus(DependencyObject rangeObj)
        {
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
            RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel vm = new RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel();
            this.DataContext = vm;
        }
        private void registerEvents()
        {
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += new EventHandler<RealPresenceDesktop.Model.CCE.CCEPairStatusChangedEventArgs>(CCEManager_CCEPairStatusChanged);
        }
        private void CCEManager_CCEPairStatusChanged(object sender, RealPresenceDesktop.Model.CCE.CCEPairStatusChangedEventArgs e)
        {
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
            story.Begin();
        }

        private void ResponseForPaired()
        {
            story.Stop();
            pairedImg.Visibility = Visibility.Visible;
            unpairImg.Visibility = Visibility.Hidden;
        }

        private void ResponseForUnpaired()
        {
            story.Stop();
            unpairImg.Visibility = Visibility.Visible;
            pairedImg.Visibility = Visibility.Hidden;
        }
        private void volumeBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel.Instance.SetVolume();
        }
        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            string buttonTxt = (button.Content) as string;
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
            if (!String.IsNullOrEmpty(pincode))
            {
                RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel vm = (RealPresenceDesktop.ViewModel.CCE.CCEBackgroundViewModel)this.DataContext;
                vm.RetryJoinMeeting(pincode);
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
                RealPresenceDesktop.ViewModel.CCE.LocationAndEpListItem item = pairBut.Tag as RealPresenceDesktop.ViewModel.CCE.LocationAndEpListItem;
                if (item != null)
                {
                    RealPresenceDesktop.ViewModel.CCE.CCEPairPanelViewModel vm = this.DataContext as RealPresenceDesktop.ViewModel.CCE.CCEPairPanelViewModel;
                    if (vm != null)
                    {
                        vm.StartPair(item);
                    }
                }
            }
            catch (Exception exp)
            {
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
            if (!RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel.Instance.IsP2PCall)
            {
                RealPresenceDesktop.Utilities.ViewUtils.ShowCCEWebView(true);
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/RealPresenceDesktop;component/view/cce/ccebackground.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\View\CCE\CCEBackground.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.endPointControlGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.meetingNumber = ((System.Windows.Controls.Label)(target));
            return;
            case 4:
            this.pairLogo = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.unpairImg = ((System.Windows.Controls.Image)(target));
            return;
            case 6:
            this.image = ((System.Windows.Controls.Image)(target));
            return;
            case 7:
            this.image1 = ((System.Windows.Controls.Image)(target));
            return;
            case 8:
            this.image2 = ((System.Windows.Controls.Image)(target));
            return;
            case 9:
            this.pairedImg = ((System.Windows.Controls.Image)(target));
            return;
            case 10:
            this.statusInfo = ((System.Windows.Controls.Label)(target));
            return;
            case 11:
            this.pairErrorStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 12:
            this.errorMessage = ((System.Windows.Controls.Label)(target));
            return;
            case 13:
            this.meetingTime = ((System.Windows.Controls.Label)(target));
            return;
            case 14:
            this.meetingPinCodeErrorGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.missingPinCodeLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 16:
            this.wrongPinCodeStack = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 17:
            this.wrongPinCodeLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 18:
            this.dialpad = ((System.Windows.Controls.Grid)(target));
            return;
            case 19:
            this.meetingPinLabel = ((System.Windows.Controls.TextBox)(target));
            return;
            case 20:
            this.delButton = ((System.Windows.Controls.Button)(target));
            
            #line 122 "..\..\..\View\CCE\CCEBackground.xaml"
            this.delButton.Click += new System.Windows.RoutedEventHandler(this.delButton_Click);
            
            #line default
            #line hidden
            return;
            case 21:
            this.keyarea = ((System.Windows.Controls.Grid)(target));
            return;
            case 22:
            
            #line 131 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 23:
            
            #line 144 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 24:
            
            #line 157 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 25:
            
            #line 170 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 26:
            
            #line 183 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 27:
            
            #line 195 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 28:
            
            #line 213 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 29:
            
            #line 226 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 30:
            
            #line 239 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 31:
            
            #line 251 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 32:
            
            #line 269 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 33:
            
            #line 281 "..\..\..\View\CCE\CCEBackground.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.button_Clicked);
            
            #line default
            #line hidden
            return;
            case 34:
            this.confirmButton = ((System.Windows.Controls.Button)(target));
            
            #line 326 "..\..\..\View\CCE\CCEBackground.xaml"
            this.confirmButton.Click += new System.Windows.RoutedEventHandler(this.confirmButton_Click);
            
            #line default
            #line hidden
            return;
            case 35:
            this.iePromptView = ((RealPresenceDesktop.View.CCE.IEUpgradePromptView)(target));
            return;
            case 36:
            this.hangUpConfirm = ((System.Windows.Controls.Grid)(target));
            return;
            case 37:
            this.btnHangUp = ((System.Windows.Controls.Button)(target));
            
            #line 219 "..\..\..\View\CCE\CCEBackground.xaml"
            this.btnHangUp.Click += new System.Windows.RoutedEventHandler(this.btnHangUp_Click);
            
            #line default
            #line hidden
            return;
            case 38:
            this.btnUnpair = ((System.Windows.Controls.Button)(target));
            
            #line 226 "..\..\..\View\CCE\CCEBackground.xaml"
            this.btnUnpair.Click += new System.Windows.RoutedEventHandler(this.btnUnpair_Click);
            
            #line default
            #line hidden
            return;
            case 39:
            this.btnCancel = ((System.Windows.Controls.Button)(target));
            
            #line 265 "..\..\..\View\CCE\CCEBackground.xaml"
            this.btnCancel.Click += new System.Windows.RoutedEventHandler(this.btnCancel_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
