/*
 * Code-behind for a user control whose constructor only loads its XAML layout; it has no handlers
 * or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// Interaction logic for PPCIPSettings.xaml
    /// </summary>
    public partial class PPCIPSettings : UserControl
    {
        public PPCIPSettings()
        {
            InitializeComponent();
        }
    }
}
