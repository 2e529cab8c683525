/*
 * Code-behind for a far-end camera control pad with four direction buttons and two zoom buttons.
 * Pressing a button records a FECC key in _feccKey, enlarges the button and the centre button, and
 * sends START to the first call session's media session. It then starts a 300 ms auto-reset timer
 * whose ticks resend that key with CONTINUE. Releasing the button restores the sizes and stops the
 * timer. The pressed-state flags go to a per-view SendFECCViewModel, which also tracks whether the
 * mouse is over the pad.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;


using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ViewModel.SideBarInCall;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View.SideBarInCall
{
	public partial class SendFECCView : UserControl
	{
        /// <summary>
        /// Interval in milliseconds. With no SynchronizingObject set, Elapsed runs on a thread-pool
        /// thread rather than the UI thread.
        /// </summary>
        Timer _sendFECCTimer = new Timer(300.0);
        /// <summary>
        /// Shared between the press handler, which writes it, and every timer tick, which reads it.
        /// It keeps its last value after release.
        /// </summary>
        FECCKey _feccKey;


        SendFECCViewModel _viewmodel = null;

		public SendFECCView()
		{
			this.InitializeComponent();
            doBinding();

            this.Loaded += new RoutedEventHandler(SendFECCView_Loaded);
		}

        /// <summary>
        /// Each view gets its own view model instance, unlike MusicView's shared singleton.
        /// ViewModel returns this same object to the handlers.
        /// </summary>
        private void doBinding()
        {
            SendFECCViewModel viewmodel = new SendFECCViewModel();
            this.DataContext = viewmodel;
            _viewmodel = viewmodel;
        }

        void SendFECCView_Loaded(object sender, RoutedEventArgs e)
        {
            this.MouseEnter += SendFECCView_MouseEnter;
            this.MouseLeave += SendFECCView_MouseLeave;
            
            // The trailing true subscribes even to events already marked handled. Button handles
            // MouseLeftButtonDown itself to drive Click, so an ordinary subscription would miss
            // the press.
            leftButton.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(button_MouseLeftButtonDown), true);
            leftButton.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(button_MouseLeftButtonUp), true);

            topButton.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(button_MouseLeftButtonDown), true);
            topButton.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(button_MouseLeftButtonUp), true);

            rightButton.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(button_MouseLeftButtonDown), true);
            rightButton.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(button_MouseLeftButtonUp), true);

            bottomButton.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(button_MouseLeftButtonDown), true);
            bottomButton.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(button_MouseLeftButtonUp), true);

            zoomIn.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(button_MouseLeftButtonDown), true);
            zoomIn.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(button_MouseLeftButtonUp), true);

            zoomOut.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(button_MouseLeftButtonDown), true);
            zoomOut.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(button_MouseLeftButtonUp), true);

            // The timer is only configured here; a button press is what starts it.
            _sendFECCTimer.Elapsed += new ElapsedEventHandler(_sendFECCTimer_Elapsed);
            _sendFECCTimer.AutoReset = true;
        }

        /// <summary>
        /// Each button is paired with the opposite-named key. For example, topButton sets
        /// FECCKey.Down and zoomIn sets FECCKey.ZoomOut. Pressed sizes are larger than the resting
        /// sizes restored on release, for example 100x64 against 52x30 for topButton.
        /// </summary>
        private void button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button btn = sender as Button;
            LogManager.Debug("button_MouseLeftButtonDown -- Mouse left button down");

            // A name not listed leaves _feccKey at its previous value. START then goes out for
            // whichever key was last set, or the enum default before any press.
            switch (btn.Name)
            {
                case "leftButton":
                    this.ViewModel.IsLeftButtonDown = true;
                    _feccKey = FECCKey.Right;
                    btn.Width = 65;
                    btn.Height = 70;
                    break;

                case "topButton":
                    this.ViewModel.IsTopButtonDown = true;
                    _feccKey = FECCKey.Down;
                    btn.Width = 100;
                    btn.Height = 64;
                    break;

                case "rightButton":
                    this.ViewModel.IsRightButtonDown = true;
                    _feccKey = FECCKey.Left;
                    btn.Width = 65;
                    btn.Height = 70;
                    break;

                case "bottomButton":
                    this.ViewModel.IsBottomButtonDown = true;
                    _feccKey = FECCKey.Up;
                    btn.Width = 100;
                    btn.Height = 64;
                    break;

                case "zoomIn":
                    this.ViewModel.IsZoomInButtonDown = true;
                    _feccKey = FECCKey.ZoomOut;
                    btn.Width = 130;
                    btn.Height = 64;
                    break;

                case "zoomOut":
                    this.ViewModel.IsZoomOutButtonDown = true;
                    _feccKey = FECCKey.ZoomIn;
                    btn.Width = 130;
                    btn.Height = 64;
                    break;
            }

            centerButton.Width = 110;
            centerButton.Height = 110;
            // Always addresses callSessions[0]; with an empty session list, indexing throws here
            // before the timer starts.
            RealPresenceDesktop.ModuleContext.Instance.CallManager.callSessions[0].mediaSession.SendFECC(_feccKey, FECCAction.START);
            LogManager.Debug("button_MouseLeftButtonDown -- Send Key:{0}, Action:Start", _feccKey.ToString());
            _sendFECCTimer.Start();
        }

        /// <summary>
        /// Fires every 300 ms from press until release. It reads _feccKey off the UI thread without
        /// any locking.
        /// </summary>
        void _sendFECCTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RealPresenceDesktop.ModuleContext.Instance.CallManager.callSessions[0].mediaSession.SendFECC(_feccKey, FECCAction.CONTINUE);
            LogManager.Debug("_sendFECCTimer_Elapsed -- Send Key:{0}, Action:Continue", _feccKey.ToString());
        }

        /// <summary>
        /// Restores each button's resting size and resets the centre button from 110x110 to 80x80.
        /// Only the timer is stopped; no FECC action is sent on release.
        /// </summary>
        private void button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Button btn = sender as Button;

            switch (btn.Name)
            {
                case "leftButton":
                    this.ViewModel.IsLeftButtonDown = false;
                    btn.Width = 28;
                    btn.Height = 52;
                    break;

                case "topButton":
                    this.ViewModel.IsTopButtonDown = false;
                    btn.Width = 52;
                    btn.Height = 30;
                    break;

                case "rightButton":
                    this.ViewModel.IsRightButtonDown = false;
                    btn.Width = 28;
                    btn.Height = 52;
                    break;

                case "bottomButton":
                    this.ViewModel.IsBottomButtonDown = false;
                    btn.Width = 52;
                    btn.Height = 30;
                    break;

                case "zoomIn":
                    this.ViewModel.IsZoomInButtonDown = false;
                    btn.Width = 100;
                    btn.Height = 50;
                    break;

                case "zoomOut":
                    this.ViewModel.IsZoomOutButtonDown = false;
                    btn.Width = 100;
                    btn.Height = 50;
                    break;
            }

            centerButton.Width = 80;
            centerButton.Height = 80;

            LogManager.Debug("button_MouseLeftButtonUp -- Mouse left button up");
            // Stop halts further ticks, but a tick already running on a pool thread can still send
            // one more CONTINUE.
            _sendFECCTimer.Stop();
        }

        private void SendFECCView_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsMouseEnter = true;
        }

        private void SendFECCView_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsMouseEnter = false;
        }

        /// <summary>
        /// Hides the control itself and also tells the side bar to hide the panel registered under
        /// "sendFECCView".
        /// </summary>
        private void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            ViewUtils.ShowPanelInSideBar("sendFECCView", false);
        }

        public SendFECCViewModel ViewModel { get { return _viewmodel; } }

        private void leftButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
        }

        private void zoomOut_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("zoomOut_Click ....");
        }

	}
}
