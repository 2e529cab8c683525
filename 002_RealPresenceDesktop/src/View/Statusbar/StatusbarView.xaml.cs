/*
 * Drives the status bar: a left button that opens the shared server-connection panel, a right
 * button that opens the settings panel, and a spinning activity indicator. Both buttons use raw
 * mouse events. Their handlers are attached and detached as the main window's central panel and
 * the call status change, so the buttons are inert while a central panel is open or a call is
 * being set up. Hover, press and release set image indexes on StatusbarViewModel. That view model
 * also raises the CallStatus and ActivityIndicatorVisibility changes that drive detaching and the
 * rotation.
 */
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RealPresenceDesktop.ViewModel.Statusbar;

using System.Runtime.CompilerServices;
using RealPresenceDesktop.View.Setting;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Model.Call;
using System.Windows.Interop;
using System.Diagnostics;

namespace RealPresenceDesktop.View.Statusbar
{
	/// <summary>
	/// Interaction logic for StatusbarView.xaml
	/// </summary>
	public partial class StatusbarView : UserControl
	{
		/// <summary>
		/// Holds the connection panel when this view is the one that creates it; the window keeps
		/// the same instance in serverConnectionInfoPanel.
		/// </summary>
		private ServerConnectionInformationPanel serverConnectionInformationPanel = null;
		/// <summary>
		/// Set once in doBinding and returned by ViewModel; it is the same object as DataContext.
		/// </summary>
		private StatusbarViewModel _viewmodel = null;

		public StatusbarView()
		{
			this.InitializeComponent();

			doBinding();
			doInit();
			registerEvents();		
		}

		private void doInit()
		{
		}

		private void doBinding()
		{
			StatusbarViewModel viewmodel = new StatusbarViewModel();
			this.DataContext = viewmodel;
			_viewmodel = viewmodel;
		}

		private void registerEvents()
		{
			// ViewModel is read here, so doBinding must run first; otherwise this subscription
			// would hit a null view model.
			this.Loaded += this.StatusbarView_Loaded;
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;

		}

		#region Animation
		/// <summary>
		/// Spins the indicator about its centre (origin 0.5, 0.5) from 0 to 360 degrees every 500
		/// ms, repeating forever. A fresh RotateTransform replaces any earlier one on each call.
		/// </summary>
		private void startRotation()
		{
			RotateTransform rotateTransform = new RotateTransform();
			this.activityIndicator.RenderTransform = rotateTransform;
			this.activityIndicator.RenderTransformOrigin = new Point(0.5, 0.5);

			double durationInMilliseconds = Convert.ToDouble(500);

			RPDDoubleAnimation easeAnimation = new RPDDoubleAnimation();
			easeAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds));

