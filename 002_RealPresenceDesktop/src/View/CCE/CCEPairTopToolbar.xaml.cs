/*
 * Top toolbar of the pairing view that asks for confirmation before unpairing. Clicking unpair
 * swaps the unpair button for a yes/no panel, calls VerifyUnpair on its CCEPairTopToolbarViewModel
 * and disables the main window's cceBackground. Yes calls Unpair and No restores the button, and
 * both re-enable the background. Each time the toolbar's visibility changes while its own
 * Visibility is Visible, the button is shown again and the confirm panel is hidden.
 */
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.CCE;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;

namespace RealPresenceDesktop.View.CCE
{
    /// <summary>
    /// Interaction logic for CCEPairTopToolbar.xaml
    /// </summary>
    public partial class CCEPairTopToolbar : UserControl
    {
        public CCEPairTopToolbar()
        {
            InitializeComponent();

            Initialize();
        }

        private void Initialize()
        {
            // This is the starting state: unpair button shown and confirmation panel collapsed.
            // The visibility handler restores the same state.
            unpairButton.Visibility = Visibility.Visible;
            unpairConfirmStackPanel.Visibility = Visibility.Collapsed;
            IsVisibleChanged += CCEPairTopToolbar_IsVisibleChanged;

            this.DataContext = new CCEPairTopToolbarViewModel();
          
        }

        void CCEPairTopToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Tests the control's own Visibility rather than IsVisible, so the reset also runs
            // when a parent hides the toolbar while its own Visibility stays Visible.
            if(this.Visibility ==  Visibility.Visible)
            {
                unpairButton.Visibility = Visibility.Visible;
                unpairConfirmStackPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void unpairButton_Click(object sender, RoutedEventArgs e)
        {
            unpairButton.Visibility = Visibility.Collapsed;
            unpairConfirmStackPanel.Visibility = Visibility.Visible;

            CCEPairTopToolbarViewModel model = this.DataContext as CCEPairTopToolbarViewModel;
            model.VerifyUnpair();
            // cceBackground stays disabled until Yes or No re-enables it.
            ViewUtils.WPFWindow().cceBackground.IsEnabled = false;

        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
           
            CCEPairTopToolbarViewModel model = this.DataContext as CCEPairTopToolbarViewModel;
            // Yes leaves the confirmation panel showing; the visibility handler resets it the next
            // time the toolbar's visibility changes.
            model.Unpair();
            ViewUtils.WPFWindow().cceBackground.IsEnabled = true;
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            unpairButton.Visibility = Visibility.Visible;
            unpairConfirmStackPanel.Visibility = Visibility.Collapsed;
            ViewUtils.WPFWindow().cceBackground.IsEnabled = true;
        }
    }
}
