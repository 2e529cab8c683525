/*
 * A licence error panel with two buttons. The Active button replaces this panel in the main
 * window's licence container with a new LicenceInputPanel. The home button hides the central
 * panel, when there is one, and shows the entrance view.
 */
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Licence;
using System.Windows.Media.Animation;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.View.Licence
{
	public partial class LicenceErrorPanel : UserControl
	{  

        #region constructor

        /// <summary>
        /// Constructor of LicenceErrorPanel.
        /// </summary>
        public LicenceErrorPanel()
        {
            InitializeComponent();
            // The main window is cached here so that Active_Click can reach its licence panel
            // container later.
            this.win = ViewUtils.WPFWindow();
            doBinding();
        }

        private void doBinding()
        {
            LicenceErrorViewModel viewmodel = new LicenceErrorViewModel();
            this.DataContext = viewmodel;
        }

        private WPFWindow win;
        
        private void Active_Click(object sender, RoutedEventArgs e)
        {
            // The panel is hidden and removed before the input panel is added, so the container
            // holds the input panel in its place rather than both.
            this.Visibility = Visibility.Hidden;
            win.licencePanel.container.Children.Remove(this);
            LicenceInputPanel licInputPanel = new LicenceInputPanel();
            licInputPanel.Visibility = Visibility.Visible;
            win.licencePanel.container.Children.Add(licInputPanel);
        }

        #endregion


        private void homeBtn_Click(object sender, RoutedEventArgs e)
        {
            // CentralPanel can be null, and only an existing one is hidden; the entrance view is
            // shown either way.
            if (ViewUtils.WPFWindow().CentralPanel != null)
                ViewUtils.WPFWindow().CentralPanel.Visibility = Visibility.Hidden;
            ViewUtils.WPFWindow().entranceView.ShowPanel();
        }

    }
}
