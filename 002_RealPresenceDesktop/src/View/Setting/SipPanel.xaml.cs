using System.Windows.Controls;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// The SIP page of the settings: its fields are bound to the SipPanelViewModel the settings
    /// panel gives it as DataContext; saving and cancelling are the settings panel's.
    /// </summary>
    public partial class SipPanel : UserControl
    {
        public SipPanel()
        {
            InitializeComponent();
        }
    }
}
