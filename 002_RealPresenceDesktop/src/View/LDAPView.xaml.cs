/*
 * Drives a contacts panel with four areas: local contacts, frequent local contacts, a search list
 * filled by directory (LDAP) or local-database queries, and an organization browser walked one
 * group at a time. The constructor takes the view model, loads local data at once, and hooks
 * view-model and directory-manager events that rebuild group and user buttons, hide progress bars
 * and move focus back to the search box. Typing restarts a one-second timer, so a query runs after
 * a pause or at once on Return. Call, chat and detail actions in all three lists share helpers
 * that find the clicked row's ContactInfo through that list's item container.
 */
using System;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.XMLAPI.schema;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Directory and local contacts view.
    /// </summary>
    public partial class LDAPView : UserControl
    {
#region Fields

        /// <summary>
        /// View model returned by LDAPViewModel.GetInstance. DoDataBinding assigns it before
        /// registerEvents subscribes to its events, so those two calls must keep their order.
        /// </summary>
        private LDAPViewModel vm;
        /// <summary>
        /// 100 ms timer that keeps the index letter label visible. Each tick stops it and hides the
        /// label once the pointer is off the index bar and the search list has not scrolled
        /// recently.
        /// </summary>
        private DispatcherTimer indexListBoxDispatcher;
        /// <summary>
        /// Overlay TextBlock that autoScrollTextTimer is scrolling, or null when no hovered name is
        /// being scrolled.
        /// </summary>
        private TextBlock autoScrollTargetTextBlock;
        /// <summary>
        /// Full text of the hovered name. The marquee falls back to it after the overlay text has
        /// been used up one character at a time.
        /// </summary>
        private string autoScrollOriginalText;
        /// <summary>
        /// Backing field for IsAnimating.
        /// </summary>
        private bool isAnimating = false;
        /// <summary>
        /// Queue that is emptied whenever IsAnimating changes to false.
        /// </summary>
        private Queue<Action> pendingAnimations = new Queue<Action>();
        /// <summary>
        /// Time of the last counted scroll of the search list. isContinuousScroll compares only its
        /// seconds component with the current time.
        /// </summary>
        private DateTime preSvScrollTime = DateTime.Now;
        /// <summary>
        /// Offset recorded at the last counted scroll. It changes only when the new offset differs
        /// from it by more than 10, so small moves add up until they pass that threshold.
        /// </summary>
        private double preSvVerticalOffset = 0;
        /// <summary>
        /// 300 ms marquee timer. It starts when the pointer enters a trimmed name and stops when
        /// the pointer leaves.
        /// </summary>
        private DispatcherTimer autoScrollTextTimer = null;
        /// <summary>
        /// Contact whose device popup is closed whenever the local contacts scroll viewer scrolls.
        /// It is never set here, so while it stays null that close does nothing.
        /// </summary>
        private ContactInfo popupOpenedContact = null;
        /// <summary>
        /// GroupInfo of the group toggle button clicked last. It becomes the FatherGroup of every
        /// child group built when that group's children arrive, and these links form the breadcrumb
        /// chain.
        /// </summary>
        private GroupInfo currentCheckGroup = null;
        /// <summary>
        /// One-second debounce timer. Every text change restarts it, and its tick stops it before
        /// querying, so one pause in typing produces exactly one query.
        /// </summary>
        private DispatcherTimer autoTriggerLdapQueryTimer = null;

        /// <summary>
        /// Raised when the detail of a contact is requested.
        /// </summary>
        public event EventHandler<ContactsDetailInfoArgs> DetailButtonClicked;

        private delegate void SetMarginDelegate();

#endregion

#region Constructor

        /// <summary>
        /// Search business view's constructor.
        /// </summary>
        public LDAPView( )
        {
            InitializeComponent( );
            // InitializeComponent has already created the named controls. DoDataBinding must run
            // before registerEvents, because registerEvents subscribes to vm's events and to named
            // controls.
            DoDataBinding( );
            registerEvents( );

            // All three timers are created stopped. Scrolls and index mouse-overs start this one,
            // hovering starts the marquee timer, and text changes start the query timer.
            indexListBoxDispatcher =new DispatcherTimer();
            indexListBoxDispatcher.Interval = TimeSpan.FromMilliseconds( 100 );
            indexListBoxDispatcher.Tick += new EventHandler( indexListBoxDispatcher_Tick );

            autoScrollTextTimer = new DispatcherTimer();
            autoScrollTextTimer.Interval = new TimeSpan(0,0,0,0,300);
            autoScrollTextTimer.Tick += new EventHandler(autoScrollTextTimer_Tick);

            autoTriggerLdapQueryTimer = new DispatcherTimer();
            autoTriggerLdapQueryTimer.Interval = new TimeSpan(0,0,1);
            autoTriggerLdapQueryTimer.Tick += new EventHandler(autoTriggerLdapQueryTimer_Tick);
        }

#endregion

#region Events

        /// <summary>
        /// Do dada binding.
        /// </summary>
        private void DoDataBinding( )
        {
            LogManager.Debug("LDAPView::DoDataBinding enter");
            // The view model becomes the DataContext, so bindings in the markup resolve against
            // the same object that the handlers below read and write.
            vm = LDAPViewModel.GetInstance();
            this.DataContext = vm;

            // 不管是否绑定，都先加载本地联系人
            vm.QueryLocalContacts();
            //尝试缓存ldap服务器联系人
            vm.TriggerLdapObserveEventCache();

			// Frequent contacts load last, after the local list and the directory cache have been
			// requested.
			vm.QueryLocalFrequentContacts();
            LogManager.Debug("LDAPView::DoDataBinding exit");
        }

        /// <summary>
        /// Register events needed.
        /// </summary>
        private void registerEvents( )
        {
            // Loaded builds the root group button. Changes to IsEnabled or IsVisible put keyboard
            // focus back in the search box.
            this.Loaded += new RoutedEventHandler( LDAPView_Loaded );
            this.IsEnabledChanged += LDAPView_IsEnabledChanged;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(LDAPView_IsVisibleChanged);
            // The view model's notifications drive progress-bar hiding, focus after a query,
            // organization children and the pending call after a contact refresh.
            vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( vm_PropertyChanged );
            vm.QueryFinished += new EventHandler( vm_QueryFinished );
            vm.QureyByGroupChildUsersReceived += new EventHandler(vm_QureyByGroupChildUsersReceived);
            vm.UpdateContactInfoFinished += new EventHandler(vm_UpdateContactInfoFinished);
            // Directory-manager events from ModuleContext can change the bind state, the signed-in
            // user or the organization setup while the view is shown.
            ModuleContext.Instance.LDAPManager.LDAPBindStatusChanged += new EventHandler<RealPresenceDesktop.Model.LDAP.LDAPBindStatusChangeEventArgs>(OnLDAPBindStatusChange);
            //注册搜索列表单击事件
            searchContactsListBox.MouseLeftButtonUp += new MouseButtonEventHandler(searchContactsListBox_MouseLeftButtonUp);
            //注册首字母索引条点击事件
            indexListBox.IndexButtonClicked += new RoutedEventHandler(indexListBox_IndexButtonClicked);
            // Hovering an index letter shows it in the large label and arms the index timer that
            // hides the label later.
            indexListBox.IndexButtonMouseOver += new RoutedEventHandler(indexListBox_IndexButtonMouseOver);
            ModuleContext.Instance.LDAPManager.LdapUserChanged += new EventHandler(OnLdapUserChanged);
            ModuleContext.Instance.LDAPManager.OrganizationConfigChanged += new EventHandler(OnOrganizationConfigChanged);
        }

        /// <summary>
        /// Appends one user button per vm.ChildContacts entry and one child-group toggle per
        /// vm.ChildGroups entry. It does not clear the panels; GroupToggleBtn_Click clears them
        /// when it starts a group query.
        /// </summary>
        void vm_QureyByGroupChildUsersReceived(object sender, EventArgs e)
        {
            //添加user (button)
            Button userBtn = null;
            foreach (ContactInfo contactInfo in vm.ChildContacts)
            {
                userBtn = createButtonByContactInfo(contactInfo);
                childUsersStackPanel.Children.Add(userBtn);
            }
            //添加分组 (toggle)
            ToggleButton groupBtn = null;
            GroupInfo groupInfo = null;
            foreach (DirectoryGroup group in vm.ChildGroups)
            {
                // Each child group gets a fresh GroupInfo whose FatherGroup is currentCheckGroup.
                // Example: clicking All, then Sales, then East gives East→Sales→All, and All's
                // father is null.
                groupInfo = new GroupInfo();
                groupInfo.CurrentGroup = group;
                groupInfo.FatherGroup = currentCheckGroup;
                groupBtn = createToggleBtnByGroupInfo(groupInfo);
                childGroupsStackPanel.Children.Add(groupBtn);
            }
        }

        /// <summary>
        /// Rebuilds only the user buttons of the current group. The entry equal to the given
        /// contact is refreshed first, using the view model's search for the matching directory
        /// contact.
        /// </summary>
        public void updateOrgnizationViewByContact(ContactInfo contact)
        {
            // Child-group buttons are left in place; only the users panel is rebuilt.
            childUsersStackPanel.Children.Clear();
            Button userBtn = null;
            foreach (ContactInfo contactInfo in vm.ChildContacts)
            {
                if (contact.Equal(contactInfo))
                {
                    // Copy writes into the ContactInfo held in vm.ChildContacts, so the view
                    // model's list keeps the refreshed data as well as the new button.
                    contactInfo.Copy(vm.SearchContactByDirectoryContact(contact.ToDirectoryContact()));
                }
                
                userBtn = createButtonByContactInfo(contactInfo);
                childUsersStackPanel.Children.Add(userBtn);

            }
        }

        /// <summary>
        /// BeginInvoke defers the focus reset until the visibility change has been applied.
        /// ResetLdapPanel sets focus only when the view is both visible and enabled.
        /// </summary>
        private void LDAPView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                //只能获得窗口，因为直接获得拉回的界面没有获得焦点
                ResetLdapPanel( ViewUtils.WPFWindow( ) ); 
            })); 
        }

        /// <summary>
        /// Same deferred reset as for visibility. Re-enabling a visible view puts the cursor back
        /// in the search box.
        /// </summary>
        private void LDAPView_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            this.Dispatcher.BeginInvoke( ( Action )( ( ) =>
             {
                 //只能获得窗口，因为直接获得拉回的界面没有获得焦点
                 ResetLdapPanel( ViewUtils.WPFWindow( ) ); 
             } ) ); 
        }

        /// <summary>
        /// Clears any selection left in the local lists. Then it either shows the plain directory
        /// label or the favorites/organization switcher with a root "All" group button.
        /// </summary>
        private void LDAPView_Loaded( object sender, RoutedEventArgs e )
        {
			localFreqContactsListBox.SelectedIndex = -1;
            localContactsListBox.SelectedIndex = -1;

            // An empty DefaultGroup means there is no organization root to browse, so only the
            // directory label is shown.
            if (string.IsNullOrEmpty(vm.DefaultGroup))
            {
                directoryLabel.Visibility = Visibility.Visible;
                switcherGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                directoryLabel.Visibility = Visibility.Hidden;
                switcherGrid.Visibility = Visibility.Visible;
                // The root GroupInfo has a null FatherGroup and the DefaultGroup id.
                // GroupToggleBtn_Click uses the null father to choose the root styles and to allow
                // this button to be unchecked.
                ToggleButton btn = new ToggleButton();
                btn.Style = this.FindResource("topGroupToggleButtonStyle") as Style;
                string allGroupName = StringUtils.GetString("RPD_LDAP_TOGGLE_ALL");
                GroupInfo groupinfo = new GroupInfo();
                groupinfo.FatherGroup = null;
                groupinfo.CurrentGroup = new DirectoryGroup();
                groupinfo.CurrentGroup.groupID = vm.DefaultGroup;
                groupinfo.CurrentGroup.groupName = allGroupName;
                btn.Content = allGroupName;
                btn.Tag = groupinfo;
                btn.Click += GroupToggleBtn_Click;
                groupsStackPanel.Children.Add(btn);
            }
            // Uses the view itself as the focus scope for the search box.
            ResetLdapPanel(this);
        }

        private void OnLdapUserChanged(object sender, EventArgs e)
        {
            // Setting IsLdapQuerying to false lets vm_PropertyChanged hide both progress bars when
            // the view model raises that change.
            vm.IsLdapQuerying = false;

            // Clearing the text goes through searchTextBox_TextChanged, which stops the debounce
            // timer and cancels the running query. No new query starts because the text is now
            // empty.
            searchTextBox.Text = string.Empty;

            localContactsScrollViewer.Visibility = Visibility.Visible;
			
            // Both branches go back to the favorites tab. Without a default group all organization
            // panels are emptied; with one, only the breadcrumb row is rebuilt around a new root
            // "All" button.
            if (string.IsNullOrEmpty(vm.DefaultGroup))
            {
                directoryLabel.Visibility = Visibility.Visible;
                switcherGrid.Visibility = Visibility.Hidden;
                favoritesButton.IsChecked = true;
                organizationButton.IsChecked = false;
                favoritesGrid.Visibility = Visibility.Visible;
                organizationScrollViewer.Visibility = Visibility.Hidden;
                vm.AddLocalContactBtnVisibility = Visibility.Visible;
                // With no organization root, the breadcrumb, child-user and child-group panels are
                // all emptied.
                groupsStackPanel.Children.Clear();
                childUsersStackPanel.Children.Clear();
                childGroupsStackPanel.Children.Clear();
            }
            else
            {
                directoryLabel.Visibility = Visibility.Hidden;
                switcherGrid.Visibility = Visibility.Visible;
                favoritesButton.IsChecked = true;
                organizationButton.IsChecked = false;
                favoritesGrid.Visibility = Visibility.Visible;
                organizationScrollViewer.Visibility = Visibility.Hidden;
                vm.AddLocalContactBtnVisibility = Visibility.Hidden;
                // Only the breadcrumb row is replaced here; the child-user and child-group panels
                // keep their buttons.
                groupsStackPanel.Children.Clear();
                ToggleButton btn = new ToggleButton();
                btn.Style = this.FindResource("topGroupToggleButtonStyle") as Style;
                string allGroupName = StringUtils.GetString("RPD_LDAP_TOGGLE_ALL");
                GroupInfo groupinfo = new GroupInfo();
                groupinfo.FatherGroup = null;
                groupinfo.CurrentGroup = new DirectoryGroup();
                groupinfo.CurrentGroup.groupID = vm.DefaultGroup;
                groupinfo.CurrentGroup.groupName = allGroupName;
                btn.Content = allGroupName;
                btn.Tag = groupinfo;
                btn.Click += GroupToggleBtn_Click;
                groupsStackPanel.Children.Add(btn);
            }
        }

        /// <summary>
        /// Applies the same tab and organization reset as OnLdapUserChanged, but leaves the search
        /// text and query state alone.
        /// </summary>
        private void OnOrganizationConfigChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(vm.DefaultGroup))
            {
                directoryLabel.Visibility = Visibility.Visible;
                switcherGrid.Visibility = Visibility.Hidden;
                favoritesButton.IsChecked = true;
                organizationButton.IsChecked = false;
                favoritesGrid.Visibility = Visibility.Visible;
                organizationScrollViewer.Visibility = Visibility.Hidden;
                vm.AddLocalContactBtnVisibility = Visibility.Visible;
                groupsStackPanel.Children.Clear();
                childUsersStackPanel.Children.Clear();
                childGroupsStackPanel.Children.Clear();
            }
            else
            {
                directoryLabel.Visibility = Visibility.Hidden;
                switcherGrid.Visibility = Visibility.Visible;
                favoritesButton.IsChecked = true;
                organizationButton.IsChecked = false;
                favoritesGrid.Visibility = Visibility.Visible;
                organizationScrollViewer.Visibility = Visibility.Hidden;
                vm.AddLocalContactBtnVisibility = Visibility.Hidden;
                groupsStackPanel.Children.Clear();
                ToggleButton btn = new ToggleButton();
                btn.Style = this.FindResource("topGroupToggleButtonStyle") as Style;
                string allGroupName = StringUtils.GetString("RPD_LDAP_TOGGLE_ALL");
                GroupInfo groupinfo = new GroupInfo();
                groupinfo.FatherGroup = null;
                groupinfo.CurrentGroup = new DirectoryGroup();
                groupinfo.CurrentGroup.groupID = vm.DefaultGroup;
                groupinfo.CurrentGroup.groupName = allGroupName;
                btn.Content = allGroupName;
                btn.Tag = groupinfo;
                btn.Click += GroupToggleBtn_Click;
                groupsStackPanel.Children.Add(btn);
            }
        }

        /// <summary>
        /// Checking a group queries its children and rebuilds the breadcrumb as root first, the
        /// clicked group last. Unchecking collapses only the root; a non-root button is forced back
        /// to checked.
        /// </summary>
        private void GroupToggleBtn_Click( object sender , RoutedEventArgs e )
        {
            
            ToggleButton btn = sender as ToggleButton;
            if (btn != null)
            {
                // Set before the bind check and for both checked states, so later child groups
                // always link to the group clicked last.
                currentCheckGroup = btn.Tag as GroupInfo;
                if (btn.IsChecked == true)
                {
                    // If the directory is not bound, only an error is logged. The button stays
                    // checked and the panels stay unchanged.
                    if (vm.CheckLdapBinded()) 
                    {
                        ldapGroupQueryProgressBar.Visibility = Visibility.Visible;
                        GroupInfo groupinfo = btn.Tag as GroupInfo;
                        string groupID = groupinfo.CurrentGroup.groupID;
                        // Child users and groups arrive through vm_QureyByGroupChildUsersReceived,
                        // which adds them to the panels cleared here.
                        vm.DoQueryByGroup(groupID);
                        childGroupsStackPanel.Children.Clear();
                        childUsersStackPanel.Children.Clear();
                        groupsStackPanel.Children.Clear();
                        // A non-root group becomes the disabled current-group button at the end of
                        // the breadcrumb. The root keeps a checked style and stays clickable.
                        if (groupinfo.FatherGroup != null)
                        {
                            btn.Style = this.FindResource("currGroupToggleButtonStyle") as Style;
                            btn.IsEnabled = false;
                        }
                        else
                        {
                            btn.Style = this.FindResource("topGroupToggleButtonCheckedStyle") as Style; 
                        }
                        groupsStackPanel.Children.Add(btn);
                        GroupInfo fGroup = groupinfo.FatherGroup;
                        // Walks FatherGroup links upward, inserting each ancestor at index 0.
                        // Example: for East (father Sales, whose father is All), the row ends up
                        // as All, Sales, East.
                        while (fGroup != null)
                        {
                            ToggleButton fBtn = createToggleBtnByGroupInfo(fGroup, true);
                            groupsStackPanel.Children.Insert(0, fBtn);
                            fGroup = fGroup.FatherGroup;
                        }
                    }
                    else 
                    {
                        LogManager.Error("query by group error : ldap bind fialed!!!");
                    }
                }
                else 
                {
                    // Unchecking reads the same Tag so the root can be told apart from other
                    // groups.
                    GroupInfo groupinfo = btn.Tag as GroupInfo;
                    if (groupinfo.FatherGroup != null)
                    {
                        // A non-root button is re-checked, so only the root button can be switched
                        // off.
                        btn.IsChecked = true;
                    }
                    else 
                    {
                        // Switching off the root restores its unchecked style and empties the
                        // child panels. The breadcrumb keeps the root button.
                        btn.Style = this.FindResource("topGroupToggleButtonStyle") as Style;
                        childUsersStackPanel.Children.Clear();
                        childGroupsStackPanel.Children.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Breadcrumb ancestors (isFatherGroup true) use the checked root style or the plain group
        /// style. Child groups listed under the current group use the child style. Every button
        /// carries its GroupInfo in Tag and is handled by GroupToggleBtn_Click.
        /// </summary>
        private ToggleButton createToggleBtnByGroupInfo(GroupInfo groupInfo, bool isFatherGroup = false)
        {
            ToggleButton btn = new ToggleButton();
            if (isFatherGroup)
            {
                if (groupInfo.FatherGroup == null)
                {
                    btn.Style = this.FindResource("topGroupToggleButtonCheckedStyle") as Style;
                }
                else
                {
                    btn.Style = this.FindResource("groupToggleButtonStyle") as Style; 
                }
            }
            else 
            {
                btn.Style = this.FindResource("childGroupToggleButtonStyle") as Style; 
            }
            btn.Content = groupInfo.CurrentGroup.groupName;
            btn.Tag = groupInfo;
            btn.Click += GroupToggleBtn_Click;
            return btn;
        }

        /// <summary>
        /// DataContext lets the userButtonStyle template bind to the contact's fields. Tag is what
        /// UserBtn_Click reads back.
        /// </summary>
        private Button createButtonByContactInfo(ContactInfo contactInfo)
        {
            Button userBtn = new Button();
            userBtn.Style = this.FindResource("userButtonStyle") as Style;
            userBtn.DataContext = contactInfo;
            userBtn.Tag = contactInfo;
            userBtn.Click += UserBtn_Click;
            return userBtn;
        }

        /// <summary>
        /// Raises DetailButtonClicked for the contact stored in the clicked button's Tag.
        /// </summary>
        private void UserBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                ContactInfo contact = btn.Tag as ContactInfo;
                onDetailButtonClicked(sender, new ContactsDetailInfoArgs(contact));
            }           
        }

        /// <summary>
        /// View model property changed callback.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void vm_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // Only IsLdapQuerying is handled, and only its change to false. The search bar
            // collapses and the group bar hides; DoQuery and GroupToggleBtn_Click make the bars
            // visible themselves.
            switch (e.PropertyName)
            {
                case "IsLdapQuerying":
                    if( !vm.IsLdapQuerying )
                    {
                        ldapQueryProgressBar.Visibility = Visibility.Collapsed;
                        ldapGroupQueryProgressBar.Visibility = Visibility.Hidden;
                    }
                    break;
            }

        }

        /// <summary>
        /// Focus returns to the search box after each finished query, so the user can keep typing.
        /// </summary>
        private void vm_QueryFinished( object sender, EventArgs e )
        {
            searchTextBox.Focus( );
        }

        public void OnLDAPBindStatusChange( object sender, RealPresenceDesktop.Model.LDAP.LDAPBindStatusChangeEventArgs e )
        {
            // Acts only when the bind change came from registration, the search box holds
            // non-blank text, and the server connection is Connected.
            if (e.TriggerByRegister && !string.IsNullOrEmpty(searchTextBox.Text.Trim()) && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == RealPresenceDesktop.Model.ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                // A failed bind ends the querying state so the progress bars go away. A successful
                // bind leaves the state unchanged.
                if (e.ErrorCode != DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess)
                {
                    vm.IsLdapQuerying = false;
                }
            }
        }

        private void searchContactsListBox_MouseLeftButtonUp( object sender , MouseButtonEventArgs e )
        {
            LogManager.Debug( "LDAPView::MouseLeftButtonUp enter" );

            // Clicking the search list stops the index timer and hides the letter label at once.
            stopIndexListBoxDispatcherTime();
            LogManager.Debug( "LDAPView::MouseLeftButtonUp exit" );
        }

        /// <summary>
        /// Makes the search box focusable if it was not, then sets it as the focused element inside
        /// the given focus scope, but only while this view is enabled and visible.
        /// </summary>
        public  void ResetLdapPanel( DependencyObject focusRangeElement )
        {
            if( !searchTextBox.Focusable )
            {
                searchTextBox.Focusable = true;
            }
            if ( this.IsEnabled && this.IsVisible )
            {
                FocusManager.SetFocusedElement( focusRangeElement , searchTextBox );
                LogManager.Debug( "~~~~~~ Set focus to ldap search textbox" );
            }
        }

        /// <summary>
        /// Expects child 0 of the grid to be the normal text and child 1 the overlay. If the normal
        /// text is trimmed, its text and color go to the overlay, the normal text is hidden and the
        /// marquee starts.
        /// </summary>
        private void DisplayGrid_MouseEnter( object sender , MouseEventArgs e )
        {
            Grid grid = sender as Grid;
            TextBlock scrollTextBlock = VisualTreeHelper.GetChild( grid , 1 ) as TextBlock;
            TextBlock contentTextBlock = VisualTreeHelper.GetChild( grid , 0 ) as TextBlock;
            if (contentTextBlock.IsTextTrimmed())
            {
                scrollTextBlock.Foreground = contentTextBlock.Foreground;
                scrollTextBlock.Text = contentTextBlock.Text;
                autoScrollOriginalText = contentTextBlock.Text;
                contentTextBlock.Visibility = Visibility.Hidden;
                autoScrollTargetTextBlock = scrollTextBlock;
                autoScrollTextTimer.Start();
            }
        }

        /// <summary>
        /// Undoes the hover swap: empties the overlay, shows the normal text again, clears the
        /// marquee state and stops its timer.
        /// </summary>
        private void DisplayGrid_MouseLeave( object sender , MouseEventArgs e )
        {
            Grid grid = sender as Grid;
            TextBlock scrollTextBlock = VisualTreeHelper.GetChild( grid , 1 ) as TextBlock;
            TextBlock contentTextBlock = VisualTreeHelper.GetChild( grid , 0 ) as TextBlock;
            if (contentTextBlock != null && contentTextBlock.IsTextTrimmed())
            {

                scrollTextBlock.Text = string.Empty;
                contentTextBlock.Visibility = Visibility.Visible;
                autoScrollTargetTextBlock = null;
                autoScrollOriginalText = string.Empty;
                autoScrollTextTimer.Stop();
            }
        }

        /// <summary>
        /// Each 300 ms tick drops the first character; once the text is empty, the full text comes
        /// back. Example: "Alice" becomes "lice", "ice", "ce", "e", "" and then "Alice" again, a
        /// cycle of six ticks (1.8 s).
        /// </summary>
        private void autoScrollTextTimer_Tick(object sender , EventArgs e)
        {
            if (autoScrollTargetTextBlock != null)
            {
                if (!string.IsNullOrEmpty(autoScrollTargetTextBlock.Text))
                {
                    autoScrollTargetTextBlock.Text = autoScrollTargetTextBlock.Text.Substring(1, autoScrollTargetTextBlock.Text.Length - 1);
                }
                else if (!string.IsNullOrEmpty(autoScrollOriginalText))
                {
                    autoScrollTargetTextBlock.Text = autoScrollOriginalText;
                }
            }
        }


        /// <summary>
        /// The timer stops before querying, so it fires once per pause.
        /// </summary>
        private void autoTriggerLdapQueryTimer_Tick( object sender , EventArgs e )
        {
            autoTriggerLdapQueryTimer.Stop();
            DoQuery();
        }


        //首字母索引条上的字母按钮的点击事件
        private void indexListBox_IndexButtonClicked( object sender , RoutedEventArgs e )
        {
            LogManager.Debug( "LDAPView::indexListBox_IndexButtonClicked enter" );
            if( searchContactsListBox.Items.Count > 0 )
            {
                Button btn = sender as Button;
                string speIndexStr = btn.Content.ToString().Trim().ToUpper();
                string curGeListtIndexStr = string.Empty;
                int totalMoveCount = 0;//记录需要预移动的项数。
                int curIndex = 0;//当前linstBox的项，针对当前首字母进行定位的时候使用。
                ContactInfo destContact = null;//记录最适合的内容
                ItemCollection items = searchContactsListBox.Items;
                // Walks the items: curIndex counts the items passed, and totalMoveCount counts the
                // distinct letters passed that sort before the clicked one. The loop stops on the
                // first item with the clicked letter or with a later letter.
                foreach( ContactInfo info in items )
                {
                    if(string.IsNullOrEmpty(curGeListtIndexStr))//初始的时候不满足
                    {
                        //先寻找有没有跟索引条上的按钮字母相同的，如果有就不再进行查找，如果没有则找出索引条上第一个在linstBox第一个首字母之后跟linstBox第一个首字母相邻的字母，进行定位。
                        int compareResult = string.Compare( info.LDAPUserName.Trim().Substring( 0 , 1 ).ToUpper() , speIndexStr );//索引上的索引按钮的字典定位与linstBox的第一个联系人进行对比
                        if( compareResult == 0 )
                        {
                            destContact = info;
                            break;
                        }
                        if( compareResult < 0 )//此时定位的字母比当前linstBox的首字母排序靠前，则预移动数需要加一
                        {
                            curGeListtIndexStr = info.LDAPUserName.Trim().Substring( 0 , 1 ).ToUpper();
                            curIndex++;
                            totalMoveCount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else 
                    {
                        int result1 = string.Compare( info.LDAPUserName.Trim().Substring( 0 , 1 ).ToUpper() , curGeListtIndexStr );
                        if(result1!=0)
                        {
                            int result2 = string.Compare( info.LDAPUserName.Trim().Substring( 0 , 1 ).ToUpper() , speIndexStr );//索引上的索引按钮的字典定位与linstBox的第一个联系人进行对比
                            if( result2 == 0 )
                            {
                                destContact = info;
                                break;
                            }
                            if( result2 < 0 )//此时定位的字母比当前linstBox的首字母排序靠前，则预移动数需要加一
                            {
                                curGeListtIndexStr = info.LDAPUserName.Trim().Substring( 0 , 1 ).ToUpper();
                                curIndex++;
                                totalMoveCount++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else 
                        {
                            curIndex++;
                        }
                    }
                }
                // With no exact letter match, curIndex points at the first item with a later
                // letter. If the walk ran past the end, the last item is taken instead.
                if( destContact == null )
                {
                    destContact = items[curIndex >= items.Count ? curIndex - 1 : curIndex] as ContactInfo;
                }
                searchContactsListBox.SelectedItem = destContact;
                int destIndex = searchContactsListBox.SelectedIndex;//获取ListBox中联系人信息元组的count，通过指针偏移进行移动
                // Reaches the ScrollViewer as the first child of the template's first child, so
                // this depends on the ListBox template layout.
                ScrollViewer sv = ( ScrollViewer )VisualTreeHelper.GetChild( VisualTreeHelper.GetChild( searchContactsListBox , 0 ) , 0 );
                ListBoxItem item = searchContactsListBox.ItemContainerGenerator.ContainerFromItem( searchContactsListBox.Items[0] ) as ListBoxItem;
                //进行移动，先需要获取到一个项的数值，再通过selectedindex * 项高度
                double itemHeight = item.ActualHeight;
                // Example: items Adam, Amy, Bob, Dan with clicking "C" gives Dan at index 3 and
                // two letters passed. With 50-pixel rows that is 3*50 + 2*30 = 210; clicking "B"
                // gives Bob at index 2, so 2*50 + 1*30 = 130.
                double destVerticalOffset = itemHeight * destIndex + totalMoveCount * 30;
                if( destVerticalOffset != sv.VerticalOffset )
                    sv.ScrollToVerticalOffset( destVerticalOffset );
                LogManager.Debug( "LDAPView::indexListBox_IndexButtonClicked exit" );
            }
        }

        private void indexListBox_IndexButtonMouseOver( object sender , RoutedEventArgs e )
        {
            indexContentLabel.Visibility = Visibility.Visible;
            // Reads the letter from the ContentPresenter two levels into the hovered index
            // button's visual tree.
            ContentPresenter cp = VisualTreeHelper.GetChild( VisualTreeHelper.GetChild( ( DependencyObject )sender , 0 ) , 0 ) as ContentPresenter;
            string content = cp.Content.ToString().ToUpper().Trim();
            indexContentLabel.Content = content;
            // Starts the hide timer; the label stays until the pointer leaves the index bar and no
            // recent scroll keeps it shown.
            startIndexListBoxDispatcherTime();
        }

        /// <summary>
        /// fe.DataContext is the row's item. The list maps it to its ListBoxItem, whose DataContext
        /// gives the ContactInfo passed to the detail event.
        /// </summary>
        private void detail_Click( FrameworkElement fe , ListBox listBox )
        {
            LogManager.Debug( "LDAPView::DetailButtonClick enter" );
            object ctxt = fe.DataContext;

            ListBoxItem item = listBox.ItemContainerGenerator.ContainerFromItem( ctxt ) as ListBoxItem;
            var contactInfo =  item.DataContext as ContactInfo;        
            onDetailButtonClicked( fe , new ContactsDetailInfoArgs( contactInfo ) );
            LogManager.Debug( "LDAPView::DetailButtonClick exit" );
        }

        /// <summary>
        /// The view, not the original sender, is passed as the event source. Nothing happens when
        /// there are no subscribers.
        /// </summary>
        protected virtual void onDetailButtonClicked( object sender , ContactsDetailInfoArgs e)
        {
            if (this.DetailButtonClicked != null)
            {
                this.DetailButtonClicked(this, e);
            }
        }

        /// <summary>
        /// Return skips the debounce wait and queries at once, stopping the timer so no second
        /// query follows.
        /// </summary>
        private void searchTextBox_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
            {
                autoTriggerLdapQueryTimer.Stop();
                DoQuery();
            }
        }

        private void searchTextBox_TextChanged( object sender , TextChangedEventArgs e )
        {
            TextBox textbox = sender as TextBox;


            // Blank text (after trimming) brings back the local contacts list and hides the
            // prompt.
            if (string.IsNullOrEmpty(textbox.Text.Trim()))
            {
                localContactsScrollViewer.Visibility = Visibility.Visible;
                vm.PromptionVisibility = Visibility.Hidden;
            }
            
            if (string.IsNullOrEmpty(textbox.Text.Trim()))
            {
                vm.HasSearchingText = false;
            }
            else
            {
                vm.HasSearchingText = true;
            }
            
            // Every edit stops the timer and cancels any running query. The timer restarts only
            // for non-empty text, and whitespace-only text still counts as non-empty here.
            autoTriggerLdapQueryTimer.Stop();
            vm.CancelQuery();
            if( !string.IsNullOrEmpty( searchTextBox.Text ) )
            {
                autoTriggerLdapQueryTimer.Start();
            }
            
            LogManager.Debug( "Text changed to : {0}" , textbox.Text );
        }
        
        /// <summary>
        /// Emptying the text goes through searchTextBox_TextChanged, which cancels the query and
        /// shows local contacts again.
        /// </summary>
        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            searchTextBox.Text = string.Empty;
        }

        private void DoQuery()
        {
            LogManager.DebugMethodEnter();
            // Only exactly empty text returns early. The text is passed on as typed, without
            // trimming.
            if (searchTextBox.Text.Equals(""))
                return;
            //首先清除原来的联系人列表
            vm.Contacts = null;

            // Shown before the query starts, so that a query ending at once hides it again. If the
            // directory is not bound, the search falls back to the local database.
            localContactsScrollViewer.Visibility = Visibility.Hidden;
            ldapQueryProgressBar.Visibility = Visibility.Visible;
            // CheckLdapBinded chooses the source: the local database when not bound, the directory
            // otherwise.
            if (!vm.CheckLdapBinded())
            {
                vm.QueryInDB(searchTextBox.Text);
            }
            else
            {
                vm.DoQuery(searchTextBox.Text);
            }
            LogManager.DebugMethodExit();
        }

                /// <summary>
        /// Search contacts listbox's scroll viewer changed callback.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchContactsListBox_ScrollChanged( object sender , ScrollChangedEventArgs e )
        {
            // Runs only for a non-empty list whose offset has really moved. It stamps the time so
            // isContinuousScroll keeps the letter label up, then shows the letter at the top of
            // the view.
            if( searchContactsListBox.Items.Count > 0 && isSvVerticalOffsetChanged( ) )
            {
                //记录下当前滚动的时间
                preSvScrollTime = DateTime.Now;

                startIndexListBoxDispatcherTime();
                showFirstGroupContent();
            }
        }

        /// <summary>
        /// 判断是否发生真正的滚动。
        /// </summary>
        /// <returns></returns>
        private bool isSvVerticalOffsetChanged()
        {
            // Example: previous offset 0 and current offset 8 is not a scroll, and 0 is kept. A
            // later offset of 15 counts and becomes the new reference.
            bool result = false;
            ScrollViewer sv = ( ScrollViewer )VisualTreeHelper.GetChild( VisualTreeHelper.GetChild( searchContactsListBox , 0 ) , 0 );
            //设定一个边界值，如果小于边界值，认为没有产生滚动，主要是为了避免局部的小范围闪动；如果滚动条的值大于边界值，则认为产生了实际的滚动
            if( Math.Abs( sv.VerticalOffset - preSvVerticalOffset ) > 10 )
            {
                result = true;
                preSvVerticalOffset = sv.VerticalOffset;
            }
            return result;
        }

        private void startIndexListBoxDispatcherTime()
        {
            // Start and stop are guarded, so repeated scroll events do not restart a running
            // timer.
            if(!indexListBoxDispatcher.IsEnabled)
            {
                indexListBoxDispatcher.Start();
            }
        }

        private void stopIndexListBoxDispatcherTime()
        {
            // The label is hidden only if the timer was running.
            if (indexListBoxDispatcher.IsEnabled)
            {
                indexContentLabel.Visibility = Visibility.Hidden;
                indexListBoxDispatcher.Stop();
            }
        }

        //显示首字母列表
        private void showFirstGroupContent()
        {
            // Adds 30 at each new first letter and one row height per item, stopping once the sum
            // reaches the current offset. Example: offset 100, 50-pixel rows, items Adam, Amy,
            // Bob: sums 30, 80, 130, then 160 at Bob, so the label shows "B". Offset 0 shows "A".
            ScrollViewer sv = ( ScrollViewer )VisualTreeHelper.GetChild( VisualTreeHelper.GetChild( searchContactsListBox , 0 ) , 0 );
            double svVirticalOffset = sv.VerticalOffset;
            double itemAccumulatedHeight = 0.0;
            string tag = string.Empty;
            ListBoxItem item = searchContactsListBox.ItemContainerGenerator.ContainerFromItem( searchContactsListBox.Items[0] ) as ListBoxItem;
            double listBoxItemHeight = item.ActualHeight;
            foreach( ContactInfo info in searchContactsListBox.Items )
            {
                if( string.IsNullOrEmpty( tag ) )
                {
                    itemAccumulatedHeight += 30;
                    // Here the first character is taken before trimming, unlike the index-click
                    // code, which trims first.
                    tag = info.LDAPUserName.Substring( 0 , 1 ).Trim().ToUpper();
                }
                else 
                {
                    if( string.Compare( tag , info.LDAPUserName.Substring( 0 , 1 ).Trim().ToUpper() ) != 0 )
                    {
                        itemAccumulatedHeight += 30;
                        tag = info.LDAPUserName.Substring( 0 , 1 ).Trim().ToUpper();
                    }
                }
                if( itemAccumulatedHeight >= svVirticalOffset )
                {
                    break;
                }
                itemAccumulatedHeight += listBoxItemHeight;
            }
            //通过获取的tag移动索引元组件
            indexContentLabel.Content = tag;
            indexContentLabel.Visibility = Visibility.Visible;
        }


        private void indexListBoxDispatcher_Tick( object sender , EventArgs e )
        {
            // The letter label stays while the pointer is on the index bar or a scroll happened
            // within the last couple of seconds.
            if ( !indexListBox.IsMouseOver && !isContinuousScroll())
            {
                stopIndexListBoxDispatcherTime();
            }
        }

        private bool isContinuousScroll()
        {
            bool result = false;
            // Compares only the seconds fields. Example: a scroll at second 12 and now at 14 gives
            // 2, still continuous; now at 15 gives 3, not continuous.
            int secondSeg = Math.Abs(DateTime.Now.Second - preSvScrollTime.Second);
            if (secondSeg <= 2)
            {
                result = true;
            }
            return result;
        }

        private void stretchIndexListBox()
        {
            // Grows the index bar from 0 to one twelfth of the search list's width over 300 ms; a
            // 360-pixel list gives 30.
            RPDDoubleAnimation daWidth = new RPDDoubleAnimation();
            daWidth.From = 0;
            daWidth.To = searchContactsListBox.ActualWidth/12;
            daWidth.Duration = new Duration( TimeSpan.FromMilliseconds( 300 ) );
            indexListBox.BeginAnimation( ListBoxIndexControl.WidthProperty, daWidth );
        }

        private void shrinkIndexListBox()
        {
            // Shrinks the index bar from its current width to 0 over 100 ms.
            RPDDoubleAnimation daWidth = new RPDDoubleAnimation();
            daWidth.From = indexListBox.ActualWidth;
            daWidth.To = 0;
            daWidth.Duration = new Duration( TimeSpan.FromMilliseconds( 100 ) );
            indexListBox.BeginAnimation( ListBoxIndexControl.WidthProperty , daWidth );
        }

        /// <summary>
        /// Reloads local contacts first so the list holds the contact before scrolling to it.
        /// </summary>
        public void updateAndScrollToLocalContact(ContactInfo contact)
        {
            LogManager.Debug("LDAPView::addToLocalButton_Click enter.");
            updateLocalContacts();
            scrollLocalContacts(contact);
            LogManager.Debug("LDAPView::addToLocalButton_Click exit.");
        }

        public void updateLocalContacts()
        {
            LogManager.Debug("LDAPView::updateLocalContacts enter.");
            // Reloading local contacts also refreshes the directory cache, as DoDataBinding does
            // at startup.
            vm.QueryLocalContacts();
            vm.TriggerLdapObserveEventCache();
            LogManager.Debug("LDAPView::updateLocalContacts exit.");
        }

        public void updateLocalFrequentContacts()
        {
            LogManager.Debug("LDAPView::updateLocalFrequentContacts enter.");
            vm.QueryLocalFrequentContacts();
            LogManager.Debug("LDAPView::updateLocalFrequentContacts exit.");
        }
        
        /// <summary>
        /// Clearing the text brings back the local list through searchTextBox_TextChanged. The
        /// target offset is the frequent-contacts expander height, plus 35, plus one row height for
        /// each item before the matching contact.
        /// </summary>
        public void scrollLocalContacts(ContactInfo contact)
        {
            searchTextBox.Text = "";
            localContactsScrollViewer.Visibility = Visibility.Visible;
            // Measured before lcExpander is expanded below.
            double lfcExpanderHeight = lfcExpander.ActualHeight;
            double localContactsScrollerViewHeight = 0;
            lcExpander.IsExpanded = true;
            localContactsScrollerViewHeight += 35; //加载更多按钮的高度
            int localContactsOffset = 0;

            ContactInfo itemContact = null;
            ItemCollection items = localContactsListBox.Items; 
            // A match needs the same IsCustom flag and the same trimmed name. If nothing matches,
            // the offset equals the item count and SelectedItem becomes null.
            foreach ( ContactInfo info in items )
            {
                if(contact.IsCustom == info.IsCustom)
                {
                    var result = string.Compare(contact.LDAPUserName.Trim(), info.LDAPUserName.Trim());
                    if (result == 0)
                    {
                        itemContact = info;
                        break;
                    }                    
                }
                localContactsOffset++;
            }

            localContactsListBox.SelectedItem = itemContact;
            double localSelectedContactHeight = 0;
            // Row height comes from the first frequent-contact row when that expander is open and
            // has items, otherwise 65. With offset 0, no rows are added.
            if ( localContactsOffset > 0 )
            {
                if ( localFreqContactsListBox.Items.Count > 0 && lfcExpander.IsExpanded )
                {
                    ListBoxItem lcItem = localFreqContactsListBox.ItemContainerGenerator.ContainerFromItem( localFreqContactsListBox.Items[0] ) as ListBoxItem;
                    localSelectedContactHeight = lcItem.ActualHeight;
                }
                else
                {
                    localSelectedContactHeight = 65;// 第一个索引label的高度，第二个item的高度。
                }
            }


            localContactsScrollerViewHeight += localContactsOffset * localSelectedContactHeight;


            // Example: expander height 200, offset 3, row height 60 gives 200 + 35 + 180 = 415.
            double destOffsetValue = lfcExpanderHeight + localContactsScrollerViewHeight;
            if( destOffsetValue != localContactsScrollViewer.VerticalOffset )
                localContactsScrollViewer.ScrollToVerticalOffset( destOffsetValue );
        }

        private void addLocalContactButton_Click( object sender , RoutedEventArgs e )
        {
            LogManager.Debug( "LDAPView::addLocalContactButton_Click enter." );
            WPFWindow win = ViewUtils.WPFWindow();
            this.Visibility = Visibility.Visible;

            // A new custom contact with a dial count of 0 is handed to the add-contact view, with
            // null as the second argument.
            ContactInfo contactInfo = new ContactInfo();
            contactInfo.LocalDialCount = 0;
            contactInfo.IsCustom = true;
            win.siderBar.MainPanel.addContactView.animatedShow(contactInfo, null);
            LogManager.Debug( "LDAPView::addLocalContactButton_Click exit." );
        }
        
        private void lfcDockPanel_MouseDown( object sender , MouseButtonEventArgs e )
        {
            LogManager.Debug( "LDAPView::lfcDockPanel_MouseDown enter." );
            DockPanel dp = sender as DockPanel;
            // Passing the matching list box matters: detail_Click resolves the row only through
            // that list's item container.
            detail_Click( dp , localFreqContactsListBox );
            LogManager.Debug( "LDAPView::lfcDockPanel_MouseDown exit." );
        }

        private void lcDockPanel_MouseDown( object sender , MouseButtonEventArgs e )
        {
            LogManager.Debug( "LDAPView::lcDockPanel_MouseDown enter." );
            DockPanel dp = sender as DockPanel;
            detail_Click( dp , localContactsListBox );
            LogManager.Debug( "LDAPView::lcDockPanel_MouseDown exit." );
        }

        private void searchDockPanel_MouseDown( object sender , MouseButtonEventArgs e )
        {
            LogManager.Debug( "LDAPView::searchDockPanel_MouseDown enter." );
            DockPanel dp = sender as DockPanel;
            detail_Click( dp , searchContactsListBox );
            LogManager.Debug( "LDAPView::searchDockPanel_MouseDown exit." );
        }

        private void executePendingAnimations()
        {
            pendingAnimations.Clear();
        }

        /// <summary>
        /// The setter acts only on a real change. Changing to false empties pendingAnimations
        /// through executePendingAnimations.
        /// </summary>
        public bool IsAnimating
        {
            set
            {
                if( isAnimating != value )
                {
                    isAnimating = value;
                    if( !isAnimating )
                    {
                        executePendingAnimations();
                    }
                }
            }
            get { return isAnimating; }
        }

        //低频联系人的播出按钮事件
        private void lfcCallBtn_Click( object sender, RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            CallBtn_Click( sender as FrameworkElement, localFreqContactsListBox );
            LogManager.DebugMethodExit();
        }

        //低频联系人的发送按钮事件
        private void lfcChatBtn_Click( object sender , RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            ChatBtn_Click( sender as FrameworkElement , localFreqContactsListBox );
            LogManager.DebugMethodExit();
        }
        //低频联系人的详情按钮事件
        private void lfcDetailBtn_Click( object sender, RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            detail_Click( sender as FrameworkElement, localFreqContactsListBox );
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// A left click on the row border opens details, just like the detail button.
        /// </summary>
        private void lfcBd_MouseLeftButtonUp( object sender , MouseButtonEventArgs e )
        {
            LogManager.DebugMethodEnter();
            detail_Click( sender as FrameworkElement , localFreqContactsListBox );
            LogManager.DebugMethodExit();
        }

        //本地联系人的播出按钮事件
        private void lcCallBtn_Click( object sender , RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            CallBtn_Click( sender as FrameworkElement , localContactsListBox );
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Any scroll of the local contacts list closes the device popup of popupOpenedContact, if
        /// one is set.
        /// </summary>
        private void localContactsScrollViewer_ScrollChanged( object sender, ScrollChangedEventArgs e )
        {
            if(popupOpenedContact != null)
            {
                popupOpenedContact.IsDevicesPopupOpen = false;
            }
        }
        
        //本地联系人的发送按钮事件
        private void lcChatBtn_Click( object sender, RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            ChatBtn_Click( sender as FrameworkElement , localContactsListBox );
            LogManager.DebugMethodExit();
        }

        //本地联系人详情按钮事件
        private void lcDetailBtn_Click( object sender , RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            detail_Click( sender as FrameworkElement , localContactsListBox );
            LogManager.DebugMethodExit();
        }

        private void lcBd_MouseLeftButtonUp( object sender , MouseButtonEventArgs e )
        {
            LogManager.DebugMethodEnter();
            detail_Click( sender as FrameworkElement , localContactsListBox );
            LogManager.DebugMethodExit();
        }

        //搜索联系人的播出按钮事件
        private void sclCallBtn_Click( object sender , RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            // Search-list actions use the same shared helpers as the local lists, with
            // searchContactsListBox for resolving the row.
            CallBtn_Click( sender as FrameworkElement , searchContactsListBox );
            LogManager.DebugMethodExit();
        }

        //搜索联系人的发送按钮事件
        private void sclChatBtn_Click( object sender , RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            ChatBtn_Click( sender as FrameworkElement , searchContactsListBox );
            LogManager.DebugMethodExit();
        }
        //搜索联系人的详情按钮事件
        private void sclDetailBtn_Click( object sender , RoutedEventArgs e )
        {
            LogManager.DebugMethodEnter();
            detail_Click( sender as FrameworkElement , searchContactsListBox );
            LogManager.DebugMethodExit();
        }

        private void sclBd_MouseLeftButtonUp( object sender , MouseButtonEventArgs e )
        {
            LogManager.DebugMethodEnter();
            detail_Click( sender as FrameworkElement , searchContactsListBox );
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// 联系人列表播出按钮点击事件执行过程。
        /// </summary>
        /// <param name="fe"></param>
        /// <param name="listBox"></param>
        private void CallBtn_Click( FrameworkElement fe, ListBox listBox )
        {
            // Resolves the clicked row to its ContactInfo, as detail_Click does.
            object ctxt = fe.DataContext;
            ListBoxItem item = listBox.ItemContainerGenerator.ContainerFromItem(ctxt) as ListBoxItem;
            var contactInfo = item.DataContext as ContactInfo;

            // Custom contacts, and directory contacts whose XMPP id is null, empty or the text
            // "(null)" in any case, are dialled from the data already held. Other directory
            // contacts are refreshed first.
            if (contactInfo.IsCustom ||
                string.IsNullOrEmpty(contactInfo.LDAPXmppJid) ||
                "(null)".Equals(contactInfo.LDAPXmppJid.ToLower().Trim()))
            {
                // When ShouldMakeCallDirectely is false, the detail view opens instead of a call.
                if (contactInfo.ShouldMakeCallDirectely())
                {
                    // A single device is dialled with its full set of addresses and the user's
                    // call type and recall choice. With several devices, a SIP call goes to
                    // DialSIPUri.
                    if (contactInfo.DevicesCount == 1)
                    {
                        CallType callType = ViewUtils.GetCallType();
                        bool needRecall = ViewUtils.GetIfNeedRecall();
                        RealPresenceDesktop.Model.PlaceCallHelper.AddressInfos addressInfos = new RealPresenceDesktop.Model.PlaceCallHelper.AddressInfos(contactInfo.Devices[0].E164Ext, contactInfo.Devices[0].H323Alias, contactInfo.Devices[0].H323URL, contactInfo.Devices[0].SIPURI, contactInfo.Devices[0].IPAddress);
                        ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, addressInfos, contactInfo.LDAPUserName, needRecall);
                    }
                    else
                    {
                        ModuleContext.Instance.PlaceCallAssistant.PlaceCall(CallType.SIP, contactInfo.DialSIPUri, contactInfo.LDAPUserName);
                    }
                    // The dial count goes up after either kind of call.
                    vm.IncreaseLocalDialCount(contactInfo);
                }
                else
                {
                    detail_Click(fe,listBox);
                }
            }
            else
            {
                // The refresh shows the update overlay. The call itself continues in
                // vm_UpdateContactInfoFinished once the view model reports that the update has
                // finished.
                vm.UpdateContactInfo(contactInfo);
                UpdateCallAddressGrid.Visibility = Visibility.Visible;
            }
        }

        //更新播出地址完成事件
        private void vm_UpdateContactInfoFinished(object sender, EventArgs e)
        {
            // Hides the overlay and reloads both local lists. It then applies the same dialling
            // choice as CallBtn_Click to vm.ToCallContact, not to the clicked row.
            UpdateCallAddressGrid.Visibility = Visibility.Hidden;
            //刷新（本地联系人列表、最近联系人列表）
            vm.QueryLocalContacts();
            vm.QueryLocalFrequentContacts();
            //播出联系人
            if (vm.ToCallContact.ShouldMakeCallDirectely())
            {
                if (vm.ToCallContact.DevicesCount == 1)
                {
                    CallType callType = ViewUtils.GetCallType();
                    bool needRecall = ViewUtils.GetIfNeedRecall();
                    RealPresenceDesktop.Model.PlaceCallHelper.AddressInfos addressInfos = new RealPresenceDesktop.Model.PlaceCallHelper.AddressInfos(vm.ToCallContact.Devices[0].E164Ext, vm.ToCallContact.Devices[0].H323Alias, vm.ToCallContact.Devices[0].H323URL, vm.ToCallContact.Devices[0].SIPURI, vm.ToCallContact.Devices[0].IPAddress);
                    ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, addressInfos, vm.ToCallContact.LDAPUserName, needRecall);
                }
                else
                {
                    ModuleContext.Instance.PlaceCallAssistant.PlaceCall(CallType.SIP, vm.ToCallContact.DialSIPUri, vm.ToCallContact.LDAPUserName);
                }
                vm.IncreaseLocalDialCount(vm.ToCallContact);
            }
            else
            {
                // If the refreshed contact still cannot be dialled directly, its details open,
                // with this view as the sender.
                onDetailButtonClicked(this, new ContactsDetailInfoArgs(vm.ToCallContact));
            }
        }
        
        
        /// <summary>
        /// 联系人列表聊天按钮点击事件执行过程。
        /// </summary>
        /// <param name="fe"></param>
        /// <param name="listBox"></param>
        private void ChatBtn_Click( FrameworkElement fe, ListBox listBox )
        {
            //将Dailpadview切换到chatInputView
            object ctxt = fe.DataContext;
            // Resolves the row's contact, then switches the main panel to chat as if its chat
            // button had been pressed.
            ListBoxItem item = listBox.ItemContainerGenerator.ContainerFromItem(ctxt) as ListBoxItem;
            var contactInfo = item.DataContext as ContactInfo;

            WPFWindow win = ViewUtils.WPFWindow();
            DialPadView mainPanel = win.siderBar.MainPanel;
            mainPanel.button_Clicked( mainPanel._chatBtn , new RoutedEventArgs() );
            // This view hides, and the chat input records LdapView as the view it was opened from.
            this.Visibility = Visibility.Hidden;
            mainPanel.chatInputView.animatedShow();
            mainPanel.chatInputView.FromView = OriginalView.LdapView; 

            // The contact's unread count is reset and its history loaded before the current chat
            // partner is set.
            mainPanel.chatInputView.ResetGroupUnReadMsgCount(contactInfo.LDAPUserName);
            mainPanel.chatInputView.QueryChatHistory(contactInfo);
            mainPanel.chatInputView.SetCurrChatorToChatManager();
            // The message container is emptied before rendering, so the new conversation starts
            // from an empty container.
            mainPanel.chatInputView.ClearMessageContainer();
            mainPanel.chatInputView.RenderMessages();
            // Moves focus to the chat input and marks the chat button active.
            mainPanel.ViewModel.Chat_Focus = true;
            mainPanel.activeBtn = mainPanel._chatBtn; 
        }
        
        public void favoritesButton_Click(object sender, RoutedEventArgs e)
        {
            // Favorites and organization act as a pair where one is always checked. Clicking the
            // checked button again re-checks it.
            var isChecked = favoritesButton.IsChecked;
            if (isChecked == true)
            {
                organizationButton.IsChecked = false;
                favoritesGrid.Visibility = Visibility.Visible;
                organizationScrollViewer.Visibility = Visibility.Hidden;
                // The add-contact button is shown on the favorites tab and hidden on the
                // organization tab.
                vm.AddLocalContactBtnVisibility = Visibility.Visible;
            }
            else
            {
                favoritesButton.IsChecked = true;
            }
        }

        private void organizationButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of favoritesButton_Click for the organization tab.
            var isChecked = organizationButton.IsChecked;
            if (isChecked == true)
            {
                favoritesButton.IsChecked = false;
                favoritesGrid.Visibility = Visibility.Hidden;
                organizationScrollViewer.Visibility = Visibility.Visible;
                vm.AddLocalContactBtnVisibility = Visibility.Hidden;
            }
            else
            {
                organizationButton.IsChecked = true;
            }
        }
        
        private void localContactsScrollViewer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The add-contact button follows the local list's visibility. Tab switches and user or
            // configuration changes also set it, so the last writer wins.
            if (localContactsScrollViewer.IsVisible)
            {
                vm.AddLocalContactBtnVisibility = Visibility.Visible;
            }
            else
            {
                vm.AddLocalContactBtnVisibility = Visibility.Hidden;
            }
        }

        private void updateAddressProgressBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the Visibility property rather than IsVisible.
            if(updateAddressProgressBar.Visibility == Visibility.Visible)
            {
                // Spins the image around its center, 0 to 360 degrees every 500 ms, repeating
                // until it is hidden.
                RotateTransform rotateTransform = new RotateTransform();
                updateAddressProgressBar.RenderTransform = rotateTransform;

                //initialise the rotate anchor pt to the centre of the image control
                updateAddressProgressBar.RenderTransformOrigin = new Point(0.5, 0.5);

                double seconds = 500;

                RPDDoubleAnimation doubleAnimation = new RPDDoubleAnimation();
                doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(seconds));
                doubleAnimation.From = 0;
                doubleAnimation.To = 360;
                doubleAnimation.RepeatBehavior = RepeatBehavior.Forever; //loop continuously until stopped

                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
            }
            else
            {
                RotateTransform rotateTransform = updateAddressProgressBar.RenderTransform as RotateTransform;
                if(rotateTransform != null)
                {
                    // Passing null to BeginAnimation removes the rotation animation when the image
                    // is no longer visible.
                    rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
                }
            }
        }

#endregion
    }
}
