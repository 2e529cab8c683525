/*
 * A WPF control for choosing a chat partner. It lists local contacts, and once the user pauses
 * typing it runs an LDAP directory search and shows the results grouped by first letter. An index
 * bar can jump to a letter, and a label shows the letter group at the top of the view while
 * scrolling. Trimmed names scroll like a marquee while hovered. Clicking a contact opens the chat
 * input view: in the call sidebar when call sessions exist, otherwise in the main panel. The
 * LDAPViewModel set as DataContext is shared by every handler, and three DispatcherTimers drive
 * the index label, the marquee and the delayed search.
 */
using RealPresenceDesktop.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.XMPP;
using System.ComponentModel;
using RealPresenceDesktop.Model.ServerConnectionManage;
using System.Windows.Threading;

namespace RealPresenceDesktop.View {
    /// <summary>
    /// ChatSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class ChatSelectView : UserControl {
        /// <summary>
        /// Polls every 100 ms while the index label is shown, and hides the label once neither
        /// hovering nor recent scrolling keeps it needed.
        /// </summary>
        private DispatcherTimer indexListBoxDispatcher;

        /// <summary>
        /// Time of the last scroll that moved more than 10 pixels; isContinuousScroll measures from
        /// it.
        /// </summary>
        private DateTime preSvScrollTime = DateTime.Now;
        /// <summary>
        /// Offset recorded at the last counted scroll. It only moves when the 10-pixel threshold is
        /// passed, so small moves add up until they cross it.
        /// </summary>
        private double preSvVerticalOffset = 0d;

        /// <summary>
        /// Every 300 ms, drops one leading character from autoScrollTargetTextBlock, so a trimmed
        /// name scrolls past.
        /// </summary>
        private DispatcherTimer autoScrollTextTimer = null;
        private TextBlock autoScrollTargetTextBlock = null;
        /// <summary>
        /// Full text restored into the target once it has scrolled to empty, so the marquee loops.
        /// </summary>
        private String autoScrollOriginalText = null;

        /// <summary>
        /// Read once when the view is built and reused for every JID comparison in
        /// ChatButton_Click.
        /// </summary>
        private IXMPPManager xmppManager = ModuleContext.Instance.XMPPManager;

        /// <summary>
        /// Delays the LDAP search: each text change restarts it, so DoQuery runs only after one
        /// second without typing.
        /// </summary>
        private DispatcherTimer autoTriggerLdapQueryTimer = null;
        
        public ChatSelectView() {
            InitializeComponent();
            // Must precede registerEvents, which reads DataContext as LDAPViewModel; in the
            // reverse order vm would be null and subscribing would throw.
            DoDataBinding();
            registerEvents();
           
            indexListBoxDispatcher = new DispatcherTimer();
            indexListBoxDispatcher.Interval = TimeSpan.FromMilliseconds(100);
            indexListBoxDispatcher.Tick += indexListBoxDispatcher_Tick;
            
            autoScrollTextTimer = new DispatcherTimer();
            autoScrollTextTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            autoScrollTextTimer.Tick += autoScrollTextTimer_Tick;

            autoTriggerLdapQueryTimer = new DispatcherTimer();
            autoTriggerLdapQueryTimer.Interval = new TimeSpan(0, 0, 1);
            autoTriggerLdapQueryTimer.Tick += autoTriggerLdapQueryTimer_Tick;
        }
 
        /// <summary>
        /// Hooks the view model's change and query-finished events and the index bar's click and
        /// hover events; relies on DoDataBinding having set DataContext.
        /// </summary>
        private void registerEvents() {
            LDAPViewModel vm = this.DataContext as LDAPViewModel;
            vm.PropertyChanged += vm_PropertyChanged;
            vm.QueryFinished += vm_QueryFinished;
            indexListBox.IndexButtonClicked += indexListBox_IndexButtonClicked;
            indexListBox.IndexButtonMouseOver += indexListBox_IndexButtonMouseOver;
        }