			easeAnimation.From = 0.0;
			easeAnimation.To = 360.0;
			easeAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
			rotateTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, easeAnimation);
		}

		private void stopRotation()
		{
			RotateTransform rotateTransform = this.activityIndicator.RenderTransform as System.Windows.Media.RotateTransform;
			if (rotateTransform != null)
			{
				// Passing null removes the animation from the angle, so the indicator falls back
				// to the transform's base angle of 0.
				rotateTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
			}
		}
		#endregion
            		
        /// <summary>
        /// Opening a central panel detaches the buttons. Closing it reattaches them, except while
        /// CallManager still holds any call session, so a panel closing during a call does not
        /// re-enable them.
        /// </summary>
        void WPFWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CentralPanel")
            {
                if (ViewUtils.WPFWindow().CentralPanel != null)
                {
                    unRegisterButtonEvents();
                }
                else
                {
                    if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
                        return;
                    
                    registerButtonEvents();
                }

            }
            else if (e.PropertyName == "IsCameraStarting")
            {
            }
        }
        private void registerButtonEvents()
        {
            // Runs on this control's dispatcher and waits for it to finish. Every handler is
            // removed before it is added, so repeated calls leave exactly one subscription per
            // event. Removing with a new delegate instance works because delegates compare by
            // target and method.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (ViewUtils.WPFWindow().CentralPanel == null)
                {
                    unRegisterButtonEvents();
                    leftButton.MouseLeftButtonUp += new MouseButtonEventHandler(left_MouseLeftButtonUp);
                    leftButton.MouseLeftButtonDown += new MouseButtonEventHandler(button_MouseLeftButtonDown);
                    leftButton.MouseEnter += new System.Windows.Input.MouseEventHandler(button_MouseEnter);
                    leftButton.MouseLeave += new System.Windows.Input.MouseEventHandler(button_MouseLeave);

                    rightButton.MouseLeftButtonUp += new MouseButtonEventHandler(right_MouseLeftButtonUp);
                    rightButton.MouseLeftButtonDown += new MouseButtonEventHandler(button_MouseLeftButtonDown);
                    rightButton.MouseEnter += new System.Windows.Input.MouseEventHandler(button_MouseEnter);
                    rightButton.MouseLeave += new System.Windows.Input.MouseEventHandler(button_MouseLeave);
                }
                else
                {
                    unRegisterButtonEvents();
                    leftButton.MouseLeftButtonUp += new MouseButtonEventHandler(left_MouseLeftButtonUp);
                    leftButton.MouseLeftButtonDown += new MouseButtonEventHandler(button_MouseLeftButtonDown);
                    leftButton.MouseEnter += new System.Windows.Input.MouseEventHandler(button_MouseEnter);
                    leftButton.MouseLeave += new System.Windows.Input.MouseEventHandler(button_MouseLeave);

                    rightButton.MouseLeftButtonUp += new MouseButtonEventHandler(right_MouseLeftButtonUp);
                    rightButton.MouseLeftButtonDown += new MouseButtonEventHandler(button_MouseLeftButtonDown);
                    rightButton.MouseEnter += new System.Windows.Input.MouseEventHandler(button_MouseEnter);
                    rightButton.MouseLeave += new System.Windows.Input.MouseEventHandler(button_MouseLeave);
                }
            }));
        }
        private void unRegisterButtonEvents()
        {
            // Each -= does nothing when that handler is not attached, so this can be called in any
            // state.
            leftButton.MouseLeftButtonUp -= new MouseButtonEventHandler(left_MouseLeftButtonUp);
            leftButton.MouseLeftButtonDown -= new MouseButtonEventHandler(button_MouseLeftButtonDown);
            leftButton.MouseEnter -= new System.Windows.Input.MouseEventHandler(button_MouseEnter);
            leftButton.MouseLeave -= new System.Windows.Input.MouseEventHandler(button_MouseLeave);

            rightButton.MouseLeftButtonUp -= new MouseButtonEventHandler(right_MouseLeftButtonUp);
            rightButton.MouseLeftButtonDown -= new MouseButtonEventHandler(button_MouseLeftButtonDown);
            rightButton.MouseEnter -= new System.Windows.Input.MouseEventHandler(button_MouseEnter);
            rightButton.MouseLeave -= new System.Windows.Input.MouseEventHandler(button_MouseLeave);
        }
        private void StatusbarView_Loaded(object sender, RoutedEventArgs e)
        {
            // Buttons are enabled on load, and the window's view model is then watched for
            // CentralPanel changes.
            registerButtonEvents();
            
            WPFWindow myWindow = ViewUtils.WPFWindow();
            myWindow.ViewModel.PropertyChanged += WPFWindowViewModel_PropertyChanged;

            // If some view already created the connection panel, the existing one is reused.
            if (myWindow.serverConnectionInfoPanel == null)
            {
                serverConnectionInformationPanel = new ServerConnectionInformationPanel();
                serverConnectionInformationPanel.Visibility = Visibility.Collapsed;
                serverConnectionInformationPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                serverConnectionInformationPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                myWindow.videoGridCell.Children.Add(serverConnectionInformationPanel);
                myWindow.serverConnectionInfoPanel = serverConnectionInformationPanel;
            } 
        }
		
		/// <summary>
		/// Forwards view model changes: a new CallStatus goes to onCallStatusChanged, and the
		/// indicator spins exactly while ActivityIndicatorVisibility is Visible.
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if( e.PropertyName == "CallStatus" )
			{
				onCallStatusChanged(this.CallStatus);
			}
            else if (e.PropertyName == "ActivityIndicatorVisibility")
            {
                if(this.ActivityIndicatorVisibility == Visibility.Visible)
                    startRotation();
                else
                    stopRotation();
            }
		}
		
		private void onCallStatusChanged(RealPresenceDesktop.Model.Call.CallStatus status)
		{
			Utilities.LogManager.Debug("Statusbar::onCallStatusChanged - Call status changed to {0}", status.ToString());

			// Dialing, an incoming call or a disconnect detaches the buttons, and connected
			// changes nothing. Only closed reattaches them; other statuses leave the handlers as
			// they are.
			switch(status)
			{
				case CallStatus.dialPending:
					unRegisterButtonEvents();
					break;
				case CallStatus.incomingCall:
					unRegisterButtonEvents();
					break;
				case CallStatus.connected:
					break;
				case CallStatus.disconnected:
					unRegisterButtonEvents();
					break;
				case CallStatus.closed:
					registerButtonEvents();
					break;
			}
		}

        private void left_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Utilities.LogManager.Debug("Statusbar::left_MouseLeftButtonUp - Enter...");
            
            // Release puts the image back to index 0 before the panel opens;
            // button_MouseLeftButtonDown set it to 2 on press.
            this.ViewModel.LeftButtonImageIndex = 0;

            WPFWindow mainWindow = ViewUtils.WPFWindow();
            // Creates the shared panel on demand, with the same collapsed, centred setup as
            // StatusbarView_Loaded, so ShowPanel never runs on a null panel.
            if (mainWindow.serverConnectionInfoPanel == null)
            {
                ServerConnectionInformationPanel serverConnectionInformationPanel = new ServerConnectionInformationPanel();
                serverConnectionInformationPanel.Visibility = Visibility.Collapsed;
                serverConnectionInformationPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                serverConnectionInformationPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                mainWindow.videoGridCell.Children.Add(serverConnectionInformationPanel);
                mainWindow.serverConnectionInfoPanel = serverConnectionInformationPanel;
            }
            mainWindow.serverConnectionInfoPanel.ShowPanel();           

            Utilities.LogManager.Debug("Statusbar::left_MouseLeftButtonUp - Exit...");
        }

        private void right_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Utilities.LogManager.Debug("Statusbar::right_MouseLeftButtonUp - Enter...");
            
            WPFWindow wPFWindow = ViewUtils.WPFWindow();
            // The settings panel is looked up by its XAML name on the main window and cast.
            // ShowPanel runs before the image index is reset to 0.
            SettingPanel settingPanel = (SettingPanel)wPFWindow.FindName("settingPanel");
            settingPanel.ShowPanel();
            
            this.ViewModel.RightButtonImageIndex = 0;

            Utilities.LogManager.Debug("Statusbar::right_MouseLeftButtonUp - Exit...");
        }

		/// <summary>
		/// Image index 2 marks the pressed look. The same handler serves both buttons, and any
		/// sender other than leftButton is treated as the right one.
		/// </summary>
		private void button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender == leftButton)
			{
				this.ViewModel.LeftButtonImageIndex = 2;
			}
			else
			{
				this.ViewModel.RightButtonImageIndex = 2;
			}
		}

		/// <summary>
		/// Index 1 is the hover look, set when the pointer enters either button.
		/// </summary>
		private void button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (sender == leftButton)
			{
				this.ViewModel.LeftButtonImageIndex = 1;
			}
			else
			{
				this.ViewModel.RightButtonImageIndex = 1;
			}
		}

		/// <summary>
		/// Leaving a button returns it to index 0, including after a press that was never released
		/// over it.
		/// </summary>
		private void button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (sender == leftButton)
			{
				this.ViewModel.LeftButtonImageIndex = 0;
			}
			else
			{
				this.ViewModel.RightButtonImageIndex = 0;
			}
		}

		public void ToggleShowTimeVisibility( object sender, DependencyPropertyChangedEventArgs e )
		{
		}
        

        #region Public Property
		public StatusbarViewModel ViewModel
		{
			get	{ return _viewmodel;}		
		}

		/// <summary>
		/// Canvas.GetLeft returns NaN when no Left is set, and NaN != value is always true, so the
		/// first assignment always goes through; Y behaves the same with Top.
		/// </summary>
		public double X
		{
			get { return Canvas.GetLeft(this);}
			set { if( X != value ){ Canvas.SetLeft(this,value);}}
		}

		public double Y
		{
			get { return Canvas.GetTop(this);}
			set { if( Y != value ){ Canvas.SetTop(this,value);}}
		}

		public String MyNumber
		{
			get { return this.ViewModel.MyNumber; }
			set { this.ViewModel.MyNumber = value; }
		}

		/// <summary>
		/// Read-only pass-throughs to the view model; ViewModel_PropertyChanged reads these to act
		/// on the new values.
		/// </summary>
		public Visibility ActivityIndicatorVisibility
		{
			get { return this.ViewModel.ActivityIndicatorVisibility; }
		}
		
		public RealPresenceDesktop.Model.Call.CallStatus CallStatus
		{
			get { return this.ViewModel.CallStatus; }
		}
		#endregion
	}
}
