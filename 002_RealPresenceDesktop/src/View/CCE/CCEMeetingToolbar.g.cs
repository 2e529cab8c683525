#pragma warning disable 1591

using System.Windows;
using System.Windows.Data;

namespace RealPresenceDesktop.View.CCE {
    
    
    /// <summary>
    /// CCEMeetingToolbar
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class CCEMeetingToolbar : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel vm;
        
        #line 15 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Grid centerGrid;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Viewbox centerViewBox;
        
        #line default
        #line hidden
        
        
        #line 20 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.StackPanel grid;
        
        #line default
        #line hidden
        
        
        #line 21 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton recordButton;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton micButton;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Grid volumeSliderGrid;
        
        #line default
        #line hidden
        
        
        #line 46 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Slider volumeSlider;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
        internal System.Windows.Controls.Button hangupButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        System.Windows.Controls.ToolTip tooltipRecord = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipDTMF = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipMicphone = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipVolume = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipHangup = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipMenu = new System.Windows.Controls.ToolTip();
        
        public CCEMeetingToolbar()
        {
            this.InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            InitializeTooltip();
            
            vm = RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel.Instance;
            this.DataContext = vm;

            this.IsVisibleChanged += CCEMeetingToolbar_IsVisibleChanged;

            this.recordButton.IsVisibleChanged += recordButton_IsVisibleChanged;
        }

        void recordButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                ((FrameworkElement)sender).Width = 0;
            }
            else
            {
                ((FrameworkElement)sender).Width = 64;
            }
        }

        void CCEMeetingToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.OldValue && !(bool)e.NewValue)
            {
                vm.ResetForUnjoining();
            }
        }

        private void InitializeTooltip()
        {
            this.SetToolTipStyle(tooltipRecord);
            Binding tooltipRecordBinding = new Binding();
            tooltipRecordBinding.Path = new System.Windows.PropertyPath("IsRecording");
            tooltipRecordBinding.Converter = new RealPresenceDesktop.ViewModel.Converter.CCE.CCERecordingStateToStringConverter();
            tooltipRecord.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, tooltipRecordBinding);
            tooltipRecord.PlacementTarget = this.recordButton;

            this.SetToolTipStyle(tooltipMicphone);
            Binding tooltipMicphoneBinding = new Binding();
            tooltipMicphoneBinding.Path = new System.Windows.PropertyPath("IsMicMute");
            tooltipMicphoneBinding.Converter = new RealPresenceDesktop.ViewModel.Converter.CCE.CCEMicMuteToStringConverter();
            tooltipMicphone.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, tooltipMicphoneBinding);
            tooltipMicphone.PlacementTarget = this.micButton;

            this.SetToolTipStyle(tooltipVolume);
            tooltipVolume.Content = RealPresenceDesktop.Utilities.StringUtils.GetString("RPD_CCE_TOOLBAR_VOLUME");
            tooltipVolume.PlacementTarget = this.volumeSliderGrid;

            this.SetToolTipStyle(tooltipHangup);
            tooltipHangup.Content = RealPresenceDesktop.Utilities.StringUtils.GetString("RPD_CCE_HANGUP");
            tooltipHangup.PlacementTarget = this.hangupButton;
        }

        private void SetToolTipStyle(System.Windows.Controls.ToolTip tip)
        {
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            tip.Style = this.FindResource("ToolTipStyle") as System.Windows.Style;
            tip.FontSize = 12;
            tip.HasDropShadow = true;
            tip.IsOpen = false;
            tip.StaysOpen = true;
        }

        private void RecordButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipRecord.IsOpen = true;
        }

        private void RecordButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipRecord.IsOpen = false;
        }

        private void DTMFButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipDTMF.IsOpen = true;
        }

        private void DTMFButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipDTMF.IsOpen = false;
        }

        private void MicButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipMicphone.IsOpen = true;
        }

        private void MicButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipMicphone.IsOpen = false;
        }

        private void VolumeButtonButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipVolume.IsOpen = true;
        }

        private void VolumeButtonButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipVolume.IsOpen = false;
        }

        private void HangupButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipHangup.IsOpen = true;
        }

        private void HangupButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipHangup.IsOpen = false;
        }

        private void DetailMenu_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipMenu.IsOpen = true;
        }

        private void DetailMenu_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipMenu.IsOpen = false;
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ToggleRecording();
        }

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ToggleMuteMicphone();
        }

        private void VolumeButtonButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ToggleVolume();
        }

        private void HangupButton_Click(object sender, RoutedEventArgs e)
        {
            vm.HangUp();
        }

        private void volumeBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            vm.SetVolume();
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
            System.Uri resourceLocater = new System.Uri("/RealPresenceDesktop;component/view/cce/ccemeetingtoolbar.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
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
            this.centerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.centerViewBox = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 4:
            this.grid = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 5:
            this.recordButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 26 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.recordButton.Click += new System.Windows.RoutedEventHandler(this.RecordButton_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.micButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 38 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.micButton.Click += new System.Windows.RoutedEventHandler(this.MicButton_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            this.volumeSliderGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 8:
            this.volumeSlider = ((System.Windows.Controls.Slider)(target));
            
            #line 47 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.volumeSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.volumeBar_DragCompleted));
            
            #line default
            #line hidden
            
            #line 48 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.volumeSlider.MouseEnter += new System.Windows.Input.MouseEventHandler(this.VolumeButtonButton_MouseEnter);
            
            #line default
            #line hidden
            
            #line 48 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.volumeSlider.MouseLeave += new System.Windows.Input.MouseEventHandler(this.VolumeButtonButton_MouseLeave);
            
            #line default
            #line hidden
            return;
            case 9:
            this.hangupButton = ((System.Windows.Controls.Button)(target));
            
            #line 55 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.hangupButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HangupButton_MouseEnter);
            
            #line default
            #line hidden
            
            #line 55 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.hangupButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HangupButton_MouseLeave);
            
            #line default
            #line hidden
            
            #line 56 "..\..\..\View\CCE\CCEMeetingToolbar.xaml"
            this.hangupButton.Click += new System.Windows.RoutedEventHandler(this.HangupButton_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
