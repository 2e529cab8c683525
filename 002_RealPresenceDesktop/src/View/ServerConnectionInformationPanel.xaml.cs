/*
 * A user control that shows server connection information in the main window's single central
 * panel slot, with a pop-up tip that explains individual list items. The constructor creates the
 * panel's own view model as its DataContext, then resizes the panel on load from an 800x540 design
 * size. ShowPanel claims the central slot only when it is empty; ClosePanel releases it, may bring
 * back the scenario selection view, and raises PanelClosed. Tip buttons carry their list item in
 * Tag, and a click fills and positions the shared tip after layout. Clicks on the canvas hide the
 * tip, but clicks on the tip itself do not.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.ViewModel.ServerConnectionInformation;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View {
    public partial class ServerConnectionInformationPanel : UserControl {
        /// <summary>
        /// The tip button clicked last. The next click compares against it so that a second click
        /// on the same button closes the tip, and the tip is hidden when this button stops being
        /// visible.
        /// </summary>
        private Button prevTipButton = null;
        private ServerConnectionInformationPanelViewModel _viewmodel = null;

        #region -------------- Event ------------------------
        public event Action<View.ServerConnectionInformationPanel> PanelClosed;
        #endregion

        #region -------------- Constructor or Init ---------------------
        public ServerConnectionInformationPanel() {
            InitializeComponent();
            this.doBinding();
            this.doInit();
            this.registerEvents();
            // Z-index 2 within the parent Canvas draws the panel above siblings that have a lower
            // z-index.
            Canvas.SetZIndex(this, 2);
        }

        private void doBinding() {
            ServerConnectionInformationPanelViewModel viewmodel = new ServerConnectionInformationPanelViewModel();
            this.DataContext = viewmodel;
            this._viewmodel = viewmodel;
        }

        private void doInit() {
        }

        private void registerEvents() {
            this.Loaded += new RoutedEventHandler(this.ServerConnectionInformationPanel_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.ServerConnectionInformationPanel_IsVisibleChanged);
        }
        #endregion

        #region ----------------------- Event Handler ------------------
        private void ServerConnectionInformationPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // This reads the control's Visibility rather than the event's new value, so whenever
            // the panel is shown, a tip left open from an earlier showing starts hidden.
            if (this.Visibility == Visibility.Visible) {
                this.tipPanel.Visibility = Visibility.Hidden;
            }
        }

        private void ServerConnectionInformationPanel_Loaded(object sender, RoutedEventArgs e) {
            // The 800x540 design size goes through ConvertCoordinatesEx, which fills in converted;
            // the result sizes both the panel and serviceConnection, so the two stay the same
            // size.
            Size size = new Size(800, 540);
            Size converted = new Size();
            ViewUtils.ConvertCoordinatesEx(size, ref converted);
            this.Width = converted.Width;
            this.Height = converted.Height;
            serviceConnection.Width = converted.Width;
            serviceConnection.Height = converted.Height;
        }

        private void CloseButtonClicked(object sender, RoutedEventArgs e) {
            this.ClosePanel();
        }

        public void ShowPanel() {
            WPFWindow view = ViewUtils.WPFWindow();
            // If another panel already holds the slot, nothing happens and this panel stays as it
            // was.
            if (view.CentralPanel == null) {
                this.Visibility = Visibility.Visible;
                view.CentralPanel = this;
            }
        }


        public void ClosePanel() {
            WPFWindow view = ViewUtils.WPFWindow();
            // The slot is released only when a ServerConnectionInformationPanel holds it, but the
            // scenario check and PanelClosed still run in every case.
            if (view.CentralPanel != null && view.CentralPanel is ServerConnectionInformationPanel) {
                this.Visibility = Visibility.Hidden;
                view.CentralPanel = null;
            }
            if (ViewUtils.WPFWindow().NotInMainPanel()) {
                ViewUtils.WPFWindow().selectScenarioView.ShowPanel();
            }
            if (this.PanelClosed != null) this.PanelClosed(this);

        }

        private void TipButtonClicked(object sender, RoutedEventArgs e) {
            Button tipButton = sender as Button;
            tipTextBlock.Inlines.Clear();
            // If Tag is not a list item, the tip text stays empty, but the tip still opens or
            // closes below.
            ServerConnectionInformationListItem item = tipButton.Tag as ServerConnectionInformationListItem;
            if (item != null) {
                tipTextBlock.Inlines.Add(FormattedStringUtil.Traverse(item.Description));
            }
            // The old button is captured before the field is overwritten, so the deferred callback
            // compares against the button clicked before this one.
            Button previousTipButton = this.prevTipButton;
            this.prevTipButton = tipButton;
            // Background priority lets layout run first, so tipPanel.ActualWidth and ActualHeight
            // reflect the new text when the tip is placed.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate {
                Point pos = tipButton.TranslatePoint(new Point(0, 0), this);
                // The tip sits 5 units in from the panel's right edge with its bottom at the
                // button's top; for example, with a panel 800 wide, a tip 300 wide and 60 high,
                // and the button at Y 400, Left is 495 and Top is 340.
                tipPanel.SetValue(Canvas.LeftProperty, this.ActualWidth - tipPanel.ActualWidth - 5);
                tipPanel.SetValue(Canvas.TopProperty, pos.Y - tipPanel.ActualHeight);

                // A hidden tip opens. A visible tip closes on a repeat click of the same button,
                // and otherwise stays open at the new button's position.
                if (tipPanel.Visibility == Visibility.Hidden) {
                    tipPanel.Visibility = Visibility.Visible;
                }
                else if (previousTipButton == tipButton) {
                    tipPanel.Visibility = Visibility.Hidden;
                }
                return null;
            }), null);
        }

        private void TipButtonVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            Button changedTipButton = sender as Button;
            // Only hiding the button that opened the tip closes it; other buttons changing
            // visibility leave it alone.
            if (this.prevTipButton == sender && changedTipButton.Visibility != System.Windows.Visibility.Visible) {
                tipPanel.Visibility = Visibility.Hidden;
            }
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // tipPanel_MouseLeftButtonUp marks its clicks handled, so only clicks outside the tip
            // reach this point and close it.
            if (tipPanel.Visibility != Visibility.Hidden) {
                tipPanel.Visibility = Visibility.Hidden;
            }
        }

        private void tipPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Prevent clicking on the tip from closing the tip
            e.Handled = true;
        }
        #endregion

        public ServerConnectionInformationPanelViewModel  ViewModel {
            get { return this._viewmodel; }
        }
    }
}
