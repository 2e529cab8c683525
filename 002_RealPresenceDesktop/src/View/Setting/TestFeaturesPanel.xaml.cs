/*
 * Guards test features with a password. A correct entry is stored through the view model, which is
 * then told that no password is needed. Each time the input grid is shown, the previous entry and
 * error text are cleared. Outside code can call updateUIFromDB to reload the view model's values
 * from stored preferences.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// Interaction logic for TestFeaturesPanel.xaml
    /// </summary>
    public partial class TestFeaturesPanel : UserControl
    {
        public TestFeaturesPanel()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            TestFeaturesPanelViewModel viewModel = this.DataContext as TestFeaturesPanelViewModel;
            // The entry is compared with a fixed literal; a mismatch only shows the error text and
            // leaves the view model unchanged.
            if (!"456".Equals(password.Password))
            {                
                passwordErrorTextBlock.Visibility = Visibility.Visible;
            }
            else
            {                
                viewModel.TestFeaturePassword = "456";
                viewModel.SaveTestFeaturePassword();               
                viewModel.NeedPassword = false;
            }
        }

        private void PasswordInputGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler runs on every visibility change but acts only when the grid becomes
            // visible, so each new showing starts with an empty box and no error.
            if (pwdInputGrid.Visibility == Visibility.Visible)
            {
                password.Password = string.Empty;
                passwordErrorTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        public void updateUIFromDB()
        {
            TestFeaturesPanelViewModel viewModel = this.DataContext as TestFeaturesPanelViewModel;
            viewModel.getPreferenceValueFromDB();
        }

    }
}
