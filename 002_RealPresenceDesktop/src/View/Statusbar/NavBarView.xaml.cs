/*
 * Runs the bottom navigation bar's Settings, User Info and Back toggle buttons and keeps them in
 * step with the panels they open. Clicking Settings or User Info first closes the central panel
 * through a ClosePanel method found by reflection. It then shows the settings panel or the shared
 * server-connection panel, and the other buttons are disabled while that panel is up. Each panel's
 * PanelClosed event, hooked on Loaded, re-enables the buttons and unchecks its toggle. Back leaves
 * call mode and returns to the scenario selection view.
 */
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.ViewModel.Statusbar;
using RealPresenceDesktop.Utilities;
using System.Windows.Controls;
using System;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Reflection;
using RealPresenceDesktop.View.Setting;
using RealPresenceDesktop.Model.Call;

namespace RealPresenceDesktop.View.Statusbar
{
    /// <summary>
    /// Interaction logic for NavBarView.xaml 
    /// </summary>
    public partial class NavBarView : UserControl
    {
        public NavBarView()
        {
            InitializeComponent();            

            doBinding();

            doInit();

            registerEvents();
        }

        public void SetUserNumber(string UserNumber)
        {
            tbNumber.Text = UserNumber;
        }
        /// <summary>
        /// Status 0, 1 or 2 picks the normal, problem or not-working icon set. Each case stores a
        /// bitmap as the shown image and a URI for the click image. Any other value leaves the
        /// current icons untouched.
        /// </summary>
        public void SetInfoImage(int status)
        {
            switch (status) {
                case 0:
                    ButtonImageDependencyObject.SetImage(btnUserInfo, new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/Statusbar/bottom_icon_info_normal.png")));
                    ButtonImageDependencyObject.SetImageUri(btnUserInfo, new Uri("pack://application:,,,/Resources/Icons/Statusbar/bottom_icon_info_click.png"));
                    break;
                case 1:
                    ButtonImageDependencyObject.SetImage(btnUserInfo, new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/Statusbar/bottom_icon_info_problem_normal.png")));
                    ButtonImageDependencyObject.SetImageUri(btnUserInfo, new Uri("pack://application:,,,/Resources/Icons/Statusbar/bottom_icon_info_problem_click.png"));
                    break;
                case 2:
                    ButtonImageDependencyObject.SetImage(btnUserInfo, new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/Statusbar/bottom_icon_info_not_work_normal.png")));
                    ButtonImageDependencyObject.SetImageUri(btnUserInfo, new Uri("pack://application:,,,/Resources/Icons/Statusbar/bottom_icon_info_not_work_click.png"));
                    break;
            }
        }

        private void doBinding()
        {

        }

        private void doInit()
        {
        }

        private void registerEvents()
        {
            Loaded += NavBarView_Loaded;            
        }

        /// <summary>
        /// Runs on every Loaded, so each handler is removed before it is added, keeping exactly one
        /// subscription per panel even when the control is loaded again. The server-connection
        /// panel is created here only if the window has none yet; it starts collapsed and centred
        /// in the video grid cell, and the window holds it for other views.
        /// </summary>
        private void NavBarView_Loaded(object sender, RoutedEventArgs e)
        {
            WPFWindow wPFWindow = ViewUtils.WPFWindow();
            
            if (wPFWindow.serverConnectionInfoPanel == null)
            {
                ServerConnectionInformationPanel serverConnectionInformationPanel = new ServerConnectionInformationPanel();
                serverConnectionInformationPanel.Visibility = Visibility.Collapsed;
                wPFWindow.videoGridCell.Children.Add(serverConnectionInformationPanel);
                serverConnectionInformationPanel.HorizontalAlignment = HorizontalAlignment.Center;
                serverConnectionInformationPanel.VerticalAlignment = VerticalAlignment.Center;
                wPFWindow.serverConnectionInfoPanel = serverConnectionInformationPanel;
            }
            wPFWindow.serverConnectionInfoPanel.IsVisibleChanged -= serverConnectionInfoPanel_IsVisibleChanged;
            wPFWindow.serverConnectionInfoPanel.IsVisibleChanged += serverConnectionInfoPanel_IsVisibleChanged;
            wPFWindow.serverConnectionInfoPanel.PanelClosed -= serverConnectionInfoPanel_PanelClosed;
            wPFWindow.serverConnectionInfoPanel.PanelClosed += serverConnectionInfoPanel_PanelClosed;

            SettingPanel settingPanel = (SettingPanel)wPFWindow.FindName("settingPanel");
            settingPanel.PanelClosed -= settingPanel_PanelClosed;
            settingPanel.PanelClosed += settingPanel_PanelClosed;

            // Both toggles start unchecked, matching the state where neither panel is open.
            btnSetting.IsChecked = false;
            btnUserInfo.IsChecked = false;
        }

        /// <summary>
        /// Only the change to visible matters: Back is re-enabled, and hiding leaves it as it is.
        /// </summary>
        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                btnBack.IsEnabled = true;
            }
        }

        /// <summary>
        /// When the server-connection panel appears, Back and Settings are disabled so no second
        /// panel can open over it; serverConnectionInfoPanel_PanelClosed turns both back on.
        /// </summary>
        private void serverConnectionInfoPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                btnBack.IsEnabled = false;
                btnSetting.IsEnabled = false;
            }
        }

