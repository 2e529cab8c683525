#pragma warning disable 1591

namespace RealPresenceDesktop.View.Setting {
    
    
    /// <summary>
    /// NetworkPanel
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class NetworkPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 49 "..\..\..\..\..\src\Desktop\View\Setting\NetworkPanel.xaml"
        internal System.Windows.Controls.ComboBox callRateComboBox;
        
        #line default
        #line hidden
        
        
        #line 96 "..\..\..\..\..\src\Desktop\View\Setting\NetworkPanel.xaml"
        internal System.Windows.Controls.ComboBox h264ProfileComboBox;
        
        #line default
        #line hidden

        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/RealPresenceDesktop;component/view/setting/networkpanel.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\src\Desktop\View\Setting\NetworkPanel.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.callRateComboBox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 49 "..\..\..\..\..\src\Desktop\View\Setting\NetworkPanel.xaml"
            this.callRateComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.callRateComboBox_SelectionChanged);
            
            #line default
            #line hidden
            break;
            case 2:
            this.h264ProfileComboBox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 96 "..\..\..\..\..\src\Desktop\View\Setting\NetworkPanel.xaml"
            this.h264ProfileComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.h264ProfileComboBox_SelectionChanged);
            
            #line default
            #line hidden
            break;
            case 3:
            
            #line 136 "..\..\..\..\..\src\Desktop\View\Setting\NetworkPanel.xaml"
            ((System.Windows.Controls.RadioButton)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RadioButton_PreviewMouseLeftButtonUp);
            
            #line default
            #line hidden
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}

#pragma warning restore 1591
