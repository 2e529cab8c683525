/*
 * Lists chat message groups, opens a chat input view for a chosen group or contact, and scrolls
 * names that do not fit their row. Each row's grid holds a name TextBlock at child 0 and a second
 * TextBlock at child 1. On mouse enter, a trimmed name is copied into child 1 and a 300 ms timer
 * strips its first character on each tick. The timer, its target TextBlock and the saved full text
 * are shared by the enter, leave and tick handlers, so only one row scrolls at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.Chator;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// ChatView.xaml 的交互逻辑
    /// </summary>
    public partial class ChatView : UserControl
    { 
        /// <summary>
        /// One timer serves every row: MouseEnter starts it and MouseLeave stops it.
        /// </summary>
        DispatcherTimer autoScrollTextTimer = null;
        TextBlock autoScrollTargetTextBlock;
        string autoScrollOriginalText;

        public ChatView()
        {
            InitializeComponent();
            
            autoScrollTextTimer = new System.Windows.Threading.DispatcherTimer();
            autoScrollTextTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            autoScrollTextTimer.Tick +=new EventHandler(autoScrollTextTimer_Tick);

            // _viewModel's initializer runs before this constructor body, so the DataContext set
            // here is not null even though the field is declared below.
            this.DataContext = _viewModel;
        }
        
        ChatViewModel _viewModel = new ChatViewModel();

        private void ChatView_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.QueryChatMessageGroups();
        }

        private void DisplayGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            TextBlock tbAutoScroll = VisualTreeHelper.GetChild(grid, 1) as TextBlock;
            TextBlock tbName = VisualTreeHelper.GetChild(grid, 0) as TextBlock;

            // Scrolling starts only for names whose full text is wider than the block; names that
            // fit keep their static display and the timer stays off.
            if(TextBlockExtensions.IsTextTrimmed(tbName))
            {
                tbAutoScroll.Foreground = tbName.Foreground;
                tbAutoScroll.Text = tbName.Text;

                autoScrollOriginalText = tbName.Text;
                tbName.Visibility = Visibility.Hidden;

                autoScrollTargetTextBlock = tbAutoScroll;

                autoScrollTextTimer.Start();
            }
        }

        private void DisplayGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            TextBlock tbAutoScroll = VisualTreeHelper.GetChild(grid, 1) as TextBlock;
            TextBlock tbName = VisualTreeHelper.GetChild(grid, 0) as TextBlock;

            if (TextBlockExtensions.IsTextTrimmed(tbName))
            {
                tbAutoScroll.Text = string.Empty;
                tbName.Visibility = Visibility.Visible;

                autoScrollTargetTextBlock = null;
                autoScrollOriginalText = string.Empty;

                autoScrollTextTimer.Stop();
            }
        }

        private void autoScrollTextTimer_Tick(object sender,EventArgs e)
        {
            if (autoScrollTargetTextBlock != null)
            {
                if (!string.IsNullOrEmpty(autoScrollTargetTextBlock.Text))
                {
                    // Drops the first character on each tick; for example "Alexander" becomes
                    // "lexander", then "exander", and after nine ticks (2.7 s) the text is empty.
                    autoScrollTargetTextBlock.Text = autoScrollTargetTextBlock.Text.Substring(1, autoScrollTargetTextBlock.Text.Length - 1);
                }
                else
                {
                    if(!string.IsNullOrEmpty(autoScrollOriginalText))
                    {
                        // Empty text is refilled with the full name on the next tick, so the
                        // scroll loops every length plus one ticks: 10 ticks, or 3 s, for
                        // "Alexander".
                        autoScrollTargetTextBlock.Text = autoScrollOriginalText;
                    }
                }
            }
        }

        private void ItemDockPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var chatMessageGroup = ((FrameworkElement)sender).DataContext as ChatMessageGroup;

            ChatInputView chatInputView = null;

            // During a call the sidebar's input view is used, and the click is ignored when the
            // sidebar has none; otherwise the main panel's input view is used.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                if (RealPresenceDesktop.Utilities.ViewUtils.GetSidebar().chatInputView != null)
                    chatInputView = RealPresenceDesktop.Utilities.ViewUtils.GetSidebar().chatInputView;
                else
                    return;
            }
            else
            {
                var WPF = RealPresenceDesktop.Utilities.ViewUtils.WPFWindow();
                var mainpanel = WPF.siderBar.MainPanel;
                chatInputView = mainpanel.chatInputView;
            }
            
            // This list is hidden before the input view shows. The messages are cleared, then
            // QueryChatHistory runs for the group, and RenderMessages runs last.
            this.Visibility = Visibility.Hidden;
            chatInputView.animatedShow();
            chatInputView.FromView = OriginalView.ChatView;
            chatInputView.ClearMessageContainer();
            chatInputView.QueryChatHistory(chatMessageGroup);
            chatInputView.ResetGroupUnReadMsgCount(chatMessageGroup.ChatName);
            chatInputView.SetCurrChatorToChatManager();
            chatInputView.RenderMessages();
        }

        public void DirectToConcreteChatorInputView(string chatorJID)
        {
            // Unlike the item click, this always uses the sidebar's input view whatever the call
            // state. It resets the unread count keyed by the contact's LDAPUserName instead of a
            // group's ChatName.
            var contactInfo = ModuleContext.Instance.ChatManager.QueryChatorByJID(chatorJID);

            var chatInputView = RealPresenceDesktop.Utilities.ViewUtils.GetSidebar().chatInputView;            

            this.Visibility = Visibility.Hidden;
            chatInputView.animatedShow();
            chatInputView.FromView = OriginalView.ChatView;
            chatInputView.ClearMessageContainer();
            chatInputView.QueryChatHistory(contactInfo);
            chatInputView.ResetGroupUnReadMsgCount(contactInfo.LDAPUserName);
            chatInputView.SetCurrChatorToChatManager();
            chatInputView.RenderMessages();
        }

        private void selectContactButton_Click(object sender, RoutedEventArgs e)
        {
            ChatSelectView chatSelectView = null;           

            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)//如果是用拓展栏的话
            {
                chatSelectView = RealPresenceDesktop.Utilities.ViewUtils.GetSidebar().chatSelectView;//只显示自己view
            }
            else//如果是用正常view打开的时候
            {
                var WPF = RealPresenceDesktop.Utilities.ViewUtils.WPFWindow();
                var mainpanel = WPF.siderBar.MainPanel;
                chatSelectView = mainpanel.chatSelectView;
            }
            this.Visibility = Visibility.Hidden;
            chatSelectView.animatedShow();
        }
    }

    public static class TextBlockExtensions
    {
        /// <summary>
        /// 判断文字是否超出TextBlock
        /// </summary>
        /// <param name="textBlock"></param>
        /// <returns></returns>
        public static bool IsTextTrimmed(this TextBlock textBlock)
        {
            // Measures the text as one unwrapped line in the block's own font family, style,
            // weight, stretch and size.
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            var formattedText = new FormattedText(
                                    textBlock.Text,
                                    System.Threading.Thread.CurrentThread.CurrentCulture,
                                    textBlock.FlowDirection,
                                    typeface,
                                    textBlock.FontSize,                                    
                                    textBlock.Foreground);

            // True when that width exceeds the space inside the horizontal padding. For example,
            // text 180 px wide in a block with ActualWidth 170 and padding 5 on each side has 160
            // px, so it counts as trimmed.
            return formattedText.Width > textBlock.ActualWidth - textBlock.Padding.Left - textBlock.Padding.Right;
        }
    }
}
