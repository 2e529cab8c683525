/*
 * Code-behind for an in-call side toolbar of toggle buttons (keypad, FECC, settings, chat, music,
 * share content, group chats, participants), each of which opens a panel in the side bar or the
 * RPWS web view. The constructor binds the control to the shared TalkingViewToolbarViewModel and
 * builds the tooltips. On Loaded, RegisterEvent subscribes to the view model and side bar events
 * and sets each button's initial enabled state from the first call session. Later
 * CommandStatusChanged and CallStatus changes rerun the same rules. Two modes run side by side:
 * App.CallCommand null for an ordinary call, and non-null for an RPWS call, whose current web view
 * is remembered in the static ViewUtils._RpwsWebViewType. Every click handler ends with
 * NotifyPropertyChanged so the view model learns the new side bar state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;

using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Utilities;
using XmlApiProtocol = RealPresenceDesktop.XMLAPI;

namespace RealPresenceDesktop.View.SideBarInCall
{    
    /// <summary>
    /// Interaction logic for SideViewToolbar.xaml
    /// </summary>
    public partial class SideViewToolbar : UserControl
    {
        /// <summary>
        /// Exposes the instance DoBinding stores in _viewmodel. Other code reaches it through the
        /// window, as in window.sideViewToolbar.ViewModel in the group chat and participants
        /// handlers.
        /// </summary>
        public TalkingViewToolbarViewModel ViewModel
        {
            get { return this._viewmodel; }
        }

        #region private variables
        /// <summary>
        /// These tooltips are opened and closed by hand in the MouseEnter and MouseLeave handlers
        /// rather than by WPF's automatic tooltip service. InitializeToolTip gives each one its
        /// style, text and PlacementTarget.
        /// </summary>
        ToolTip tooltipKeypad = new System.Windows.Controls.ToolTip();
        ToolTip tooltipFECC = new System.Windows.Controls.ToolTip();
        ToolTip tooltipContentShare = new System.Windows.Controls.ToolTip();
        ToolTip tooltipSettingInCall = new System.Windows.Controls.ToolTip();
        ToolTip tooltipChatView = new System.Windows.Controls.ToolTip();
        ToolTip tooltipMusic = new System.Windows.Controls.ToolTip();
        ToolTip tooltipGroupChats = new System.Windows.Controls.ToolTip();
        ToolTip tooltipParticipants = new System.Windows.Controls.ToolTip();

        /// <summary>
        /// Holds the same object that DoBinding also assigns to DataContext. RegisterEvent reads it
        /// back through DataContext.
        /// </summary>
        TalkingViewToolbarViewModel _viewmodel = null;
        #endregion public variables

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because DoBinding, InitializeToolTip and
        /// SetToolTipStyle's FindResource all use named XAML elements and resources. RegisterEvent
        /// is not called here but from Loaded, so the initial button state is read from the call
        /// when the control enters the visual tree.
        /// </summary>
        public SideViewToolbar()
        {
            LogManager.DebugMethodEnter();
            this.InitializeComponent();
            this.DoBinding();
            this.InitializeToolTip();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(SideViewToolbar_IsVisibleChanged);
            this.Loaded += new RoutedEventHandler(this.SideViewToolbar_Loaded);
            LogManager.DebugMethodExit();
        }
        #endregion Constructor

        #region public methods
        /// <summary>
        /// Chooses a panel by raising ClickEvent on one button, so the same Click handler runs as
        /// for a user click. For an RPWS call it reopens the remembered web view type. For an
        /// ordinary call it opens music or the keypad, depending on the preference.
        /// </summary>
        public void ShowDefaultView()
        {
            LogManager.DebugMethodEnter();
            if (App.CallCommand != null)
            { 
                // Example: if _RpwsWebViewType is ShareContent but sendContent is disabled, the
                // keypad is opened and the method returns early. This keeps the switch below from
                // reopening a share panel that cannot be used.
                if ((ViewUtils._RpwsWebViewType == ViewUtils.RpwsWebViewType.ShareContent) && (!sendContent.IsEnabled))
                {
                    DTMFButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, DTMFButton));
                    return;
                }
                else
                {
                    switch (ViewUtils._RpwsWebViewType)
                    {
                        case ViewUtils.RpwsWebViewType.ShareContent:
                            sendContent.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, sendContent));
                            break;
                        case ViewUtils.RpwsWebViewType.GroupChats:
                            GroupChatsButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, GroupChatsButton));
                            break;
                        case ViewUtils.RpwsWebViewType.Participants:
                            ParticipantsButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, ParticipantsButton));
                            break;
                        // Covers UnKnown and any other type. Content-only RPWS calls open
                        // participants, and other RPWS calls open the keypad.
                        default:
                            if (App.IsContentOnlyRpwsCall())
                            {
                                ParticipantsButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, ParticipantsButton));
                            }
                            else
                            {
                                DTMFButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, DTMFButton));
                            }
                            break;
                    }
                }
            }
            else
            {
                //by default, we will show music view, if music mode is enable, else show dtmf view
                string enableMusic = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(RealPresenceDesktop.Model.Preference.PreferenceKey.ENABLE_MUSIC_MODE);
                // Boolean.Parse accepts only "True" or "False" (case-insensitive, surrounding
                // whitespace ignored). Any other stored value throws a FormatException, and null
                // throws an ArgumentNullException.
                if (Boolean.Parse(enableMusic))
                    MusicButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, MusicButton));
                else
                    DTMFButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, DTMFButton));
            }

            LogManager.DebugMethodExit();

        }
        #endregion
        /// <summary>
        /// Each tooltip gets the shared style, localized text looked up by key through
        /// StringUtils.GetString, and the button it is anchored to. The button fields come from
        /// XAML, so this must run after InitializeComponent.
        /// </summary>
        private void InitializeToolTip()
        {
            SetToolTipStyle(tooltipKeypad);
            tooltipKeypad.Content = StringUtils.GetString("RPD_TOOLBAR_TITLE_DTMF");
            tooltipKeypad.PlacementTarget = DTMFButton;

            SetToolTipStyle(tooltipFECC);
            tooltipFECC.Content = StringUtils.GetString("RPD_TOOLBAR_TITLE_FECC");
            tooltipFECC.PlacementTarget = FECCButton;

            SetToolTipStyle(tooltipContentShare);
            tooltipContentShare.Content = StringUtils.GetString("RPD_TOOLBAR_SHARECONTENT");
            tooltipContentShare.PlacementTarget = sendContent;

            SetToolTipStyle(tooltipSettingInCall);
            tooltipSettingInCall.Content = StringUtils.GetString("RPD_TOOLBAR_TITLE_SETTING");
            tooltipSettingInCall.PlacementTarget = SettingInCallButton;

            SetToolTipStyle(tooltipChatView);
            tooltipChatView.Content = StringUtils.GetString("RPD_CHAT_TITLE");
            tooltipChatView.PlacementTarget = ChatButton;

            SetToolTipStyle(tooltipMusic);
            tooltipMusic.Content = StringUtils.GetString("RPD_TOOLBAR_TITLE_MUSIC");
            tooltipMusic.PlacementTarget = MusicButton;

            SetToolTipStyle(tooltipGroupChats);
            tooltipGroupChats.Content = StringUtils.GetString("RPD_TOOLBAR_TITLE_GroupChats");
            tooltipGroupChats.PlacementTarget = GroupChatsButton;

            SetToolTipStyle(tooltipParticipants);
            tooltipParticipants.Content = StringUtils.GetString("RPD_TOOLBAR_TITLE_Participants");
            tooltipParticipants.PlacementTarget = ParticipantsButton;
        }
        /// <summary>
        /// With PlacementMode.Relative, the tooltip is placed relative to the top-left corner of
        /// its PlacementTarget. FindResource throws if "ToolTipStyle" cannot be found. The "as
        /// Style" cast yields null if the resource is of another type.
        /// </summary>
        private void SetToolTipStyle(ToolTip tip)
        {
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tip.Style = this.FindResource("ToolTipStyle") as Style;
            tip.FontSize = 12;
            tip.HasDropShadow = true;
            tip.IsOpen = false;
            //keep the tooltip open constantly, so the mouse enter and mouse leave event handler can control when whether tooltip to show or not to show
            tip.StaysOpen = true;
        }
        /// <summary>
        /// Can fire each time the control is added to the visual tree, and each time it runs
        /// RegisterEvent.
        /// </summary>
        private void SideViewToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            this.RegisterEvent();
        }

        /// <summary>
        /// The bindings in the XAML resolve against the object returned by SharedInstance, which is
        /// also kept in _viewmodel for code-behind use.
        /// </summary>
        private void DoBinding()
        {
            this._viewmodel = TalkingViewToolbarViewModel.SharedInstance();
            this.DataContext = this._viewmodel;
        }

        /// <summary>
        /// Wires the view model, side bar and media session events, then sets the initial enabled
        /// state of the share, FECC, group chats and participants buttons. Only callSessions[0] is
        /// consulted, and the connected branch runs only when that session reports connected.
        /// </summary>
        private void RegisterEvent()
        {
            LogManager.Debug("SideViewToolbar::RegisterEvent enter");
            TalkingViewToolbarViewModel viewModel = this.DataContext as TalkingViewToolbarViewModel;
            viewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
            // The buttons also follow the side bar when a panel is shown or closed elsewhere.
            ViewUtils.WPFWindow().siderBar.PanelVisibilityChanged -= viewModel.SiderBar_PanelVisibilityChanged;
            // The removal above drops an earlier subscription to the same method on the same view
            // model, so a repeated Loaded leaves a single subscription.
            ViewUtils.WPFWindow().siderBar.PanelVisibilityChanged += viewModel.SiderBar_PanelVisibilityChanged;

            //initial status
            if ((ModuleContext.Instance.CallManager.callSessions.Count != 0) && (ModuleContext.Instance.CallManager.callSessions[0].callStatus == RealPresenceDesktop.Model.Call.CallStatus.connected))
            {
                // An ordinary call uses the status rule in the branch below. An RPWS call uses the
                // longer rule in the else branch, which is also used by
                // mediaSession_CommandStatusChanged and setButtonStatusForRPWSCall.
                if (App.CallCommand == null)
                {
                    // Without a CallCommand, sharing is offered only when content is not
                    // CONTENT_STATUS_NA and the call is not audio-only.
                    if (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus == XmlApiProtocol.schema.ContentStatus.CONTENT_STATUS_NA || ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag)
                    {
                        sendContent.IsEnabled = false;
                        LogManager.Debug("SideViewToolbar::registerEvents set sendContent button IsEnable to false---call is ready before talkingtoolbar loaded.");
                    }
                    else
                    {
                        sendContent.IsEnabled = true;
                        LogManager.Debug("SideViewToolbar::registerEvents set sendContent button IsEnable to true---call is ready before talkingtoolbar loaded.");
                    }
                }
                else
                {
                    // Example: IsSupportRpwsContent true, SupportHTML5Content false, status
                    // STOPPED and not audio-only enables sharing. Making the call audio-only
                    // instead disables sharing and calls stopShareApplication. With
                    // SupportHTML5Content true, only IsSupportRpwsContent matters.
                    if (ViewModel.IsSupportRpwsContent && (App.CallCommand.SupportHTML5Content || (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus != XmlApiProtocol.schema.ContentStatus.CONTENT_STATUS_NA && !ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag)))
                    {
                        LogManager.Debug("SideViewToolbar::registerEvents set sendContent button IsEnable to true --- RPWS call");
                        sendContent.IsEnabled = true;                        
                    }
                    else
                    {
                        LogManager.Debug("SideViewToolbar::registerEvents set sendContent button IsEnable to false --- RPWS call");
                        sendContent.IsEnabled = false;
                        // If the share panel is open while sharing has just been disabled, the
                        // side bar is moved to the keypad.
                        stopShareApplication();                        
                    }
                }

                // FECC requires the session's FECCFlag and a call that is not audio-only.
                if (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.FECCFlag && !ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag)
                    FECCButton.IsEnabled = true;
                else
                    FECCButton.IsEnabled = false;

                // Group chats and participants need roster support from CallCommand and a web view
                // panel whose browser has finished loading. The two buttons are always enabled or
                // disabled together.
                if (App.CallCommand != null && App.CallCommand.SupportGroupChatAndRoster && ViewUtils._RpwsWebViewPanel.isWeBrowserLoadCompleted)
                {
                    GroupChatsButton.IsEnabled = true;
                    ParticipantsButton.IsEnabled = true;
                }
                else
                {
                    GroupChatsButton.IsEnabled = false;
                    ParticipantsButton.IsEnabled = false;
                }
                
                // Removing a newly built EventHandler works because delegate equality compares
                // target and method. This keeps one subscription no matter how often this code
                // runs.
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CommandStatusChanged -= new EventHandler(mediaSession_CommandStatusChanged);
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CommandStatusChanged += new System.EventHandler(mediaSession_CommandStatusChanged);
            }
            else
            {
                //initial status                
                if (App.CallCommand == null)
                {
                    // The media session handler is not attached in this branch.
                    // updateUIForSessionChangeHandler attaches it and re-enables sharing when the
                    // view model reports connected.
                    LogManager.Debug("SideViewToolbar::registerEvents set sendContent button IsEnable to false---call is not ready before talkingtoolbar loaded.");
                    sendContent.IsEnabled = false;
                }
                else
                {
                    LogManager.Debug("SideViewToolbar::registerEvents callSessions.Count == 0 --- RPWS call");
                    // In this branch, buttons are only ever disabled. A button that passes both
                    // checks keeps whatever IsEnabled value it already had.
                    if (!ViewModel.IsSupportRpwsContent)
                    {
                        sendContent.IsEnabled = false;
                    }

                    // The web view panel is made by MakeRPWSCall, after the first frame.
                    if (!App.CallCommand.SupportGroupChatAndRoster || ViewUtils._RpwsWebViewPanel == null || !ViewUtils._RpwsWebViewPanel.isWeBrowserLoadCompleted)
                    {
                        GroupChatsButton.IsEnabled = false;
                        ParticipantsButton.IsEnabled = false;
                    }
                }
            }
            LogManager.Debug("SideViewToolbar::RegisterEvent exit");

        }

        /// <summary>
        /// Recomputes the share, FECC, group chats and participants buttons from callSessions[0].
        /// updateUIForSessionChangeHandler also calls it directly with null arguments, and neither
        /// argument is read here.
        /// </summary>
        private void mediaSession_CommandStatusChanged(object sender, EventArgs e)
        {
            if (App.CallCommand == null)
            {
                // Only CONTENT_STATUS_STOPPED (available, not sending) enables sharing here, and
                // only on calls that are not audio-only. Statuses other than STOPPED or NA leave
                // the button as it is.
                if (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus == XmlApiProtocol.schema.ContentStatus.CONTENT_STATUS_STOPPED)
                {
                    if (!ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag)
                    {
                        sendContent.IsEnabled = true;                        
                        LogManager.Debug("SideViewToolbar::mediaSession_CommandStatusChanged set sendContent button IsEnable to true.");
                    }                
                }
                else if (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus == XmlApiProtocol.schema.ContentStatus.CONTENT_STATUS_NA)
                {
                    sendContent.IsEnabled = false;
                    LogManager.Debug("SideViewToolbar::mediaSession_CommandStatusChanged  set sendContent button IsEnable to false.");
                }
            }
            else
            {                 
                // Here any status other than CONTENT_STATUS_NA counts, the same rule as in
                // RegisterEvent.
                if (ViewModel.IsSupportRpwsContent && (App.CallCommand.SupportHTML5Content || (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus != XmlApiProtocol.schema.ContentStatus.CONTENT_STATUS_NA && !ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag)))
                {                    
                    LogManager.Debug("SideViewToolbar::mediaSession_CommandStatusChanged set sendContent button IsEnable to true --- RPWS call");
                    sendContent.IsEnabled = true;
                }
                else
                {
                    LogManager.Debug("SideViewToolbar::mediaSession_CommandStatusChanged set sendContent button IsEnable to false --- RPWS call");
                    sendContent.IsEnabled = false;
                    stopShareApplication();                    
                }
            }



            // The same FECC rule as in RegisterEvent: it requires FECCFlag and a call that is not
            // audio-only.
            if (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.FECCFlag && !ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag)
                FECCButton.IsEnabled = true;
            else
                FECCButton.IsEnabled = false;


            //when share windows's group chat and participants buttons status
            if (App.CallCommand != null && App.CallCommand.SupportGroupChatAndRoster && ViewUtils._RpwsWebViewPanel.isWeBrowserLoadCompleted)
            {
                GroupChatsButton.IsEnabled = true;
                ParticipantsButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Only these two property names are handled, and any other change is ignored. The names
        /// are string literals, so they must match the names the view model raises.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CallStatus":
                    LogManager.Debug("Call updateUIForSessionChangeHandler...");
                    updateUIForSessionChangeHandler(ViewModel.CallStatus);
                    break;
                case "IsSendContent":
                    updateUIForSendContentChange();
                    break;
            }
        }

        /// <summary>
        /// Only the connected status does anything. The buttons are refreshed and the media session
        /// handler is attached. Then, if the call came from a chat or the side bar asks for the
        /// chat input, that chat is opened.
        /// </summary>
        void updateUIForSessionChangeHandler(RealPresenceDesktop.Model.Call.CallStatus callStatus)
        {
            LogManager.Debug("SideViewToolbar::updateUIForSessionChangeHandler enter. \n callStatus={0}", callStatus.ToString());
            switch (callStatus)
            {
                case RealPresenceDesktop.Model.Call.CallStatus.connected:
                    // Refreshes the buttons right away, because the content status may have
                    // changed before the handler below was attached.
                    mediaSession_CommandStatusChanged(null, null);
                    ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CommandStatusChanged -= new System.EventHandler(mediaSession_CommandStatusChanged);
                    ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CommandStatusChanged += new System.EventHandler(mediaSession_CommandStatusChanged);
                    if (ModuleContext.Instance.ChatManager.IsCallFromChat)
                    {
                        // Opens a chat panel through the button's own handler, then navigates to
                        // the chat for CallChatorJID.
                        ChatButton_Click(ChatButton, new RoutedEventArgs());
                        ViewUtils.GetSidebar().chatView.DirectToConcreteChatorInputView(ModuleContext.Instance.ChatManager.CallChatorJID);
                        // Used once: a later call placed elsewhere does not open this chat again.
                        ModuleContext.Instance.ChatManager.IsCallFromChat = false;
                        NotifyPropertyChanged();
                    }
                    else if (ViewUtils.WPFWindow().siderBar.shouldExpandChatInputView)
                    {
                        // Same as above, but for ChatorJID. IsCallFromChat is not cleared on this
                        // path.
                        ChatButton_Click(ChatButton, new RoutedEventArgs());
                        ViewUtils.GetSidebar().chatView.DirectToConcreteChatorInputView(ModuleContext.Instance.ChatManager.ChatorJID);
                        NotifyPropertyChanged();
                    }
                    break;
            }
            LogManager.Debug("SideViewToolbar::updateUIForSessionChangeHandler exit");
        }

        /// <summary>
        /// Acts only on the hidden-to-shown transition. It shows sideToolbar and refreshes button
        /// visibility through ReArrayButtonList. If the share panel is open while sharing is
        /// disabled, it switches to the keypad.
        /// </summary>
        void SideViewToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((bool)e.OldValue == false) && ((bool)e.NewValue == true))
            {
                sideToolbar.Visibility = System.Windows.Visibility.Visible;
                ReArrayButtonList();

                if (ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.ShareAppsView.ToString()) && !sendContent.IsEnabled)
                {
                    DTMFButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, DTMFButton));
                }
            }
        }

        /// <summary>
        /// Because SetToolTipStyle sets StaysOpen true, a tooltip opened here stays up until the
        /// matching MouseLeave handler sets IsOpen to false.
        /// </summary>
        private void DTMFButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.tooltipKeypad.IsOpen = true;
        }

        private void DTMFButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.tooltipKeypad.IsOpen = false;
        }

        private void FECCButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.tooltipFECC.IsOpen = true;
        }

        private void FECCButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.tooltipFECC.IsOpen = false;
        }

        private void SettingInCallButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.tooltipSettingInCall.IsOpen = true;
        }

        private void SettingInCallButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.tooltipSettingInCall.IsOpen = false;
        }

        /// <summary>
        /// Shows the share button and its tooltip when the button is enabled and visible, or when
        /// the animated image is standing in for it. A disabled button with no image showing gets
        /// no tooltip.
        /// </summary>
        private void sendContentGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((sendContent.IsEnabled && (sendContent.Visibility == Visibility.Visible)) || (sendContentImage.Visibility == Visibility.Visible))
            {
                sendContent.Visibility = Visibility.Visible;
                sendContentImage.Visibility = Visibility.Hidden;
                this.tooltipContentShare.IsOpen = true;
            }             
        }

        /// <summary>
        /// While content is being sent to a second screen, the animated image replaces the button
        /// again on leave. Otherwise the button is restored. The shareAppsView null check covers
        /// side bars that have no share view yet.
        /// </summary>
        private void sendContentGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            WPFWindow window = ViewUtils.WPFWindow();
            if (ViewModel.IsSendContent && window.siderBar.shareAppsView != null && window.siderBar.shareAppsView.IsShareInSecondScreen)
            {
                sendContentImage.Visibility = Visibility.Visible;
                sendContent.Visibility = Visibility.Hidden;
            }
            else
            {
                sendContent.Visibility = Visibility.Visible;
                sendContentImage.Visibility = Visibility.Hidden;
            }
            this.tooltipContentShare.IsOpen = false;            
        }

        private void ChatButton_MouseEnter(object sender, MouseEventArgs e)
        {
            this.tooltipChatView.IsOpen = true;
        }

        private void ChatButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.tooltipChatView.IsOpen = false;
        }

        /// <summary>
        /// Opens the music tooltip, which MusicButton_MouseLeave closes again.
        /// </summary>
        private void MusciButton_MouseEnter(object sender, MouseEventArgs e)
        {
            this.tooltipMusic.IsOpen = true;
        }

        private void MusicButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.tooltipMusic.IsOpen = false;
        }

        /// <summary>
        /// In an RPWS call, this hides the web view side bar and resets _RpwsWebViewType to UnKnown
        /// first, so ShowDefaultView no longer reopens the web view. The FECC panel is only shown
        /// if it is not already visible.
        /// </summary>
        private void FECCButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.CallCommand != null)
            {
                ViewUtils.HideSidebarInWebview();
                ViewUtils._RpwsWebViewType = ViewUtils.RpwsWebViewType.UnKnown;
            }

            if (!ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.SendFECCView.ToString()))
            {
                ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.SendFECCView.ToString(), true);
            }
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Follows the same pattern as FECCButton_Click. It also clears the keypad entry and
        /// focuses it on every click, even when the keypad panel was already open.
        /// </summary>
        private void DTMFButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.CallCommand != null)
            {
                ViewUtils.HideSidebarInWebview();
                ViewUtils._RpwsWebViewType = ViewUtils.RpwsWebViewType.UnKnown;
            }

            if (!ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.SendDTMFView.ToString()))
            {
                ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.SendDTMFView.ToString(), true);
            }
            NotifyPropertyChanged();

            ViewUtils.GetSidebar().sendDTMFView.dtmfKeys.Text = "";
            ViewUtils.GetSidebar().sendDTMFView.dtmfKeys.Focus();
        }


        /// <summary>
        /// call this method when send content button mouse clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void sendContentBtn_MouseClick(object sender, RoutedEventArgs e)
        {
            // Defaults to the local share panel. An RPWS call with HTML5 content records
            // ShareContent and picks RpwsWebView or IEPromtView by _isIEVersionOK, while other
            // RPWS calls drop back to UnKnown.
            string sideViewType = SiderBarInCallViewType.ShareAppsView.ToString();

            if (App.CallCommand != null)
            {
                if (App.CallCommand.SupportHTML5Content)
                {
                    ViewUtils._RpwsWebViewType = ViewUtils.RpwsWebViewType.ShareContent;
                    if (ViewUtils._isIEVersionOK)
                        sideViewType = SiderBarInCallViewType.RpwsWebView.ToString();
                    else
                        sideViewType = SiderBarInCallViewType.IEPromtView.ToString();
                }
                else
                {
                    ViewUtils.HideSidebarInWebview();
                    ViewUtils._RpwsWebViewType = ViewUtils.RpwsWebViewType.UnKnown;
                }
            }

            // Example: an RPWS HTML5 call with _isIEVersionOK true, not receiving content, and the
            // RpwsWebView panel hidden. The RpwsWebView panel is shown, the web view side bar is
            // hidden, and then ShowRpwsSidebar is called with the integer value of ShareContent.
            if ((App.CallCommand != null) && (App.CallCommand.SupportHTML5Content) && ViewUtils._isReceivingContent)
            {
                ViewUtils.ShowSidebarInWebview();
            }
            else if (!ViewUtils.GetPanelVisiblityInSideBar(sideViewType))
            {
                ViewUtils.ShowPanelInSideBar(sideViewType, true);
                ViewUtils.HideSidebarInWebview();
            }

            // The enum is passed as its integer value, so the order of RpwsWebViewType members
            // matters to ShowRpwsSidebar.
            if ((App.CallCommand != null) && (App.CallCommand.SupportHTML5Content) && ViewUtils._isIEVersionOK)
            {
                ViewUtils.ShowRpwsSidebar((int)ViewUtils._RpwsWebViewType);
            }
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Follows the same pattern as the other panel buttons: reset the RPWS web view state, show
        /// the settings panel only if it is hidden, then notify.
        /// </summary>
        private void SettingInCallButtonButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Info("Setting in call -- click AVpanel Button enter");

            if (App.CallCommand != null)
            {
                ViewUtils.HideSidebarInWebview();
                ViewUtils._RpwsWebViewType = ViewUtils.RpwsWebViewType.UnKnown;
            }

            if (!ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.SettingInCallView.ToString()))
            {
                ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.SettingInCallView.ToString(), true);
            }
            NotifyPropertyChanged();

            LogManager.Info("Setting in call -- click AVpanel Button exit");
        }

        /// <summary>
        /// Any of the three chat panels counts as open. ChatView is shown only when none of them is
        /// visible, so an open input or select view is kept.
        /// </summary>
        private void ChatButton_Click(object sender, RoutedEventArgs e)
        {
            string chatView = SiderBarInCallViewType.ChatView.ToString();
            string chatInputView = SiderBarInCallViewType.ChatInputView.ToString();
            string chatSelectView = SiderBarInCallViewType.ChatSelectView.ToString();
            if (!(ViewUtils.GetPanelVisiblityInSideBar(chatView) ||
                ViewUtils.GetPanelVisiblityInSideBar(chatInputView) ||
                ViewUtils.GetPanelVisiblityInSideBar(chatSelectView)))
            {
                ViewUtils.ShowPanelInSideBar(chatView, true);
            }
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Unlike the keypad, FECC and settings buttons, this does not reset _RpwsWebViewType or
        /// hide the web view side bar.
        /// </summary>
        private void MusicButtonButton_Click(object sender, RoutedEventArgs e)
        {
            //show music view
            if (!ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.MusicView.ToString()))
            {
                ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.MusicView.ToString(), true);
            }
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Calls the view model's SiderBar_PanelVisibilityChanged directly, with this control as
        /// sender and null arguments. It is the same method RegisterEvent subscribes to the side
        /// bar's PanelVisibilityChanged, so the view model is updated even when the side bar raises
        /// no event.
        /// </summary>
        private void NotifyPropertyChanged()
        {
            this.ViewModel.SiderBar_PanelVisibilityChanged(this, null);
        }

        /// <summary>
        /// The visible effect comes from GetVisibleAdvanceButtonList, which sets the visibility of
        /// the chat, group chats, participants, FECC and music buttons to suit the call type.
        /// </summary>
        private void ReArrayButtonList()
        {
            Storyboard sb = new Storyboard();
            List<UIElement> showCommandList = GetVisibleAdvanceButtonList();
        }

        /// <summary>
        /// While content is sent on a second screen, the share button is swapped for an image
        /// animated by the "sendContentAnimation" resource. Otherwise the button is shown only if
        /// enabled. BeginAnimation with null removes the animation so the image Source returns to
        /// its base value.
        /// </summary>
        void updateUIForSendContentChange()
        {
            WPFWindow window = ViewUtils.WPFWindow();
            if (null == window)
            {
                return;
            }

           if (ViewModel.IsSendContent && window.siderBar.shareAppsView.IsShareInSecondScreen)
            {
                this.sendContentImage.Visibility = Visibility.Visible;
                this.sendContent.Visibility = Visibility.Hidden;
                AnimationTimeline animation = this.FindResource("sendContentAnimation") as AnimationTimeline;
                if (null != animation)
                {
                    this.sendContentImage.BeginAnimation(Image.SourceProperty, animation);
                }
            }
            else
            {
                if (this.sendContent.IsEnabled)
                {
                    this.sendContent.Visibility = Visibility.Visible;
                }
                this.sendContentImage.Visibility = Visibility.Hidden;
                this.sendContentImage.BeginAnimation(Image.SourceProperty, null);
            }
        }

        /// <summary>
        /// Hooks each of the eight buttons from GetAdvanceButtonList, so that enabling a button
        /// shows it, disabling it collapses it, and any visibility change triggers
        /// ReArrayButtonList.
        /// </summary>
        void RegisterAdvanceButtonChangedEvent()
        {
            List<ToggleButton> advanceButtonList = GetAdvanceButtonList();
            for (int i = 0; i < advanceButtonList.Count; i++)
            {
                advanceButtonList[i].IsEnabledChanged += new DependencyPropertyChangedEventHandler(AdvanceButton_IsEnabledChanged);
                advanceButtonList[i].IsVisibleChanged += new DependencyPropertyChangedEventHandler(AdvanceButton_IsVisibleChanged);
            }
        }

        /// <summary>
        /// Returns buttons in display order: settings, keypad, FECC, then chat and music for an
        /// ordinary call or participants for an RPWS call, with the share grid last. Example: an
        /// ordinary call with music enabled and visible gives 6 entries, and an RPWS call gives 5,
        /// still including the collapsed FECC button.
        /// </summary>
        private List<UIElement> GetVisibleAdvanceButtonList()
        {
            List<UIElement> showCommandList = new List<UIElement>();

            showCommandList.Add(SettingInCallButton);
            showCommandList.Add(DTMFButton);
            showCommandList.Add(FECCButton);

            if (App.CallCommand == null)
            {
                ChatButton.Visibility = Visibility.Visible;
                GroupChatsButton.Visibility = Visibility.Collapsed;
                ParticipantsButton.Visibility = Visibility.Collapsed;
                showCommandList.Add(ChatButton);
                if (MusicButton.IsEnabled && MusicButton.Visibility == Visibility.Visible)
                    showCommandList.Add(MusicButton);
            }
            else 
            {
                FECCButton.Visibility = Visibility.Collapsed;
                GroupChatsButton.Visibility = Visibility.Collapsed;
                ChatButton.Visibility = Visibility.Collapsed;
                ParticipantsButton.Visibility = Visibility.Visible;
                MusicButton.Visibility = Visibility.Collapsed;
                showCommandList.Add(ParticipantsButton);
            }

            showCommandList.Add(sendContentGrid);

            return showCommandList;
        }

        /// <summary>
        /// Lists the eight toggle buttons. The share entry is the sendContent button itself, not
        /// the sendContentGrid used in GetVisibleAdvanceButtonList.
        /// </summary>
        private List<ToggleButton> GetAdvanceButtonList()
        {
            List<ToggleButton> advanceButtonList = new List<ToggleButton>()
            {
                this.MusicButton,
                this.SettingInCallButton,
                this.DTMFButton,
                this.FECCButton,
                this.ChatButton,
                this.sendContent,
                this.GroupChatsButton,
                this.ParticipantsButton
            };

            return advanceButtonList;
        }

        /// <summary>
        /// Builds one keyframe at time zero per element, at Y = 64 × index, so the elements jump
        /// straight to positions 0, 64, 128 and so on. The property path requires each element's
        /// RenderTransform to be a TransformGroup with a TranslateTransform at index 3.
        /// </summary>
        private List<DoubleAnimationUsingKeyFrames> CreateAdvanceButtonAnimation(List<UIElement> buttonList)
        {
            List<DoubleAnimationUsingKeyFrames> doubleAnimations = new List<DoubleAnimationUsingKeyFrames>();
            for (int i = 0; i < buttonList.Count; i++)
            {
                DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                animation.KeyFrames.Add(new EasingDoubleKeyFrame(64 * i, KeyTime.FromTimeSpan(new TimeSpan(0))));

                Storyboard.SetTarget(animation, buttonList[i]);
                Storyboard.SetTargetProperty(animation,
                    new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.Y)"));
                doubleAnimations.Add(animation);
            }
            return doubleAnimations;
        }

        /// <summary>
        /// Reacts only to real transitions: enabled collapses to visible when turned on, and
        /// visible to collapsed when turned off.
        /// </summary>
        private void AdvanceButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((bool)e.OldValue == false) && ((bool)e.NewValue == true))
            {
                ((System.Windows.Controls.Primitives.ToggleButton)sender).Visibility = Visibility.Visible;
            }
            else if (((bool)e.OldValue == true) && ((bool)e.NewValue == false))
            {
                ((System.Windows.Controls.Primitives.ToggleButton)sender).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Tests this toolbar's own Visibility, not the sender's, before refreshing the layout.
        /// </summary>
        private void AdvanceButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                ReArrayButtonList();
            }
        }


        private void GroupChatsButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.tooltipGroupChats.IsOpen = true;
        }

        private void GroupChatsButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.tooltipGroupChats.IsOpen = false;
        }

        /// <summary>
        /// Sets GroupChats before showing anything, so ShowRpwsSidebar and any later
        /// ShowDefaultView use it. Clears RPWSChatMessage on the view models of both talkingtoolbar
        /// and sideViewToolbar.
        /// </summary>
        private void GroupChatsButtonButton_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils._RpwsWebViewType = ViewUtils.RpwsWebViewType.GroupChats;
            string sideViewType = SiderBarInCallViewType.RpwsWebView.ToString();
            if (ViewUtils._isReceivingContent)
            {
                ViewUtils.ShowSidebarInWebview();
            }
            else if (!ViewUtils.GetPanelVisiblityInSideBar(sideViewType))
            {
                ViewUtils.ShowPanelInSideBar(sideViewType, true);
                ViewUtils.HideSidebarInWebview();
            }
            ViewUtils.ShowRpwsSidebar((int)ViewUtils._RpwsWebViewType);
            WPFWindow window = ViewUtils.WPFWindow();
            window.talkingtoolbar.ViewModel.RPWSChatMessage = false;
            window.sideViewToolbar.ViewModel.RPWSChatMessage = false;
            NotifyPropertyChanged();
        }

        private void ParticipantsButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.tooltipParticipants.IsOpen = true;
        }

        private void ParticipantsButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.tooltipParticipants.IsOpen = false;
        }

        /// <summary>
        /// Follows the same flow as GroupChatsButtonButton_Click with the Participants type. It
        /// clears RPWSCallMessage to an empty string and RPWSPresentationRightMessage on both
        /// toolbars.
        /// </summary>
        private void ParticipantsButtonButton_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils._RpwsWebViewType = ViewUtils.RpwsWebViewType.Participants;
            string sideViewType = SiderBarInCallViewType.RpwsWebView.ToString();
            if (ViewUtils._isReceivingContent)
            {
                ViewUtils.ShowSidebarInWebview();
            }
            else if (!ViewUtils.GetPanelVisiblityInSideBar(sideViewType))
            {
                ViewUtils.ShowPanelInSideBar(sideViewType, true);
                ViewUtils.HideSidebarInWebview();
            }
            ViewUtils.ShowRpwsSidebar((int)ViewUtils._RpwsWebViewType);
            WPFWindow window = ViewUtils.WPFWindow();
            window.talkingtoolbar.ViewModel.RPWSCallMessage = "";
            window.talkingtoolbar.ViewModel.RPWSPresentationRightMessage = false;
            window.sideViewToolbar.ViewModel.RPWSPresentationRightMessage = false;
            NotifyPropertyChanged();
        }

        /// <summary>
        /// true only turns buttons on: group chats and participants if roster is supported, and
        /// share if the view model allows RPWS content. Settings, keypad and FECC are left as they
        /// are. false disables six buttons, leaving chat and music untouched. Requires
        /// App.CallCommand to be set.
        /// </summary>
        public void setButtonStatusForContentOnly(bool enable)
        {
            if (enable)
            {
                if (App.CallCommand.SupportGroupChatAndRoster)
                {
                    GroupChatsButton.IsEnabled = true;
                    ParticipantsButton.IsEnabled = true;
                }
                if (ViewModel.IsSupportRpwsContent)
                {
                    sendContent.IsEnabled = true;
                }
            }
            else
            {
                SettingInCallButton.IsEnabled = false;
                DTMFButton.IsEnabled = false;
                FECCButton.IsEnabled = false;
                sendContent.IsEnabled = false;
                GroupChatsButton.IsEnabled = false;
                ParticipantsButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Uses the same share rule as RegisterEvent, but checks the session count and connected
        /// status itself. With SupportHTML5Content true, the short-circuit means no session is read
        /// at all. Requires App.CallCommand to be set.
        /// </summary>
        public void setButtonStatusForRPWSCall()
        {
            if (ViewModel.IsSupportRpwsContent && (App.CallCommand.SupportHTML5Content || (ModuleContext.Instance.CallManager.callSessions.Count != 0 && ModuleContext.Instance.CallManager.callSessions[0].callStatus == RealPresenceDesktop.Model.Call.CallStatus.connected && ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus != XmlApiProtocol.schema.ContentStatus.CONTENT_STATUS_NA && !ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag)))
            {
                LogManager.Debug("SideViewToolbar::setButtonStatusForRPWSCall set sendContent button IsEnable to true --- RPWS call");
                sendContent.IsEnabled = true;
            }
            else
            {
                LogManager.Debug("SideViewToolbar::setButtonStatusForRPWSCall set sendContent button IsEnable to false --- RPWS call");
                sendContent.IsEnabled = false;
                stopShareApplication();
            }             

            if (App.CallCommand.SupportGroupChatAndRoster && ViewUtils._RpwsWebViewPanel.isWeBrowserLoadCompleted)
            {
                GroupChatsButton.IsEnabled = true;
                ParticipantsButton.IsEnabled = true;
            }
            else
            {
                GroupChatsButton.IsEnabled = false;
                ParticipantsButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Acts only when talkingtoolbar's detailMenu is checked; GetValueOrDefault(false) treats
        /// null as unchecked. In HTML5 mode the remembered web view type must be ShareContent, and
        /// otherwise the ShareAppsView panel must be visible. In both cases it moves to the keypad.
        /// </summary>
        private void stopShareApplication()
        {
            if (App.CallCommand.SupportHTML5Content)
            {
                if (ViewUtils.WPFWindow().talkingtoolbar.detailMenu.IsChecked.GetValueOrDefault(false) && ViewUtils._RpwsWebViewType == ViewUtils.RpwsWebViewType.ShareContent) 
                {
                    DTMFButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, DTMFButton));
                }
            }
            else
            {
                if (ViewUtils.WPFWindow().talkingtoolbar.detailMenu.IsChecked.GetValueOrDefault(false) && ViewUtils.GetPanelVisiblityInSideBar(SiderBarInCallViewType.ShareAppsView.ToString()))
                {
                    DTMFButton.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent, DTMFButton));
                }
            }
        }

        private void warningIndicator_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
        /// <summary>
        /// Only hides the indicator, when BFCPConnected and NegotiatedSucceed are not both true,
        /// and never makes it visible. It returns early if the indicator element or the view model
        /// is missing.
        /// </summary>
        private void hideWarningIndicator()
        {
            if (null == warningIndicator)
            {
                return;
            }
            if (null != _viewmodel)
            {
                if (!(_viewmodel.BFCPConnected && _viewmodel.NegotiatedSucceed))
                    this.warningIndicator.Visibility = Visibility.Hidden;
            }
        }
    }
}