        private void DoDataBinding() {
            LogManager.Debug("ChatSelectView::DoDataBinding enter");
            LDAPViewModel vm = new LDAPViewModel();
            this.DataContext = vm;
            // Fills the local contact list at construction; animatedShow calls this again each
            // time the view appears.
            vm.QueryLocalContacts();
            vm.TriggerLdapObserveEventCache();
            LogManager.Debug("ChatSelectView::DoDataBinding exit");
        }

        private void autoTriggerLdapQueryTimer_Tick(object sender, EventArgs e) {
            // Stopped first so a tick runs only one query per pause in typing.
            autoTriggerLdapQueryTimer.Stop();
            DoQuery();   
        }

        /// <summary>
        /// Goes back to the chat view: the sidebar's panel during a call, otherwise the main
        /// panel's chatView.
        /// </summary>
        private void NavBackBtn_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0) {
                ViewUtils.GetSidebar().ShowPanel(ViewUtils.GetSidebar().chatView.Name, true);
                return;
            }

            WPFWindow win = ViewUtils.WPFWindow();
            DialPadView panel = win.siderBar.MainPanel;
            ChatView chatView = panel.chatView;
            panel.setVisiblePanel(chatView);
        }
       
        public void animatedShow() {
            LogManager.Debug("ChatSelectView::animatedShow enter");
            // Clearing the text raises TextChanged when it was not empty, which shows the local
            // list again and cancels any pending or running search.
            this.searchTextBox.Text = string.Empty; 

            LDAPViewModel vm = this.DataContext as LDAPViewModel;
            if (vm != null) {
                vm.PromptionVisibility = Visibility.Hidden;
                // Contacts added or removed since the view was built are listed too.
                vm.QueryLocalContacts();
            }
            this.Visibility = Visibility.Visible;

            // The chat view being replaced lives in the sidebar during a call and in the main
            // panel otherwise, matching where NavBackBtn_Click returns.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0) {
                ViewUtils.GetSidebar().chatView.Visibility = Visibility.Hidden;
            } else {
                ViewUtils.WPFWindow().siderBar.MainPanel.chatView.Visibility = Visibility.Hidden;
            }

            // Fades the control in from 30% to full opacity over 500 ms; Begin with true makes the
            // storyboard controllable.
            Storyboard storyboard = new Storyboard();
            double dura = 500;

            DoubleAnimation scaleXAnimation = new DoubleAnimation();
            Storyboard.SetTarget(scaleXAnimation, this);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("Opacity"));
            scaleXAnimation.From = 0.3;
            scaleXAnimation.To = 1;
            scaleXAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(dura));
            storyboard.Children.Add(scaleXAnimation);

            storyboard.Begin(this, true);
            LogManager.Debug("ChatSelectView::animatedShow exit");
        }
  
        /// <summary>
        /// Jumps the search results to a letter group, assuming items are sorted by first letter
        /// and each group has a 30-pixel header. The loop counts items (count) and group headers
        /// (headCounter) before the target. It stops at the first group whose letter equals the
        /// button's letter, or at the first group after it.
        /// </summary>
        private void indexListBox_IndexButtonClicked(object sender, RoutedEventArgs e) {
            LogManager.Debug("ChatSelectView::indexListBox_IndexButtonClicked enter");
            if (!(searchContactsListBox.Items.Count > 0)) return;

            Button indexBtn = sender as Button;
            string btnContent = indexBtn.Content.ToString().Trim().ToUpper();
            string tempCompareContent = string.Empty;
            int headCounter = 0;
            int count = 0;
            ContactInfo contact = null;
            
            ItemCollection collection = searchContactsListBox.Items;
            // Trace with items A1, A2, B1, D1 and button C: A1 opens group A (count 1, headers 1),
            // A2 count 2, B1 opens B (count 3, headers 2), and D1 is greater than C, so the loop
            // stops with no match.
            foreach (ContactInfo tempContact in collection) {
                // The first item starts the first group; there is no earlier letter to compare
                // with.
                if (string.IsNullOrEmpty(tempCompareContent)) {
                    int result = string.Compare(tempContact.LDAPUserName.Trim().Substring(0, 1).ToUpper(), btnContent);
                    if (result == 0) {
                        contact = tempContact;
                        break;
                    } else if (result < 0) {
                        tempCompareContent = tempContact.LDAPUserName.Trim().Substring(0, 1).ToUpper();
                        count++;
                        headCounter++;
                        continue;
                    } else {
                        break;
                    }
                }

                // Items in the current group only add to count. A new letter is tested against the
                // button like the first item.
                int result1 = string.Compare(tempContact.LDAPUserName.Trim().Substring(0, 1).ToUpper(), tempCompareContent);
                if (result1 != 0) {
                    int result = string.Compare(tempContact.LDAPUserName.Trim().Substring(0, 1).ToUpper(), btnContent);
                    if (result == 0) {
                        contact = tempContact;
                        break;
                    } else if (result < 0) {
                        tempCompareContent = tempContact.LDAPUserName.Trim().Substring(0, 1).ToUpper();
                        count++;
                        headCounter++;
                        continue;
                    } else {
                        break;
                    }
                }

                count++;
            }

            // With no exact letter match, the first item after the passed groups is used, or the
            // last item if every group came before the letter. In the trace, collection[3] is D1.
            if (contact == null) {
                contact = collection[(count >= collection.Count) ? count - 1 : count] as ContactInfo;
            }

            searchContactsListBox.SelectedItem = contact;
            int index = searchContactsListBox.SelectedIndex;
            ScrollViewer sv = (ScrollViewer)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(searchContactsListBox, 0), 0);
            ListBoxItem listBoxItem = searchContactsListBox.ItemContainerGenerator.ContainerFromItem(searchContactsListBox.Items[0]) as ListBoxItem;
            double listItemHeight = listBoxItem.ActualHeight;
            // Item height comes from the first container, so all rows are taken to be the same
            // height. In the trace the offset is 3 items plus 2 headers, 3h + 60, the top of D's
            // header. Button B gives 2h + 30.
            double targetScrollOffset = listItemHeight * index + headCounter * 30;
            if (targetScrollOffset != sv.VerticalOffset) {
                sv.ScrollToVerticalOffset(targetScrollOffset);
            }
            LogManager.Debug("ChatSelectView::indexListBox_IndexButtonClicked exit");
        }
        
        /// <summary>
        /// The hovered button's first visual child holds a ContentPresenter whose content is the
        /// letter. The dispatcher is started so the label is hidden after hovering stops.
        /// </summary>
        private void indexListBox_IndexButtonMouseOver(object sender, RoutedEventArgs e) {
            indexContentLabel.Visibility = Visibility.Visible;
            ContentPresenter cp = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(sender as DependencyObject, 0), 0) as ContentPresenter;
            string content = cp.Content.ToString().ToUpper().Trim();
            indexContentLabel.Content = content;
            startIndexListBoxDispatcherTime();
        }
        
        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "IsLdapQuerying":
                    LDAPViewModel vm = this.DataContext as LDAPViewModel;
                    // The progress bar shown by DoQuery is collapsed only when querying ends; a
                    // change to true is ignored here.
                    if (vm != null && !vm.IsLdapQuerying) {
                        ldapQueryProgressBar.Visibility = Visibility.Collapsed;
                    }
                    break;
                default:
                    break;
            }
        }

        private void vm_QueryFinished(object sender, EventArgs e) {
            // Returns keyboard focus to the search box so typing can continue after results
            // arrive.
            searchTextBox.Focus();
        }

        private void searchContactsListBox_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            if (searchContactsListBox.Items.Count <= 0) return;

            // Scroll events within 10 pixels of the recorded offset are ignored, so only real
            // movement restarts the label timer and recomputes the letter.
            if (this.isSvVerticalOffsetChanged()) {
                preSvScrollTime = DateTime.Now;
                startIndexListBoxDispatcherTime();
                showFirstGroupContent();
            }
        }

        private bool isSvVerticalOffsetChanged() {
            bool b = false;
            ScrollViewer sv = (ScrollViewer)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(searchContactsListBox, 0), 0);
            if (Math.Abs(sv.VerticalOffset - preSvVerticalOffset) > 10) {
                b = true;
                preSvVerticalOffset = sv.VerticalOffset;
            }
            return b;
        }

        private void startIndexListBoxDispatcherTime() {
            if (!indexListBoxDispatcher.IsEnabled) {
                indexListBoxDispatcher.Start();
            }
        }
        
        private void stopIndexListBoxDispatcherTime() {
            if (indexListBoxDispatcher.IsEnabled) {
                indexContentLabel.Visibility = Visibility.Hidden;
                indexListBoxDispatcher.Stop();
            }
        }

        /// <summary>
        /// Finds the letter group at the current scroll offset. It walks the items, adding 30 for
        /// each new group header and the row height for each item, and stops when the running total
        /// reaches the offset.
        /// </summary>
        private void showFirstGroupContent() {
            ScrollViewer sv = (ScrollViewer)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(searchContactsListBox, 0), 0);
            double scrollOffsetValue = sv.VerticalOffset;
            double tempScrollOffsetValue = 0;
            string compareContent = string.Empty;
            ListBoxItem listBoxItem = searchContactsListBox.ItemContainerGenerator.ContainerFromItem(searchContactsListBox.Items[0]) as ListBoxItem;
            double listItemHeight = listBoxItem.ActualHeight;
            
            // Example with 40-pixel rows, groups A (two items) and B, offset 100: A header 30, A1
            // to 70, A2 to 110, B header 140 ≥ 100, so the label shows B.
            foreach (ContactInfo contact in searchContactsListBox.Items) {
                if (string.IsNullOrEmpty(compareContent)) {
                    tempScrollOffsetValue += 30;
                    compareContent = contact.LDAPUserName.Substring(0, 1).Trim().ToUpper();
                } else {
                    if (string.Compare(compareContent, contact.LDAPUserName.Substring(0, 1).Trim().ToUpper()) != 0) {
                        tempScrollOffsetValue += 30;
                        compareContent = contact.LDAPUserName.Substring(0, 1).Trim().ToUpper();
                    }
                }

                if (tempScrollOffsetValue >= scrollOffsetValue) {
                    break;
                }

                tempScrollOffsetValue += listItemHeight;
            }

            indexContentLabel.Content = compareContent;
            indexContentLabel.Visibility = Visibility.Visible;
        }

        private void indexListBoxDispatcher_Tick(object sender, EventArgs e) {
            // The label stays while the mouse is over the index bar or a counted scroll happened
            // recently.
            if (!indexListBox.IsMouseOver && !isContinuousScroll()) {
                this.stopIndexListBoxDispatcherTime();
            }
        }

        private bool isContinuousScroll() {
            bool b = false;
            // The span is cut to whole seconds, so up to just under three seconds counts: 2.9 s
            // becomes 2 and passes. Abs keeps a clock set backwards from ending the state.
            int sencondSpan = (int)Math.Abs((DateTime.Now - preSvScrollTime).TotalSeconds);
            if (sencondSpan <= 2) {
                b = true;
            }
            return b;
        }

        private void stretchIndexListBox() {
            RPDDoubleAnimation animation = new RPDDoubleAnimation();
            animation.From = 0;
            // Width grows to one twelfth of the result list's width, e.g. 360 pixels gives 30.
            animation.To = searchContactsListBox.ActualWidth / 12;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            indexListBox.BeginAnimation(FrameworkElement.WidthProperty, animation);
        }

        private void shrinkIndexListBox() {
            RPDDoubleAnimation animation = new RPDDoubleAnimation();
            animation.From = indexListBox.ActualWidth;
            animation.To = 0;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            indexListBox.BeginAnimation(FrameworkElement.WidthProperty, animation);
        }

        private void queryBtn_Click(object sender, System.Windows.RoutedEventArgs e) {
            LogManager.Debug("ChatSelectView::queryBtn_Click, begin to query LDAP enter.");
            DoQuery();
            LogManager.Debug("ChatSelectView::queryBtn_Click, begin to query LDAP exit.");
        }

        private void searchTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // The pending delayed search is stopped so pressing Return does not also start a
            // second query a second later.
            if (e.Key == System.Windows.Input.Key.Return) {
                autoTriggerLdapQueryTimer.Stop();
                DoQuery();
            }
        }
        
        private void DoQuery() {
            LDAPViewModel vmLdap = this.DataContext as LDAPViewModel; 
            if (vmLdap == null) return;

            // Results are cleared before any check, so an empty box or an unbound LDAP still
            // leaves the list empty.
            vmLdap.Contacts = null;
            // Only an exactly empty string returns here; text of spaces is still sent to the
            // query.
            if (searchTextBox.Text.Equals("")) return;

            // check if LDAP is binded or not.
            if (!vmLdap.CheckLdapBinded()) {
                return;
            }

            // Shown before the query starts, so that a query ending at once hides it again.
            localContactsListBox.Visibility = Visibility.Hidden;
            ldapQueryProgressBar.Visibility = Visibility.Visible;
            vmLdap.DoQuery(searchTextBox.Text);
        }
               
        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox tb = sender as TextBox;
            LDAPViewModel vmLDAP = this.DataContext as LDAPViewModel;
            // An empty or all-space box brings back the local contact list and hides the prompt.
            if (string.IsNullOrEmpty(tb.Text.Trim())) {
                localContactsListBox.Visibility = Visibility.Visible;
                vmLDAP.PromptionVisibility = Visibility.Hidden;
            } else if (localContactsListBox.Visibility == Visibility.Visible) {
            }

            if (string.IsNullOrEmpty(tb.Text.Trim())) {
                vmLDAP.HasSearchingText = false;
            } else {
                vmLDAP.HasSearchingText = true;
            }

            // Every change cancels the pending timer and any running query. A non-empty box
            // restarts the one-second delay, so only the last pause triggers DoQuery.
            autoTriggerLdapQueryTimer.Stop();
            vmLDAP.CancelQuery();
            if (!string.IsNullOrEmpty(searchTextBox.Text)) {
                autoTriggerLdapQueryTimer.Start();
            }
            
            LogManager.Debug("Text changed to : {0}", tb.Text);
        }
        
        /// <summary>
        /// The grid's child 0 is the static label and child 1 the scrolling TextBlock. The marquee
        /// starts only when the label's text is trimmed, and the label is hidden while its copy
        /// scrolls.
        /// </summary>
        private void DisplayGrid_MouseEnter(object sender, MouseEventArgs e) {
            Grid grid = sender as Grid;
            TextBlock autoScrollTextBlock = VisualTreeHelper.GetChild(grid, 1) as TextBlock;
            TextBlock contactLabel = VisualTreeHelper.GetChild(grid, 0) as TextBlock;
            if (contactLabel.IsTextTrimmed()) {
                autoScrollTextBlock.Foreground = contactLabel.Foreground;
                autoScrollTextBlock.Text = contactLabel.Text;
                this.autoScrollOriginalText = contactLabel.Text;
                contactLabel.Visibility = Visibility.Hidden;
                autoScrollTargetTextBlock = autoScrollTextBlock;
                autoScrollTextTimer.Start();
            }
        }

        private void DisplayGrid_MouseLeave(object sender, MouseEventArgs e) {
            Grid grid = sender as Grid;
            TextBlock autoScrollTextBlock = VisualTreeHelper.GetChild(grid, 1) as TextBlock;
            TextBlock contactLabel = VisualTreeHelper.GetChild(grid, 0) as TextBlock;
            // Mirrors MouseEnter: resets only when the label is trimmed, clearing the copy and
            // stopping the timer.
            if (contactLabel.IsTextTrimmed()) {
                autoScrollTextBlock.Text = string.Empty;
                contactLabel.Visibility = Visibility.Visible;
                autoScrollTargetTextBlock = null;
                autoScrollOriginalText = string.Empty;
                autoScrollTextTimer.Stop();
            }
        }

        private void autoScrollTextTimer_Tick(object sender, EventArgs e) {
            if (autoScrollTargetTextBlock != null) {
                if (!string.IsNullOrEmpty(autoScrollTargetTextBlock.Text)) {
                    // A 9-character name is empty after 9 ticks (2.7 s) and restored on the 10th,
                    // so it loops while hovered.
                    autoScrollTargetTextBlock.Text = autoScrollTargetTextBlock.Text.Substring(1, autoScrollTargetTextBlock.Text.Length - 1);
                } else {
                    if (!string.IsNullOrEmpty(autoScrollOriginalText)) {
                        autoScrollTargetTextBlock.Text = autoScrollOriginalText;
                    }
                }
            }
        }

        /// <summary>
        /// Click on a local contact row; it shares ChatButton_Click with search result rows.
        /// </summary>
        private void lcListItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ChatButton_Click(sender as Border, localContactsListBox);
        }

        private void slbListItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ChatButton_Click(sender as Border, searchContactsListBox);
        }

        /// <summary>
        /// Opens a chat with the clicked row's contact, taken from the DataContext of the row's
        /// ListBoxItem container.
        /// </summary>
        private void ChatButton_Click(FrameworkElement fe, ListBox listBox) {
            LogManager.Debug("ChatSelectView::ChatButton_Click enter");
            object contactData = fe.DataContext;
            ListBoxItem listBoxItem = listBox.ItemContainerGenerator.ContainerFromItem(contactData) as ListBoxItem;
            ContactInfo contact = listBoxItem.DataContext as ContactInfo;

            if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected) {
                // The resource part after '/' is cut so the bare JID can be compared, e.g.
                // "user@host/desk" becomes "user@host". When the contact's JID matches it
                // case-insensitively, nothing opens, since the user would chat with themselves.
                string xmppMyJid = xmppManager.JID.ToLower();
                if (xmppMyJid.Contains("/")) {
                    xmppMyJid = xmppMyJid.Substring(0, xmppMyJid.IndexOf("/"));
                }
                if (xmppManager != null && xmppMyJid.Equals(contact.LDAPXmppJid.ToLower())) {
                    return;
                }
            }

            string contactID = contact.LDAPUserName;

            WPFWindow win = ViewUtils.WPFWindow();
            DialPadView panel = win.siderBar.MainPanel;
            ChatInputView view = null;
            // Hidden before either branch, so the selector is gone whichever panel shows the chat.
            this.Visibility = Visibility.Hidden;

            // During a call the sidebar's chat input view is used, and the main panel's buttons
            // and focus flags stay unchanged.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0) {
                view = ViewUtils.GetSidebar().chatInputView;
                view.animatedShow();
                view.FromView = OriginalView.ChatSelectView;
                // Both branches prepare the view in the same order: reset unread count, load
                // history, set the current chat partner, clear old messages, then render.
                view.ResetGroupUnReadMsgCount(contact.LDAPUserName);
                view.QueryChatHistory(contact);
                view.SetCurrChatorToChatManager();
                view.ClearMessageContainer();

                view.RenderMessages();

                return;
            }

            view = panel.chatInputView;
            // Simulates clicking the chat button so the main panel switches to chat before the
            // input view is prepared.
            panel.button_Clicked(panel._chatBtn, new RoutedEventArgs());

            panel.ViewModel.Recent_Focus = false;

            view.animatedShow();
            view.FromView = OriginalView.ChatSelectView;
            view.ResetGroupUnReadMsgCount(contact.LDAPUserName);
            view.QueryChatHistory(contact);
            view.SetCurrChatorToChatManager();
            view.ClearMessageContainer();

            view.RenderMessages();

            // Chat_Focus is set and activeBtn pointed at the chat button to match the Recent_Focus
            // cleared above, so the panel marks chat as the active tab.
            panel.ViewModel.Chat_Focus = true;
            panel.activeBtn = panel._chatBtn;

            LogManager.Debug("ChatSelectView::ChatButton_Click exit");
        }
    }
}
