/*
 * Hosts the main window's side panels and switches between named panels in containerGrid and a
 * separate in-call view whose panels are named by SiderBarInCallViewType. Panel requests are
 * routed by name. Names that parse as that enum go to the in-call view. Other names are matched,
 * ignoring case and surrounding spaces, against containerGrid's children, and the matching panel
 * is set while the rest are collapsed. The control also watches the shared call-session collection
 * and hooks each added session's status event. On status changes it resets in-call panels and
 * calls ViewUtils.ShowSidebar. After a call closes in compact mode it shrinks the window to a 16:9
 * video area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View.SideBarInCall;
using System.Collections.Specialized;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for SiderBar.xaml
    /// </summary>
    public partial class SiderBar : UserControl
    {
        // notify main window when any sidebar controls visibility changed.
        public event EventHandler<EventArgs> PanelVisibilityChanged;

        /// <summary>
        /// Pass-through accessors to child views owned by sideBarInCallView, so callers need not
        /// know that view's layout.
        /// </summary>
        public SendDTMFView sendDTMFView
        {
            get
            {
                return this.sideBarInCallView.DTMFView;
            }
        }

        public SideBarInCall.ShareApplicationList shareAppsView
        {
            get
            {
                return this.sideBarInCallView.ShareAppsView;
            }
        }

        /// <summary>
        /// Set by callSession_callStatusChanged when an incoming call comes from the person already
        /// being chatted with; reset when a call closes.
        /// </summary>
        public bool shouldExpandChatInputView = false;      //Chat incoming accpet call

        public ChatView chatView
        {
            get
            {
                return this.sideBarInCallView.ChatView;
            }
        }

        public ChatInputView chatInputView
        {
            get
            {
                return this.sideBarInCallView.ChatInputView;
            }
        }

        public ChatSelectView chatSelectView
        {
            get
            {
                return this.sideBarInCallView.ChatSelectView;
            }
        }

        public SiderBar()
        {
            InitializeComponent();
            IsVisibleChanged += SiderBar_IsVisibleChanged;
            // Session-level hooks come from this collection subscription:
            // OnCallSessionCollectionChanged attaches the status handler to each session added to
            // the collection.
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged -= OnCallSessionCollectionChanged;
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged += OnCallSessionCollectionChanged;

            // Starts collapsed; ShowInCallSideView and ShowPanel with an in-call panel name make
            // it visible.
            sideBarInCallView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Restore the visibilities of the Callee's siderbar panels
        /// the visibilities changed to Visible as the result of menu operation at main window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SiderBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
             //Restore the visibilities of the Callee's siderbar panels
             UIElement parent = this.Parent as UIElement;
             // Runs only when the sidebar itself is hidden while its parent stays visible; a
             // hidden parent leaves the panels as they are. Each containerGrid child is collapsed
             // so no panel reappears when the sidebar is shown again, and the loop stops at the
             // first child that is not a FrameworkElement.
             if (parent.IsVisible && !this.IsVisible)
             {
                 int numItems = VisualTreeHelper.GetChildrenCount(containerGrid);
                 for (int i = 0; i < numItems; i++)
                 {
                     FrameworkElement ele = VisualTreeHelper.GetChild(containerGrid, i) as FrameworkElement;
                     if (ele == null)
                     {
                         return;
                     }
                     ele.Visibility = Visibility.Collapsed;
                 }
             }
        }

        /// <summary>
        /// Observing callSessions Collection CHange
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCallSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count != 0)
            {
                foreach (object item in e.NewItems)
                {
                    ICallSession session = (ICallSession)item;
                    session.callStatusChanged += callSession_callStatusChanged;
                    // A session added while already ringing in would raise no status change, so
                    // the handler is called directly; its event arguments are not read, so null is
                    // passed.
                    if (session.callStatus == CallStatus.incomingCall)
                        callSession_callStatusChanged(session, null);
                }
            }

            if (e.OldItems != null && e.OldItems.Count != 0)
            {
                foreach (object item in e.OldItems)
                {
                    ICallSession session = (ICallSession)item;
                    // Removed sessions are unhooked so status changes on them no longer reach this
                    // control.
                    session.callStatusChanged -= callSession_callStatusChanged;
                }
            }
        }

        /// <summary>
        /// One flag shared by all sessions: any dialPending, ringing, incomingCall or connected
        /// status sets it false. It stays true only when a close arrives with none of those since
        /// the previous close, and it is reset to true on each close.
        /// </summary>
        private bool callDirectlyClosed = true;
        private void callSession_callStatusChanged(object sender, EventArgs e)
        {
            ICallSession session = sender as ICallSession;
            if (session == null)
            {
                LogManager.Error("SideBar::callSession_callStatusChanged session is null.");
                return;
            }

            CallStatus status = session.callStatus;
            App app = App.Current as App;
            switch (status)
            {
                case CallStatus.dialPending:
                case CallStatus.ringing:
                    // Every panel in the in-call container is collapsed so a new call starts with
                    // none of them open.
                    callDirectlyClosed = false;
                    ViewUtils.ShowSidebar(false);
                    RestroeAllPanels();
                    break;
                case CallStatus.incomingCall:
                    callDirectlyClosed = false;
                    RestroeAllPanels();
                    //chat view mode is focus in to reciver .
                    if (MainPanel.chatInputView != null && MainPanel.chatInputView.Visibility == Visibility.Visible && ViewUtils.IsChatorAndCallerTheSame(session))
                    {
                        shouldExpandChatInputView = true;
                    }
                        
                    // In compact mode or on auto-startup the ShowSidebar call is skipped;
                    // otherwise it is made.
                    if (ViewUtils.WPFWindow().IsCompact || app.IsAutoStartup == true)
                    {
                        // Hide Siderbar
                    }
                    else
                    {
                        // Show Siderbar
                        ViewUtils.ShowSidebar(false);
                    }
                    break;
                case CallStatus.connected:
                    callDirectlyClosed = false;
                    if (ViewUtils.WPFWindow().IsCompact || app.IsAutoStartup == true)
                    {
                        // Hide Siderbar
                        ViewUtils.ShowSidebar(false);
                        // Auto-startup affects only the first connected call; clearing it sends
                        // later calls down the normal path.
                        app.IsAutoStartup = false; 
                    }
                    break;
                case CallStatus.closed:
                    if (callDirectlyClosed && ViewUtils.WPFWindow().IsCompact)
                    {
                        ViewUtils.ShowSidebar(false);
                    }

                    callDirectlyClosed = true;

                    shouldExpandChatInputView = false;
                    // Runs only when the sidebar is visible in compact mode and MainPanel is not
                    // visible.
                    if (this.Visibility == Visibility.Visible && ViewUtils.WPFWindow().IsCompact
                        && !GetPanelVisiblity("MainPanel"))
                    {
                        // window shrinks horizontally.
                        Thickness theBorderThickness = ViewUtils.WindowBorderThickness();
                        ViewUtils.WPFWindow().siderBar.Visibility = Visibility.Collapsed;
                        ViewUtils.WPFWindow().rootLayoutGrid.ColumnDefinitions[1].Width = new GridLength(0);
                        // The width makes the client area 16:9 from the current height: with
                        // ActualHeight 560, top and bottom borders 30 and 10, and left and right
                        // borders 8 each, (560 - 40) * 16 / 9 + 16 ≈ 940.4.
                        ViewUtils.WPFWindow().Width = (ViewUtils.WPFWindow().ActualHeight - theBorderThickness.Top - theBorderThickness.Bottom) * 16.0 / 9 + theBorderThickness.Left + theBorderThickness.Right;
                    }             
                    break;
            }
        }

        /// <summary>
        /// Collapses each panel directly inside the in-call container, leaving the container's own
        /// visibility as it was.
        /// </summary>
        private void RestroeAllPanels()
        {
            foreach (UIElement ele in this.sideBarInCallView.sideViewContainer.Children)
            {
                ele.Visibility = Visibility.Collapsed;
            }     
        }

        /// <summary>
        /// Visits direct visual children of containerGrid in order. It stops entirely, not
        /// skipping, at the first child that is not a FrameworkElement, so later children are never
        /// visited.
        /// </summary>
        private void GoThoughPanel(Action<FrameworkElement> action)
        {
            int numItems = VisualTreeHelper.GetChildrenCount(containerGrid);
            for (int i = 0; i < numItems; i++)
            {
                FrameworkElement ele = VisualTreeHelper.GetChild(containerGrid, i) as FrameworkElement;
                if (ele == null)
                {
                    return;
                }

                action(ele);
            }
        }

        /// <summary>
        /// Names match ignoring case and surrounding spaces, so "  mainpanel " finds "MainPanel"; a
        /// null name finds nothing and returns false.
        /// </summary>
        public bool HasPanel(string panelName)
        {
            FrameworkElement panel = null;
            Action<FrameworkElement> setPanel = delegate(FrameworkElement element)
            {
                if (panelName != null && element.Name != null
                    && element.Name.ToLower().Trim() == panelName.Trim().ToLower())
                {
                    panel = element;
                }
            };

            GoThoughPanel(setPanel);

            if (panel == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void ShowInCallSideView(bool bShow , bool isMusicMode = false)
        {
            if (bShow)
            {
                this.sideBarInCallView.Visibility = Visibility.Visible;
                this.MainPanel.Visibility = Visibility.Collapsed;    
                // The toolbar's default view is shown when no in-call panel is open, in music
                // mode, or when an RPWS web view type is set.
                if (!sideBarInCallView.hasPanelShow() || isMusicMode || ViewUtils._RpwsWebViewType != ViewUtils.RpwsWebViewType.UnKnown)
                {
                    ViewUtils.WPFWindow().sideViewToolbar.ShowDefaultView();
                }
            }
            else
            {
                this.sideBarInCallView.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowPanel(string panelName, bool show)
        {
            // In-call panel names are handled entirely by sideBarInCallView; the event and sidebar
            // check below run only for containerGrid panels.
            if (IsPanelBelongSideBarInCall(panelName))
            {
                sideBarInCallView.Visibility = Visibility.Visible;
                sideBarInCallView.ShowPanel(panelName, show);
            }
            else
            {
                sideBarInCallView.Visibility = Visibility.Collapsed;
                Action<FrameworkElement> setPanelVisibility = delegate(FrameworkElement element)
                {
                    bool isPanelVisibility = panelName != null && element.Name != null
                    && element.Name.ToLower().Trim() == panelName.Trim().ToLower();
                    if (!isPanelVisibility)
                    {
                        element.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Hiding the named panel uses Hidden, which keeps its layout space, while
                        // other panels are Collapsed; either way hasPanelShow counts none of them
                        // as shown.
                        element.Visibility = show ? Visibility.Visible : Visibility.Hidden;
                    }
                };

                GoThoughPanel(setPanelVisibility);

                if (PanelVisibilityChanged != null)
                {
                    // Raised with a null sender, so handlers must not rely on the sender.
                    PanelVisibilityChanged(null, EventArgs.Empty);
                }

                // If nothing is left Visible, for example after ShowPanel(name, false),
                // ViewUtils.ShowSidebar(false) is called.
                if (!hasPanelShow())
                {
                    ViewUtils.ShowSidebar(false);
                }
            }
        }

        public bool GetPanelVisiblity(string panelName)
        {
            if (IsPanelBelongSideBarInCall(panelName))
            {
                return sideBarInCallView.GetPanelVisiblity(panelName);
            }

            FrameworkElement panel = null;
            Action<FrameworkElement> setPanel = delegate(FrameworkElement element)
            {
                if (panelName != null && element.Name != null
                    && element.Name.ToLower().Trim() == panelName.Trim().ToLower())
                {
                    panel = element;
                }
            };

            GoThoughPanel(setPanel);

            if (panel == null)
            {
                // An unknown name reports false, and so does a panel that is only Hidden, because
                // just Visible counts.
                return false;
            }
            else return panel.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// True if any visited containerGrid child is Visible; with no children it is false.
        /// </summary>
        public bool hasPanelShow()
        {
            bool result = false;
            Action<FrameworkElement> checkPanelVisiblity = delegate(FrameworkElement element)
            {
                result = result || element.Visibility == Visibility.Visible;
            };
            GoThoughPanel(checkPanelVisiblity);
            return result;
        }

        public bool IsPanelBelongSideBarInCall(string panelName)
        {
            bool result = false;
            SiderBarInCallViewType type = SiderBarInCallViewType.UnKnown;
            // Unlike the containerGrid matching, this parse is case-sensitive. It also accepts any
            // numeric string, even one outside the defined values, and returns false for null or
            // empty names.
            if(Enum.TryParse(panelName, out type))
            {
              result = true;
            }
            return result;
        }
    }
}
