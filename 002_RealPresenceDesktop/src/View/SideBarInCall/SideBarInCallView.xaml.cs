/*
 * Hosts the in-call side panels as hidden children of sideViewContainer and creates each one only
 * when it is first requested. Each panel's Name is set at creation to its SiderBarInCallViewType
 * member name. Lookups walk the container's visual children and compare names trimmed and
 * case-insensitively. ShowPanel first makes sure the panel exists through AddUnExistPanel, then
 * shows or hides it while hiding every other child. When nothing is left visible, it collapses the
 * whole sidebar through ViewUtils. The DTMF, share-apps and chat views are also kept in fields so
 * callers can reach them directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View.SideBar;

namespace RealPresenceDesktop.View.SideBarInCall
{
    /// <summary>
    /// Interaction logic for SideBarInCallView.xaml
    /// </summary>
    public partial class SideBarInCallView : UserControl
    {
        /// <summary>
        /// Cached panel references stay null until the matching Add method runs; the other panel
        /// types can be reached only by name through the container.
        /// </summary>
        private SendDTMFView _sendDTMFView = null;
        private ShareApplicationList _shareAppsView = null;
        private ChatView _chatView = null;
        private ChatSelectView _chatSelectView = null;

        private ChatInputView _chatInputView = null;

        public SideBarInCallView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// First access creates and adds the DTMF panel, hidden, even if it was never shown;
        /// ShowPanel later finds it by name and does not add a second one.
        /// </summary>
        public SendDTMFView DTMFView {
            get
            {
                if (_sendDTMFView == null)
                {
                    AddDTMFView();
                }
                return _sendDTMFView;    
            }
        }
        /// <summary>
        /// No lazy creation here: the value is null until ShowPanel has created the share-apps
        /// panel.
        /// </summary>
        public ShareApplicationList ShareAppsView { get { return _shareAppsView; } }
        /// <summary>
        /// AddChatView creates the chat, input and select views together, so whichever of these
        /// three getters runs first fills all three fields.
        /// </summary>
        public ChatView ChatView {
            get {
                if (_chatView == null)
                {
                    AddChatView();
                }
                return _chatView; 
            } }
        public ChatInputView ChatInputView { 
            get {
                if (_chatInputView == null)
                {
                    AddChatView();
                }
                return _chatInputView; 
            } }
        public ChatSelectView ChatSelectView { 
            get {
                if (_chatSelectView == null)
                {
                    AddChatView();
                }
                return _chatSelectView; 
            }
        }

        /// <summary>
        /// Runs the action on each visual child of the container in order. It stops at the first
        /// child that is not a FrameworkElement, so children after that one are never visited.
        /// </summary>
        private void GoThoughPanel(Action<FrameworkElement> action)
        {
            int count = VisualTreeHelper.GetChildrenCount(sideViewContainer);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement element = VisualTreeHelper.GetChild(sideViewContainer, i) as FrameworkElement;
                if (element == null)
                {
                    return;
                }
                action(element);
            }
        }

        /// <summary>
        /// True when any child's name matches; a null name matches nothing and returns false.
        /// </summary>
        public bool HasPanel(string panelName)
        {
            FrameworkElement panel = null;
            Action<FrameworkElement> action = (element) =>
                {
                    if (panelName != null && element.Name != null && element.Name.ToLower().Trim() == panelName.Trim().ToLower())
                    {
                        panel = element;                        
                    }
                };
            GoThoughPanel(action);
            if (panel == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// An unknown name leaves everything untouched. Otherwise the named child is shown or
        /// hidden according to show, and every other child is hidden, so at most that one panel
        /// stays visible. Showing ChatView therefore also hides the separately named input and
        /// select views.
        /// </summary>
        public void ShowPanel(string panelName, bool show)
        {
            if (!AddUnExistPanel(panelName))
            {
                return;
            }
            Action<FrameworkElement> action = (element) =>
            {
                bool isPanel = panelName != null && element.Name != null && element.Name.ToLower().Trim() == panelName.Trim().ToLower();

                if (!isPanel)
                {
                    element.Visibility = Visibility.Hidden;   
                    return;                 
                }
                if (show == true)
                {
                    element.Visibility = Visibility.Visible;
                }
                else
                {
                    element.Visibility = Visibility.Hidden;
                }
            };
            GoThoughPanel(action);
            // When the root grid holds exactly two children, the second is made visible on every
            // call, whatever the value of show.
            if (rootGrid.Children.Count == 2)
            {
                rootGrid.Children[1].Visibility = Visibility.Visible;
            }
            // Hiding the last visible panel, for example through ShowPanel(name, false), closes
            // the sidebar itself.
            if (!hasPanelShow())
            {
                ViewUtils.ShowSidebar(false);
            }

            // Showing any panel other than chat, once the chat input exists, calls
            // ReSetChatorToChatManager on it. This check uses an exact, case-sensitive comparison,
            // unlike the name matching above.
            if (show && !SiderBarInCallViewType.ChatView.ToString().Equals(panelName))
            {
                if (_chatInputView != null)
                {
                    _chatInputView.ReSetChatorToChatManager();
                }
            }
          
        }
        public bool GetPanelVisiblity(string panelName)
        {
            // Returns false both when the panel is hidden and when it has not been created.
            FrameworkElement panel = null;
            Action<FrameworkElement> action = (element) =>
            {
                if (panelName != null && element.Name != null && element.Name.ToLower().Trim() == panelName.Trim().ToLower())
                {
                    panel = element;
                }
            };
            GoThoughPanel(action);
            if (panel == null)
            {
                return false;
            }
            else
            {
                return panel.Visibility == System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Every time to call a panel showing or hiding to judge the whole view's intial state(show or Hide)
        /// </summary>
        public bool hasPanelShow()
        {
            // True if any visited child is Visible; Hidden children, and children past a
            // non-FrameworkElement, count as not shown.
            bool result = false;
            Action<FrameworkElement> action = (element) =>
            {
                result = result || element.Visibility == Visibility.Visible;
            };
            GoThoughPanel(action);

            return result;
        }

        /// <summary>
        /// This function is used to add unexist panel to the sidebarInCall view without hide/show
        /// </summary>
        private bool AddUnExistPanel(String panelName)
        {
            // Returns true when the panel already exists or was just created. A name that fails
            // Enum.TryParse returns false, and so does one that parses to a member with no case
            // below, such as UnKnown, ChatInputView or ChatSelectView. The latter two still
            // succeed once AddChatView has run, because HasPanel finds them first. Enum.TryParse
            // is case-sensitive here, so creation needs the exact member name even though lookups
            // ignore case.
            bool flag = true;
            if (!HasPanel(panelName))
            {
                //Performance MULT, ADD these views only when you show them, no need to add them all.
                SiderBarInCallViewType type = SiderBarInCallViewType.UnKnown;
                if (Enum.TryParse<SiderBarInCallViewType>(panelName, out type))
                {
                    switch (type)
                    {
                        case SiderBarInCallViewType.SendDTMFView:
                            AddDTMFView();
                            break;
                        case SiderBarInCallViewType.SendFECCView:
                            AddFECCView();
                            break;
                        case SiderBarInCallViewType.ShareAppsView:
                            AddShareAppsView();
                            break;
                        case SiderBarInCallViewType.SettingInCallView:
                            AddSettingInCallView();
                            break;
                        case SiderBarInCallViewType.ChatView:
                            AddChatView();
                            break;
                        case SiderBarInCallViewType.MusicView:
                            AddMusicView();
                            break;
                        case SiderBarInCallViewType.RpwsWebView:
                            AddWebView();
                            break;
                        case SiderBarInCallViewType.IEPromtView:
                            AddPromtView();
                            break;
                        default:
                            flag = false;
                            break;
                    }

                    // Runs whenever the name parsed, including the default case: row 1 of the
                    // sidebar's container grid takes the talking toolbar's current rendered
                    // height.
                    if (ViewUtils.WPFWindow().talkingtoolbar != null)
                    {
                        ViewUtils.WPFWindow().siderBar.containerGrid.RowDefinitions[1].Height = new GridLength(ViewUtils.WPFWindow().talkingtoolbar.ActualHeight);
                    }
                }
                else
                {
                    flag = false;
                    return flag;
                }
            }
            return flag;
        }

        /// <summary>
        /// Same pattern as every Add method: build the view hidden, horizontally centered and
        /// vertically stretched, put it on z-index 99, mark it draggable and add it to the
        /// container. The Name must equal the enum member string, because HasPanel and ShowPanel
        /// find panels only by that name.
        /// </summary>
        private void AddDTMFView()
        {
            LogManager.Debug("Performance detect------enter creating sendDTMFView, should do just one time");
            SendDTMFView view = new SendDTMFView();
            view.Name=SiderBarInCallViewType.SendDTMFView.ToString();
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            view.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            view.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(view, 99);
            DragCanvas.SetCanBeDragged(view, true);
            sideViewContainer.Children.Add(view);
            _sendDTMFView = view;
        }
        
        /// <summary>
        /// Not cached in a field, so this panel can be reached only by name.
        /// </summary>
        private void AddFECCView()
        {
            LogManager.Debug("Performance detect------enter creating sendFECCView, should do just one time");
            SendFECCView view = new SendFECCView();
            view.Name = SiderBarInCallViewType.SendFECCView.ToString();
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            view.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            view.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(view, 99);
            DragCanvas.SetCanBeDragged(view, true);
            sideViewContainer.Children.Add(view);
        }

        private void AddShareAppsView()
        {
            LogManager.Debug("Performance detect------enter creating shareAppsView, should do just one time");
            ShareApplicationList view = new ShareApplicationList();
            view.Name = SiderBarInCallViewType.ShareAppsView.ToString();
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            view.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            view.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(view, 99);
            DragCanvas.SetCanBeDragged(view, true);
            sideViewContainer.Children.Add(view);
            _shareAppsView = view;
        }

        /// <summary>
        /// The settings panel is also not cached and can be reached only by name.
        /// </summary>
        private void AddSettingInCallView()
        {
            LogManager.Debug("Performance detect------enter creating settingInCallView, should do just one time");
            SettingInCall view = new SettingInCall();
            view.Name = SiderBarInCallViewType.SettingInCallView.ToString();
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            view.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            view.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(view, 99);
            DragCanvas.SetCanBeDragged(view, true);
            sideViewContainer.Children.Add(view);
        }

        /// <summary>
        /// add chatview, chatinputview and chatselectview into the side view container
        /// </summary>
        private void AddChatView()
        {
            // Adds three separate children, and the input and select views stretch horizontally
            // instead of centering. Each call adds new instances and overwrites all three fields.
            // The getters and AddUnExistPanel call it only while the chat views are absent, so
            // duplicates do not arise.
            LogManager.Debug("Performance detect------enter creating ChatView, should do just one time");
            ChatView view = new ChatView();
            view.Name = SiderBarInCallViewType.ChatView.ToString();
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            view.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            view.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(view, 99);
            DragCanvas.SetCanBeDragged(view, true);
            sideViewContainer.Children.Add(view);
            _chatView = view;

            ChatInputView chatInputView = new ChatInputView();
            chatInputView.Name = SiderBarInCallViewType.ChatInputView.ToString();
            chatInputView.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            chatInputView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            chatInputView.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(chatInputView, 99);
            DragCanvas.SetCanBeDragged(chatInputView, true);
            sideViewContainer.Children.Add(chatInputView);
            _chatInputView = chatInputView;
            ChatSelectView chatSelectView = new ChatSelectView();
            chatSelectView.Name = SiderBarInCallViewType.ChatSelectView.ToString();
            chatSelectView.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            chatSelectView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            chatSelectView.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(chatSelectView, 99);
            DragCanvas.SetCanBeDragged(chatSelectView, true);
            sideViewContainer.Children.Add(chatSelectView);
            _chatSelectView = chatSelectView;
        }

        private void AddMusicView()
        {
            LogManager.Debug("Performance detect------enter creating AddMusicView, should do just one time");

            MusicView view = new MusicView();
            view.Name = SiderBarInCallViewType.MusicView.ToString();
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            view.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            view.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(view, 99);
            DragCanvas.SetCanBeDragged(view, true);
            sideViewContainer.Children.Add(view);
        }

        private void AddWebView()
        {
            LogManager.Debug("Performance detect------enter creating AddWebView, should do just one time");

            // Reuses the single panel instance held by ViewUtils instead of creating a new one.
            // WPF throws if that element is still the child of another panel when it is added
            // here.
            ViewUtils._RpwsWebViewPanel.Name = SiderBarInCallViewType.RpwsWebView.ToString();
            ViewUtils._RpwsWebViewPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            ViewUtils._RpwsWebViewPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            ViewUtils._RpwsWebViewPanel.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(ViewUtils._RpwsWebViewPanel, 99);
            DragCanvas.SetCanBeDragged(ViewUtils._RpwsWebViewPanel, true);
            sideViewContainer.Children.Add(ViewUtils._RpwsWebViewPanel);
        }

        /// <summary>
        /// Removing it from the container lets a later ShowPanel for RpwsWebView add the same
        /// instance again.
        /// </summary>
        public void RemoveWebView() {
            if (HasPanel(SiderBarInCallViewType.RpwsWebView.ToString())) {
                sideViewContainer.Children.Remove(ViewUtils._RpwsWebViewPanel);
            }
        }

        private void AddPromtView()
        {
            LogManager.Debug("Performance detect------enter creating AddPromtView, should do just one time");

            IEUpgradeView view = new IEUpgradeView();
            view.Name = SiderBarInCallViewType.IEPromtView.ToString();
            view.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            view.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            view.Visibility = System.Windows.Visibility.Hidden;
            Canvas.SetZIndex(view, 99);
            DragCanvas.SetCanBeDragged(view, true);
            sideViewContainer.Children.Add(view);
        }
    }

}
