/*
 * Runs a staged enterprise sign-in flow with an email step, a server step and a detail step. Each
 * step is a child view, created on first use and swapped into the container, and all of them share
 * this panel's view model as their DataContext. When the panel becomes visible it refreshes the
 * view model and picks the starting step by whether an email is saved. Forward clicks and back
 * buttons move between the steps, and back on the email step hands over to the entrance view. When
 * the CMA connection reports Connected while this panel is in front, it closes itself and opens
 * the scenario view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.ServerConnectionManage;
using System.ComponentModel;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// SignInPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SignInPanel : UserControl
    {
        /// <summary>
        /// Each child view is created once and then reused, so its wiring and any entered values
        /// survive when the user switches between steps.
        /// </summary>
        private EnterpriseSignInDetailView detailView;
        private EnterpriseSignInEmailView emailView;
        private EnterpriseSignInServerView serverView;

        /// <summary>
        /// InitializeComponent must run before registerEvent, because registerEvent subscribes to
        /// coverImage, which only exists once the XAML has loaded.
        /// </summary>
        public SignInPanel()
        {
            LogManager.Debug("SignInPanel start!");
            InitializeComponent();
            doDataBinding();
            registerEvent();
            registeProgressBar();
        }

        private void doDataBinding()
        {
            // This same view model instance is later given to every child view, so all steps read
            // and write one set of sign-in data.
            this.DataContext = new SignInPanelViewModel();
        }

        private void registerEvent()
        {
            LogManager.Debug("SignInPanel::registerEvent start!");
            // Fires on every status change; CMAStatusChanged reacts only to Connected.
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += new EventHandler(cmaConnectionStatusChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(SignInPanel_IsVisibleChanged);
            this.Loaded += new RoutedEventHandler(SignInPanel_Loaded);
            // The handler checks coverImage.Visibility, so setting it to Visible starts the
            // spinner and Hidden or Collapsed stops it.
            coverImage.IsVisibleChanged += new DependencyPropertyChangedEventHandler(coverImage_IsVisibleChanged);
            this.SizeChanged += new SizeChangedEventHandler(SignInPanel_SizeChanged);
        }

        void SignInPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Diagnostic only: prints the explicit Width and Height on each resize.
            Console.WriteLine(this.Width.ToString() + "   " + this.Height.ToString());
        }

        void coverImage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (coverImage.Visibility == Visibility.Visible)
            {
                startRotation();
            }
            else
            {
                stopRotation();
            }
        }

        void SignInPanel_Loaded(object sender, RoutedEventArgs e)
        {
            setViewLayout();
        }

        private void setViewLayout()
        {
            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            // Runs on Loaded: ViewUtils.ConvertCoordinatesEx turns the 800x540 design size into
            // the actual size, which is then written to Width and Height.
            Size designSize = new Size(800, 540);
            Size size = new Size();
            ViewUtils.ConvertCoordinatesEx(designSize, ref size);
            this.Width = size.Width;
            this.Height = size.Height;
        }

        private void cmaConnectionStatusChanged(object sender, EventArgs e)
        {
            CMAStatusChanged();
        }

        public void CMAStatusChanged()
        {
            LogManager.Debug("SignInPanel::CMAStatusChanged start!");
            // Any other status leaves the panel as it is.
            if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected)
            {
                // Acts only when the window's signInView holds the central slot, so a connection
                // that completes behind another panel does not pull the user away.
                if (ViewUtils.WPFWindow().CentralPanel != null && ViewUtils.WPFWindow().CentralPanel == ViewUtils.WPFWindow().signInView)
                {
                    ViewUtils.CloseCentralPanel();
                    // Signed in: on to the choice between calling and pairing (or the remembered one).
                    ViewUtils.WPFWindow().selectScenarioView.ShowPanel();
                    ViewUtils.ShowNavBar(true, false);
                }
            }
            LogManager.Debug("SignInPanel::CMAStatusChanged end!");
        }

        private SignInPanelViewModel ViewModel
        {
            // Yields null if DataContext is not a SignInPanelViewModel.
            get { return DataContext as SignInPanelViewModel; }
        }

        #region Progress bar
        private void registeProgressBar()
        {
            LogManager.Debug("SignInPanel::registeProgressBar start!");
        }

        private void startRotation()
        {
            // A fresh transform replaces any earlier one. The origin (0.5, 0.5) makes the image
            // spin about its centre rather than its top-left corner.
            RotateTransform trans = new RotateTransform();
            signInProgressBar.RenderTransform = trans;
            signInProgressBar.RenderTransformOrigin = new Point(0.5, 0.5);

            // 0.5 * 1000 gives 500 ms per 0 to 360 turn, which is two turns a second, repeated
            // until stopRotation runs.
            double seconds = 0.5F * 1000;
            RPDDoubleAnimation angleAnimation = new RPDDoubleAnimation();
            angleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(seconds));
            angleAnimation.From = 0.0F;
            angleAnimation.To = 360.0F;
            angleAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            trans.BeginAnimation(RotateTransform.AngleProperty, angleAnimation);
        }

        private void stopRotation()
        {
            RotateTransform trans = signInProgressBar.RenderTransform as RotateTransform;
            if (trans != null)
            {
                // A null animation removes the running one, and the angle drops back to its base
                // value.
                trans.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }
        #endregion

        private void SignInPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LogManager.Debug("SignInPanel::SignInPanel_IsVisibleChanged start!");
            // Fires on both show and hide; only the show case acts. The refresh comes first so the
            // Email check sees reloaded data.
            if (this.Visibility == Visibility.Visible)
            {
                ViewModel.refreshData();
                decideShowWhichPanel();
            }
        }

        private void decideShowWhichPanel()
        {
            LogManager.Debug("SignInPanel::decideShowWhichPanel start!");
            SignInPanelViewModel viewModel = (SignInPanelViewModel)this.DataContext;
            // For example, a saved email goes to the detail step with the server address
            // read-only, while a null or empty email goes to the email step.
            if (!string.IsNullOrEmpty(viewModel.Email))//if saved email address, show server detail, and set server address ReadOnly State
            {
                showSignInDetailsView(SignInStage.DetailState);
                viewModel.setServerAddrReadOnlyValue();
            }
            else
            {
                showSignInDetailsView(SignInStage.EmailStage);//otherwise show email panel
            }
        }

        private void OnSkipClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SignInPanel::OnSkipSignInClick start!");
            // Only hides the panel; CentralPanel is not cleared here.
            Visibility = Visibility.Hidden;
            ViewUtils.LaunchLicenceView();
        }

        private void OnResolveEmailAddressClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SignInPanel::OnShowSignInDetailsClick start!");
            // Forward step from email to server.
            showSignInDetailsView(SignInStage.ServerStatge);
        }

        private void OnResolveServerAddressClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SignInPanel::OnShowSignInDetailsClick start!");
            // Forward step from server to detail.
            showSignInDetailsView(SignInStage.DetailState);
        }

        /// <summary>
        /// ShowPanel
        /// </summary>
        public void ShowPanel()
        {
            WPFWindow mainWindow = ViewUtils.WPFWindow();
            // Claims the central slot only when it is empty; otherwise nothing changes, not even
            // visibility.
            if (mainWindow.CentralPanel == null)
            {
                mainWindow.CentralPanel = this;
                this.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// ClosePanel
        /// </summary>
        public void ClosePanel()
        {
            WPFWindow mainWindow = ViewUtils.WPFWindow();
            // Clears the slot when its occupant is any SignInPanel, not just this instance.
            if (mainWindow.CentralPanel != null && mainWindow.CentralPanel is SignInPanel)
            {
                this.Visibility = Visibility.Hidden;
                mainWindow.CentralPanel = null;
            }
        }

        public void showSignInViewAndDeactiveDialpad()
        {
            WPFWindow mainWindow = ViewUtils.WPFWindow();
            this.Visibility = Visibility.Visible;
            ((SignInPanelViewModel)this.DataContext).RegisteErrorMsgVisibility = System.Windows.Visibility.Hidden;
            // The slot is taken directly, overriding any occupant. The ShowPanel call that follows
            // then finds the slot filled and changes nothing.
            mainWindow.CentralPanel = this;
            ShowPanel();
            ViewUtils.ShowSidebar(false);//call public api
        }

        public void showSignInDetailsView(SignInStage signInStage)
        {
            // Every case builds its view on first use and wires its callbacks. It then clears the
            // container before adding the view, so only one step view is shown at a time. A value
            // outside these cases leaves the container untouched.
            switch (signInStage)
            {
                case SignInStage.EmailStage:
                    if (emailView == null)
                    {
                        emailView = new EnterpriseSignInEmailView();
                        emailView.DataContext = this.DataContext;
                        emailView.OnResolveAddressClicked = new RoutedEventHandler(OnResolveEmailAddressClick);
                        emailView.OnBackToHomeClicked = new RoutedEventHandler(OnEmailBackBtnClick);
                    }
                    container.Children.Clear();
                    container.Children.Add(emailView);
                    break;
                case SignInStage.ServerStatge:
                    if (serverView == null)
                    {
                        serverView = new EnterpriseSignInServerView();
                        serverView.DataContext = this.DataContext;
                        serverView.OnResolveAddressClicked = new RoutedEventHandler(OnResolveServerAddressClick);
                        serverView.OnBackToHomeClicked = new RoutedEventHandler(OnServerBackBtnClick);
                    }
                    container.Children.Clear();
                    container.Children.Add(serverView);
                    break;
                case SignInStage.DetailState:
                    if (detailView == null)
                    {
                        detailView = new EnterpriseSignInDetailView();
                        detailView.DataContext = this.DataContext;
                        detailView.OnBackToSignInViewClicked = new RoutedEventHandler(OnDetailBackBtnClick);
                    }
                    container.Children.Clear();
                    container.Children.Add(detailView);
                    break;
            }

            // The view model is told the new stage after the swap; the null check covers a
            // DataContext that is not the expected view model.
            SignInPanelViewModel viewModel = (SignInPanelViewModel)this.DataContext;
            if (viewModel != null)
            {
                viewModel.SetCurrentStage(signInStage);
            }
        }

        private void OnEmailBackBtnClick(object sender, RoutedEventArgs e)
        {
            WPFWindow mainWindow = ViewUtils.WPFWindow();
            // Hides this panel and shows the entrance view; CentralPanel is not reset here.
            this.Visibility = Visibility.Hidden;
            ViewUtils.WPFWindow().entranceView.ShowPanel();
        }

        private void OnServerBackBtnClick(object sender, RoutedEventArgs e)
        {
            // The back chain runs from detail to server to email, then from email to the entrance
            // view.
            showSignInDetailsView(SignInStage.EmailStage);
        }

        private void OnDetailBackBtnClick(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("SignInPanel::OnBackToSignInViewClick start!");
            // Goes back to the server step, not straight to email.
            showSignInDetailsView(SignInStage.ServerStatge);
        }
    }
}
