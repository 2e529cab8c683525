namespace RealPresenceDesktop.View.CCE {
    /// <summary>
    /// Interaction logic for the View/CCE/ByodWebViewPanel.xaml
    /// </summary>
    public partial class ByodWebViewPanel : System.Windows.Controls.UserControl {

        /// <summary>
        /// ByodWebViewPanel
        /// </summary>
        public ByodWebViewPanel() {
            // InitializeComponent builds the XAML tree; until it runs, rpwsWebBrowser and
            // CCEWebBrowserView are null.
            this.InitializeComponent();
        }
    }
}