        /// <summary>
        /// Undoes what Button_Click disabled and clears the Settings toggle, so the next click
        /// opens the panel again.
        /// </summary>
        private void settingPanel_PanelClosed(SettingPanel obj)
        {
            btnUserInfo.IsEnabled = true;
            btnBack.IsEnabled = true;
            btnSetting.IsChecked = false;
        }

        private void serverConnectionInfoPanel_PanelClosed(ServerConnectionInformationPanel obj)
        {
            btnSetting.IsEnabled = true;
            btnBack.IsEnabled = true;
            btnUserInfo.IsChecked = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            WPFWindow wPFWindow = ViewUtils.WPFWindow();            
            SettingPanel settingPanel = (SettingPanel)wPFWindow.FindName("settingPanel");

            // A click while settings is already showing only forces the RadioButton back to
            // checked, so the toggle matches the open panel and nothing reopens.
            if (settingPanel.IsVisible)
            {
                ((RadioButton)sender).IsChecked = true;
                return;
            }

            // Keeps closing whatever WPFWindow reports as CentralPanel until it reports none.
            // ClosePanel is looked up by name and invoked with no arguments, so any panel type
            // with a public parameterless ClosePanel is handled.
            while (wPFWindow.CentralPanel != null)
            {
                MethodInfo methodInfo = wPFWindow.CentralPanel.GetType().GetMethod("ClosePanel");

                if (methodInfo != null)
                {
                    methodInfo.Invoke(wPFWindow.CentralPanel, null);
                }
            }

            // User Info and Back stay disabled until settingPanel_PanelClosed runs.
            settingPanel.ShowPanel();
            btnUserInfo.IsEnabled = false;
            btnBack.IsEnabled = false;
        }

        private void btnUserInfo_Click(object sender, RoutedEventArgs e)
        {
            WPFWindow wPFWindow = ViewUtils.WPFWindow();            
            // Same guard as for Settings: if the connection panel is already visible, the toggle
            // is just kept checked.
            if (wPFWindow.serverConnectionInfoPanel.IsVisible)
            {
                ((RadioButton)sender).IsChecked = true;
                return;
            }

            while (wPFWindow.CentralPanel != null)
            {
                MethodInfo methodInfo = wPFWindow.CentralPanel.GetType().GetMethod("ClosePanel");

                if (methodInfo != null)
                {
                    methodInfo.Invoke(wPFWindow.CentralPanel, null);
                }
            }            

            // The camera is stopped once the panel is shown. Marking the event handled stops the
            // Click from routing further up the element tree.
            wPFWindow.serverConnectionInfoPanel.ShowPanel();
            ViewUtils.WPFWindow().StopCamera();

            e.Handled = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            btnBack.IsChecked = false;
            // Call mode is turned off before the central panel is closed. Unlike the Settings and
            // User Info handlers, only one ClosePanel call is made, and only if a central panel
            // exists.
            ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IsCallMode = false;

            WPFWindow wPFWindow = ViewUtils.WPFWindow();
            if (wPFWindow.CentralPanel != null)
            {
                MethodInfo methodInfo = wPFWindow.CentralPanel.GetType().GetMethod("ClosePanel");

                if (methodInfo != null)
                {
                    methodInfo.Invoke(wPFWindow.CentralPanel, null);
                }
            }

            
            // IsFromBack is set before ShowPanel is called. ShowBack(false) then swaps Back for
            // User Info, and all three buttons are enabled.
            ViewUtils.WPFWindow().selectScenarioView.IsFromBack = true;
            ViewUtils.WPFWindow().selectScenarioView.ShowPanel();
            ShowBack(false);
            btnSetting.IsEnabled = true;
            btnUserInfo.IsEnabled = true;
            btnBack.IsEnabled = true;
        }

        /// <summary>
        /// True swaps User Info for Back, but Back is not made visible in pairing mode; false
        /// restores User Info and hides Back. Hidden, not Collapsed, keeps each button's layout
        /// space, so the bar does not shift.
        /// </summary>
        public void ShowBack(bool isShowBack)
        {
            if (isShowBack)
            {
                btnUserInfo.Visibility = Visibility.Hidden;
                if(!ViewUtils.WPFWindow().IsPairingMode())
                {
                    btnBack.Visibility = Visibility.Visible;
                }
            }
            else
            {
                btnUserInfo.Visibility = Visibility.Visible;
                btnBack.Visibility = Visibility.Hidden;
            }
        }
    }
}
