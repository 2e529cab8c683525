/*
 * Pairing panel that creates its own CCEPairPanelViewModel as DataContext and forwards button
 * clicks to it. Pairing starts either from a list item carried in the clicked button's Tag or from
 * a system ID typed into manualSystemID. Cancel clears the item's IsPairing flag and then asks the
 * view model to stop pairing. Delete removes the selected recent-pair entry after a Yes/No
 * confirmation. Selection changes keep the view model's IsAnyListItemSelected flag in step with
 * the recent list. The pair, cancel and delete handlers catch exceptions and only write them to
 * the debug log.
 */
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.ViewModel.CCE;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View.CCE
{
    /// <summary>
    /// CCEPairPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CCEPairPanel : UserControl
    {
        public CCEPairPanel()
        {
            InitializeComponent();

            // Binding runs first because every handler casts DataContext back to
            // CCEPairPanelViewModel.
            doBinding();
            doInit();
            registerEvents();
        }

        private void doBinding()
        {
            CCEPairPanelViewModel viewModel = new CCEPairPanelViewModel();
            this.DataContext = viewModel;
        }

        private void doInit() { }

        private void unregisterEvents() { }

        /// <summary>
        /// Calls unregisterEvents first so that running this again does not attach the same
        /// handlers twice.
        /// </summary>
        private void registerEvents()
        {
            unregisterEvents();
        }

        private void PairButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                if (button == null)
                {
                    return;
                }

                // The row's LocationAndEpListItem is read from the button's Tag. A click whose Tag
                // holds anything else does nothing.
                LocationAndEpListItem item = button.Tag as LocationAndEpListItem;

                if (item != null)
                {
                    CCEPairPanelViewModel viewModel = this.DataContext as CCEPairPanelViewModel;
                    // StartPair takes a list item here; manualPairButton_Click passes the typed
                    // system ID string instead.
                    viewModel.StartPair(item);
                }
            }
            catch (Exception exception)
            {
                LogManager.Debug("When connect in smartpairing, catch exception. ex: " + exception.Message);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                LocationAndEpListItem item = button.Tag as LocationAndEpListItem;
                if (item != null)
                {
                    // The row's pairing flag is cleared before CancelPairing runs, so the row
                    // leaves pairing state even if that call throws and the catch below logs it.
                    item.IsPairing = false;
                }
                CCEPairPanelViewModel viewModel = this.DataContext as CCEPairPanelViewModel;
                viewModel.CancelPairing();
            }
            catch (Exception exception)
            {
                LogManager.Debug("When connect in smartpairing, catch exception. ex: " + exception.Message);
            }
        }

        private void manualPairButton_Click(object sender, RoutedEventArgs e)
        {
            CCEPairPanelViewModel viewModel = this.DataContext as CCEPairPanelViewModel;
            // The raw text of manualSystemID is passed on, with no trimming or empty check in this
            // handler.
            viewModel.StartPair(manualSystemID.Text);
        }


        void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Deletion happens only on Yes; any other result leaves the list untouched.
            MessageBoxResult dr = CustomMessageBoxHelper.Show(StringUtils.GetString("RPD_CONTACT_DELETE") + "?", StringUtils.GetString("RPD_CCE_CONFIRM_CAPTOIN"), MessageBoxButton.YesNo);
            if (dr == MessageBoxResult.Yes)
            {
                try
                {
                    // Acts on the list's selected item, not on the clicked control, so nothing is
                    // deleted when no row is selected.
                    LocationAndEpListItem item = recentPairList.SelectedItem as LocationAndEpListItem;
                    if (item != null)
                    {
                        CCEPairPanelViewModel viewModel = this.DataContext as CCEPairPanelViewModel;
                        viewModel.Delete(item);
                    }
                }
                catch (Exception exception)
                {
                    LogManager.Debug("When connect in smartpairing, catch exception. ex: " + exception.Message);
                }

            }
        }

        private void recentPairList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CCEPairPanelViewModel viewModel = this.DataContext as CCEPairPanelViewModel; 
            // Copies whether a row is selected into the view model; for example, clearing the
            // selection sets the flag to false.
            if (recentPairList.SelectedItem != null)
            {
                viewModel.IsAnyListItemSelected = true;
            }
            else
            {
                viewModel.IsAnyListItemSelected = false;
            }
            
          
        }
    }
}
