/*
 * Toolbar for the pairing view with share-content and dialpad controls. Their tooltips are opened
 * and closed by hand from mouse enter and leave handlers. Construction builds both tooltips first,
 * then sets a new CCEPairToolbarViewModel as DataContext. The dialpad click returns early when the
 * side bar's main panel in the main window is not visible.
 */
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.CCE;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View.CCE
{
    /// <summary>
    /// Interaction logic for CCEPairToolbar.xaml
    /// </summary>
    public partial class CCEPairToolbar : UserControl
    {
        /// <summary>
        /// These are standalone ToolTip objects, not assigned through a control's ToolTip property,
        /// so they open only when the mouse handlers set IsOpen.
        /// </summary>
        ToolTip tooltipShareContent = new ToolTip();
        ToolTip tooltipDialpad = new ToolTip();

        public CCEPairToolbar()
        {
            InitializeComponent();

            Initialize();

        }

        private void InitializeTooltip()
        {
            SetToolTipStyle(tooltipShareContent);
            tooltipShareContent.Content = StringUtils.GetString("RPD_CCE_TOOLBAR_SHARE_CONTENT");
            // PlacementTarget, together with the Top placement set in SetToolTipStyle, shows the
            // popup just above sendContentGrid.
            tooltipShareContent.PlacementTarget = this.sendContentGrid;

            SetToolTipStyle(tooltipDialpad);
            tooltipDialpad.Content = StringUtils.GetString("RPD_CCE_TOOLBAR_DIALPAD");
            tooltipDialpad.PlacementTarget = this.dialpadButton;
        }

        private void SetToolTipStyle(ToolTip tip)
        {
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            // FindResource throws if "ToolTipStyle" cannot be found from this control. The as-cast
            // yields null if the resource is not a Style.
            tip.Style = this.FindResource("ToolTipStyle") as Style;
            tip.HasDropShadow = true;
            tip.IsOpen = false;
            // StaysOpen keeps the tooltip up until the matching MouseLeave handler sets IsOpen to
            // false.
            tip.StaysOpen = true;
        }

        private void DialpadButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipDialpad.IsOpen = true;
        }

        private void DialpadButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipDialpad.IsOpen = false;
        }

        private void sendContentGrid_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipShareContent.IsOpen = true;
        }

        private void sendContentGrid_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipShareContent.IsOpen = false;
        }
        private void Initialize()
        {
            // The tooltips need XAML resources for FindResource, so this runs only after
            // InitializeComponent.
            InitializeTooltip();
            this.DataContext = new CCEPairToolbarViewModel();
        }

        public void sendContentBtn_MouseClick(object sender, RoutedEventArgs e)
        { 
        }
        
        public void DialpadButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click when the side bar's main panel is hidden or collapsed.
            if (ViewUtils.WPFWindow().siderBar.MainPanel.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }

        }
      
    }

    
}
