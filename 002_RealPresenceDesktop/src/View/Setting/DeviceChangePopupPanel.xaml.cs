/*
 * Code-behind for a user control whose constructor only loads the XAML layout; it adds no
 * handlers, state or behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// Interaction logic for DeviceChangePopupPanel.xaml
    /// </summary>
    public partial class DeviceChangePopupPanel : UserControl
    {
        public DeviceChangePopupPanel()
        {
            InitializeComponent();
        }
    }
}
