/*
 * Grid-based view code-behind whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View.CCE
{
    public partial class IEUpgradePromptView : Grid
    {
        public IEUpgradePromptView()
        {
            this.InitializeComponent();
        }
    }
}
