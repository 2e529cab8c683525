/*
 * Places a borderless, transparent caption window over a control in another window and keeps it
 * there, and slides its caption list upward as lines arrive. The two-argument constructor hooks
 * the relative window's move, resize and activation events and the control's resize and visibility
 * events. Each move or resize runs GetOriginRelativePoint and then Pin, which writes Left and Top.
 * Control visibility drives Show and Hide, and owner activation drives Topmost. A
 * CloseCaptionViewModel created per window feeds the list: its additions and clear event attach
 * storyboard triggers. The DPI-based scale factors convert screen pixels into window units.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RealPresenceDesktop.Utilities;
using System.Collections.Specialized;
using System.Windows.Data;
using RealPresenceDesktop.ViewModel.CloseCaption;
using System.Windows.Threading;
using System.Timers;

namespace RealPresenceDesktop.View.CloseCaption
{
    public partial class CloseCaptionWindow : Window
    {
        protected Point                          _relativePoint;
        protected Window                         _baseWindow;

        public bool isShowing = false;

        /// <summary>
        /// Does not call InitializeComponent or hook any events, so only windows built with the
        /// two-argument constructor track a control or show captions.
        /// </summary>
        public CloseCaptionWindow()
        {
        }
        public void SetAttchWindowBase(Window BaseWindow)
        {
            _baseWindow = BaseWindow;
        }
        protected FrameworkElement _relativeControl = null;
        protected Window           _relativeWindow = null;
        /// <summary>
        /// Two-second duration of the upward scroll animation built in scrollStoryBoard.
        /// </summary>
        TimeSpan ConsumeCcTimeSpan = new TimeSpan(0, 0, 0, 2);
        public CloseCaptionWindow(Window RelativeWindow, FrameworkElement RelativeControl)
        {
            InitializeComponent();
            // These settings are applied before the window is shown because WPF rejects changing
            // AllowsTransparency once a window is visible; ShowActivated false keeps focus on the
            // main window when captions appear.
            this.WindowStyle = WindowStyle.None;
            this.Focusable = false;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.AllowsTransparency = true;
            // The Y scale factor is exactly 0.5 only when the DPI value is 192 (96 / 192); every
            // other value, including 96 (factor 1.0), gets the -5 bottom margin.
            if (getScaleFactorY() == 0.5)
            {
                ccListView.Margin = new Thickness(10, 0, 10, 0);
            }
            else {
                ccListView.Margin = new Thickness(10, 0, 10, -5);
            }
            
            _relativeWindow = RelativeWindow;
            _relativeControl = RelativeControl;
            // Size changes of both the window and the control go to the same handler, so resizing
            // either one re-pins the caption window.
            _relativeWindow.SizeChanged   += new SizeChangedEventHandler(_relativeWin_SizeChanged);
            _relativeWindow.LocationChanged += new EventHandler(_relativeWindow_LocationChanged);
            _relativeWindow.Closing += new System.ComponentModel.CancelEventHandler(_relativeWindow_Closing);
            _relativeWindow.Deactivated += new EventHandler(_relativeWindow_Deactivated);
            _relativeWindow.Activated += new EventHandler(_relativeWindow_Activated);
            _relativeControl.IsVisibleChanged        += new DependencyPropertyChangedEventHandler(_relativeControl_IsVisibleChanged);
            _relativeControl.SizeChanged += new SizeChangedEventHandler(_relativeWin_SizeChanged);
            this.Loaded += new RoutedEventHandler(PinWindow_Loaded);

            // The list and the border share this one view model instance.
            CloseCaptionViewModel ccViewModel = new CloseCaptionViewModel();
            this.ccListView.DataContext = ccViewModel;
            ccViewModel.CCTextList.CollectionChanged += CCTextList_CollectionChanged;
            ccViewModel.CCTextClearEvent += closeCaptionViewModel_CCTextClearEvent;
            this.ccBorder.DataContext = ccViewModel;
        }

        /// <summary>
        /// Items.Count is read when the event fires, so with four or more lines (for example, the
        /// fourth added line) a scroll trigger is queued. BeginInvoke defers it until the list has
        /// handled the change. Remove does nothing. Reset removes every trigger, so no scroll
        /// animation stays attached after the list is cleared.
        /// </summary>
        private void CCTextList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (this.ccListView.Items.Count >= 4)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                    }));
                }
                if (this.ccListView.Items.Count >= 4)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        scrollStoryBoard();

                    }));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {

            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ccListView.Triggers.Clear();
            }
        }

        /// <summary>
        /// Builds a RenderTransform.Y animation on ccListView, from -3 to -28 at scale 0.5 or from
        /// -4 to -24 otherwise, over ConsumeCcTimeSpan. It wraps the animation in a trigger on
        /// Binding.TargetUpdatedEvent, so nothing moves when this method runs. The slide plays when
        /// a binding on the list raises TargetUpdated. The path needs the list's RenderTransform to
        /// be a transform that has a Y property.
        /// </summary>
        private void scrollStoryBoard() {
            DoubleAnimation animation;
            if (getScaleFactorY() == 0.5)
            {
                animation = new DoubleAnimation(-3, -28, ConsumeCcTimeSpan);
            }
            else {
                animation = new DoubleAnimation(-4, -24, ConsumeCcTimeSpan);
            }

            Storyboard.SetTarget(animation, this.ccListView);
            Storyboard.SetTargetName(animation, "translate");
            Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.Y"));
            BeginStoryboard translateY = new BeginStoryboard();
            translateY.Storyboard = new Storyboard();
            translateY.Storyboard.Completed += Storyboard_Completed;
            translateY.Storyboard.Children.Add(animation);
            EventTrigger trigger = new EventTrigger(Binding.TargetUpdatedEvent);
            trigger.Actions.Add(translateY);
            if (!ccListView.Triggers.Contains(trigger))
            {
                ccListView.Triggers.Add(trigger);
            }
        }

        /// <summary>
        /// Attaches a zero-duration animation from -25 to 0, so the next TargetUpdated on the list
        /// snaps it back to its unshifted position.
        /// </summary>
        private void closeCaptionViewModel_CCTextClearEvent(object sender, EventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(-25, 0, TimeSpan.FromSeconds(0));
            Storyboard.SetTarget(animation, this.ccListView);
            Storyboard.SetTargetName(animation, "translate");
            Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.Y"));
            BeginStoryboard translateY = new BeginStoryboard();
            translateY.Storyboard = new Storyboard();
            translateY.Storyboard.Completed += Storyboard_Completed;
            translateY.Storyboard.Children.Add(animation);
            EventTrigger trigger = new EventTrigger(Binding.TargetUpdatedEvent);
            this.ccListView.Triggers.Add(trigger);
            trigger.Actions.Add(translateY);
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {

        }


        // Event handler for the relative window, so that we can make sure that the relative window is 
        // always on top right above it
        private void _relativeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        /// <summary>
        /// Topmost follows the owner's activation, so the captions stay above other windows only
        /// while the main window is active.
        /// </summary>
        private void _relativeWindow_Activated(object sender, EventArgs e)
        {
            this.Topmost = true;
        }
        private void _relativeWindow_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        // Event handler for the relative control, so that we can operate
        // on the pinning window, hiding and showing it  
        private void PinWindow_Activated(object sender, EventArgs e)
        {
            _relativeWindow.Activate();
        }
        /// <summary>
        /// The caption window appears and disappears with the control it is pinned to, dropping
        /// Topmost when hidden.
        /// </summary>
        private void _relativeControl_IsVisibleChanged(
            object                      sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (_relativeControl.IsVisible)
            {
                Show();
                this.Topmost = true;
            }
            else
            {
                System.Console.WriteLine("IsVisibleChanged");

                Hide();
                this.Topmost = false;
            }
        }
        /// <summary>
        /// PointToScreen gives device pixels, and multiplying by 96/DPI turns them into the units
        /// Left and Top use. For example, at DPI 144 (factor 0.667), a control at (300, 600) px
        /// that is 900 by 500, with a 400 by 100 window, gives X = 200 + 250 = 450 and Y = 400 +
        /// 380 = 780. That centres the window horizontally with its bottom 20 units above the
        /// control's bottom. With no control, the current Left and Top are scaled and returned.
        /// </summary>
        public Point GetOriginRelativePoint()
        {
            Point relativeWinOriginPoint = new Point();
            Point OriginPoint = new Point();

            int ScreenX = (int)typeof(System.Windows.SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);
            int ScreenY = (int)typeof(System.Windows.SystemParameters).GetProperty("Dpi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);

            if (_relativeControl == null)
            {
                OriginPoint.X = Left * getScaleFactorX();
                OriginPoint.Y = Top * getScaleFactorY();
                return OriginPoint;
            }

            relativeWinOriginPoint = _relativeControl.PointToScreen(new Point(0d, 0d));

            OriginPoint.Y = relativeWinOriginPoint.Y * getScaleFactorY() + (_relativeControl.ActualHeight - this.Height -20);
            OriginPoint.X = relativeWinOriginPoint.X * getScaleFactorX() + ((_relativeControl.ActualWidth - this.Width) / 2);
            return OriginPoint;
        }
        // Event handler for the pinning window, so that we can make sure that the pinned window
        // will be relocated at the right place as soon as it is loaded
        // the windows will then always below his relative window all the time 
        private void PinWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded is the first point where the window has a size, so the initial placement
            // happens here.
            Pin(GetOriginRelativePoint());
            this.Topmost = true;
        }

        private void _relativeWindow_LocationChanged(object sender, EventArgs e)
        {
            Pin(GetOriginRelativePoint());
            this.Topmost = true;
        }
        private void _relativeWin_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            Pin(GetOriginRelativePoint());
            this.Topmost = true;
        }

        /// <summary>
        /// Expects a point already in window units, as produced by GetOriginRelativePoint. It then
        /// invalidates the relative window's layout after moving.
        /// </summary>
        public void Pin(Point RelativeControlOriginPoint)
        {
            Left = RelativeControlOriginPoint.X;
            Top = RelativeControlOriginPoint.Y;
            InvalidateVisual();
            if(_relativeWindow!=null){
                _relativeWindow.InvalidateMeasure();
                _relativeWindow.InvalidateArrange();
            }
        }
        /// <summary>
        /// An empty name matches any open window of type T; otherwise Window.Name must match
        /// exactly, using case-sensitive ordinal comparison.
        /// </summary>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            return string.IsNullOrEmpty(name)
               ? Application.Current.Windows.OfType<T>().Any()
               : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        /// <summary>
        /// Showing is allowed only while some open window is named "contentWindow"; because T is
        /// Window, its type doesn't matter. Otherwise, and whenever toShow is false, the window is
        /// Hidden.
        /// </summary>
        public void ShowCC(bool toShow)
        {
            if (toShow)
            {
                if (CloseCaptionWindow.IsWindowOpen<Window>("contentWindow"))
                {
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads the non-public static SystemParameters property by reflection; if GetProperty
        /// finds no such property it returns null and this call throws.
        /// </summary>
        private int getDPIX()
        {
            int ScreenX = (int)typeof(System.Windows.SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);
            return ScreenX;
        }

        private int getDPIY()
        {
            int ScreenY = (int)typeof(System.Windows.SystemParameters).GetProperty("Dpi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);
            return ScreenY;
        }

        /// <summary>
        /// Returns 96/DPI, for example 0.8 at 120 and 1.0 at 96; a zero DPI value returns 1.0
        /// instead of dividing by zero.
        /// </summary>
        private float getScaleFactorX()
        {
            int Screen = getDPIX();
            if (Screen != 0)
            {
                return (96.0f / (float)Screen);
            }
            else {
                return 1.0f;
            }
        }
        private float getScaleFactorY()
        {
            int Screen = getDPIY();
            if (Screen != 0)
            {
                return (96.0f / (float)Screen);
            }
            else
            {
                return 1.0f;
            }
        }
    }
}
