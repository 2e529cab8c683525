/*
 * Code-behind for a WPF control that shows one contact's details and lets the user call, chat,
 * edit, add to local contacts or delete that contact. Each time a contact is shown, DoDataBinding
 * builds a fresh ContactsDetailViewModel as the DataContext, and every handler reads that model
 * back to do its work. Navigation to sibling views goes through the main window's dial pad,
 * reached via win.siderBar.MainPanel. Deleting takes two steps: DeleteButton_Click shows a
 * confirmation grid, and then OkButton_Click deletes or CancelButton_Click hides the grid. While
 * the grid is up for a custom contact, both the dial pad's IsPPCIPConnecting flag and the model's
 * IsCustom flag are flipped, and both buttons flip them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.XMPP;
using ModuleContextNS = RealPresenceDesktop.ModuleContext;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// ContactsDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactsDetailView : UserControl
    {
        /// <summary>
        /// The contact currently displayed. The constructor binds null, and most handlers
        /// dereference this field without a null check, so they rely on a contact having been bound
        /// first.
        /// </summary>
        private ContactInfo contact = null;
        /// <summary>
        /// Holds IsCustom of the last non-null contact bound. Binding null leaves the previous
        /// value in place.
        /// </summary>
        private bool m_bIsCustom = false;

        /// <summary>
        /// Binds the clicked contact, shows this view in place of the LDAP list, and fades its
        /// opacity from 0.3 to 1 over 500 ms.
        /// </summary>
        public void contactDetailButtonClicked(object sender, ContactsDetailInfoArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::contactDetailButtonClicked enter");

            DoDataBinding(e.Contact);

            this.Visibility = Visibility.Visible;
            win.siderBar.MainPanel.ldapView.Visibility = Visibility.Collapsed;

            Storyboard storyboard = new Storyboard();
            double delayTime = 500;
            DoubleAnimation animation = new DoubleAnimation();
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            animation.From = 0.3;
            animation.To = 1;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(delayTime));
            storyboard.Children.Add(animation);
            // The storyboard is local, so no reference to it is kept once the fade starts.
            storyboard.Begin(this, true);

            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::contactDetailButtonClicked exit");

        }

        /// <summary>
        /// Field initializers run before the constructor body, so the main window is already cached
        /// when the handlers below use it.
        /// </summary>
        private WPFWindow win = ViewUtils.WPFWindow();
        public ContactsDetailView()
        {
            InitializeComponent();
            inviteButton.Content = StringUtils.GetString("RPD_CONTACT_ITEM_TOOLTIP");
            editButton.Content = StringUtils.GetString("RPD_CONTACT_EDIT_PRE");
            // The delete button and the confirmation OK button share one label.
            deleteButton.Content = okButton.Content = StringUtils.GetString("RPD_CONTACT_DELETE");
            cancelButton.Content = StringUtils.GetString("RPD_CONTACTDETAIL_CANCELBUTTONCONTENT");

            // Binding null gives the view a view model as DataContext before any contact is
            // chosen.
            DoDataBinding(null);

            // When the LDAP user changes while this view is visible, OnLdapUserChanged returns to
            // the list.
            ModuleContext.Instance.LDAPManager.LdapUserChanged += new EventHandler(OnLdapUserChanged);

        }

        /// <summary>
        /// Replaces the DataContext with a new view model for ci. Its UpdateCallAddressFinished
        /// event hides the address-update grid that MakeCall shows.
        /// </summary>
        private void DoDataBinding(ContactInfo ci)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::DoDataBinding enter");

            contact = ci;
            if (ci != null)
                m_bIsCustom = ci.IsCustom;

            ContactsDetailViewModel viewmodel = new ContactsDetailViewModel(contact);
            this.DataContext = viewmodel;
            viewmodel.UpdateCallAddressFinished -= vm_UpdateCallAddressFinished;
            viewmodel.UpdateCallAddressFinished += vm_UpdateCallAddressFinished;

            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::DoDataBinding exit");
        }

        /// <summary>
        /// The setter only replaces the field. It does not rebuild the DataContext or update
        /// m_bIsCustom, so the view model keeps the contact it was built with.
        /// </summary>
        public ContactInfo Contact
        {
            get { return contact; }
            set { contact = value; }
        }

        private void OnLdapUserChanged(object sender, EventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
                NavBackBtn_Click(null,null);
        }

        private void NavBackBtn_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::NavBackBtn_Click enter");
         
            ContactsDetailViewModel vm = this.DataContext as ContactsDetailViewModel;
            // Restores the contact's state in the view model before the LDAP list is shown again.
            vm.resumeContact();

            DialPadView dpv = win.siderBar.MainPanel;
            dpv.setVisiblePanel(dpv.ldapView);

            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::NavBackBtn_Click exit");
        }

        private void EditableButton_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::EditableButton_Click enter");

            DialPadView dpv = win.siderBar.MainPanel;
            // -1 goes to the edit view for the contact as a whole. AddDeviceButton_Click passes
            // -2, and EditDeviceInfoButton_Click passes a device position of 0 or more.
            dpv.editContactView.animatedShow(this, contact, -1);

            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::EditableButton_Click exit");
        }

        private void AddToLocalButton_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::AddToLocalButton_Click enter.");

            // Get current view model.
            ContactsDetailViewModel vm = this.DataContext as ContactsDetailViewModel;
            // Marks the contact as local in the model, then adds it as an XMPP buddy.
            vm.SetLocalContact(contact);
            vm.AddBuddy(contact);

            // Back to the upper view.
            DialPadView dpv = win.siderBar.MainPanel;
            dpv.setVisiblePanel(dpv.ldapView);
            // Setting IsChecked in code does not raise Click, so the favorites handler is called
            // directly to switch the list from the organization tab.
            if (dpv.ldapView.organizationButton.IsChecked == true)
            {
                dpv.ldapView.favoritesButton.IsChecked = true;
                dpv.ldapView.favoritesButton_Click(dpv.ldapView.favoritesButton, new RoutedEventArgs());
            }

            // Update local view and scroll to the local contact.
            dpv.ldapView.updateAndScrollToLocalContact(contact);

            // Update org view
            dpv.ldapView.updateOrgnizationViewByContact(contact);

            RealPresenceDesktop.Utilities.LogManager.Debug("LDAPView::AddToLocalButton_Click exit.");
        }

        /// <summary>
        /// Does the same as AddToLocalButton_Click, but skips SetLocalContact and the organization
        /// view update, and null-checks the model.
        /// </summary>
        private void InviteAgainButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.DebugMethodEnter();

            ContactsDetailViewModel vm = this.DataContext as ContactsDetailViewModel;

            if (vm != null)
            {
                vm.AddBuddy(contact);
            }

            // Back to the upper view.
            DialPadView dialPad = win.siderBar.MainPanel;
            dialPad.setVisiblePanel(dialPad.ldapView);
            if (dialPad.ldapView.organizationButton.IsChecked == true)
            {
                dialPad.ldapView.favoritesButton.IsChecked = true;
                dialPad.ldapView.favoritesButton_Click(dialPad.ldapView.favoritesButton, new RoutedEventArgs());
            }
            dialPad.ldapView.updateAndScrollToLocalContact(contact);

            LogManager.DebugMethodExit();
        }

        private void EditDeviceInfoButton_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::EditDeviceInfoButton_Click enter");

            Button currButton = sender as Button;
            DeviceInfo currDevInfo = currButton.DataContext as DeviceInfo;

            // Finds the clicked device's position in contact.Devices. With devices A, B and C and
            // B clicked, index stops at 1. If nothing matches, the loop ends with index at the
            // last position, or at -1 for an empty list.
            int index = -1;
            foreach (DeviceInfo info in contact.Devices)
            {
                index++;
                if (info.Equal(currDevInfo))
                    break;
            }

            DialPadView dpv = win.siderBar.MainPanel;
            dpv.editContactView.animatedShow(this, contact, index);


            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::EditDeviceInfoButton_Click exit");
        }

        private void AddDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::AddDeviceButton_Click enter");

            DialPadView dpv = win.siderBar.MainPanel;
            dpv.editContactView.animatedShow(this, contact, -2);

            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::AddDeviceButton_Click exit");
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::DeleteButton_Click enter");

            // Builds the confirmation text from the contact's LDAP name. A frequent contact gets a
            // different prompt.
            String info = String.Format(
                StringUtils.GetString("RPD_CONTACTDETAIL_DELETECONTACTPROMPT"),
                contact.LDAPUserName);
            if (contact.IsFrequent)
                info = String.Format(
                StringUtils.GetString("RPD_CONTACTDETAIL_DELETEFREQUENTCONTACTPROMPT"),
                contact.LDAPUserName);

            ContactsDetailViewModel vm = this.DataContext as ContactsDetailViewModel;
            vm.DeletePromption = info;
            vm.DeleteGridVisibility = Visibility.Visible;

            // While the prompt is open for a custom contact, IsPPCIPConnecting is set and the
            // model's IsCustom is cleared. OK and Cancel both reverse this.
            if (m_bIsCustom)
            {
                ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IsPPCIPConnecting = true;
                vm.IsCustom = false;
            }
            
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::DeleteButton_Click exit");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::OkButton_Click enter");

            ContactsDetailViewModel vm = this.DataContext as ContactsDetailViewModel;

            if (m_bIsCustom)
            {
                ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IsPPCIPConnecting = false;
                vm.IsCustom = true;
            }

            // remove presence observer
            IXMPPManager xmppMgr = ModuleContextNS.Instance.XMPPManager;
            // Both keys use the lower-cased JID, for example "XMPPRosterPresenceEvent_user@host".
            // With no JID both keys are null and no cache entry is removed.
            string presenceKey = contact.LDAPXmppJid == null ? null : "XMPPRosterPresenceEvent_" + contact.LDAPXmppJid.ToLower();
            string buddyKey    = contact.LDAPXmppJid == null ? null : "XMPPBuddyLoadedEvent_" + contact.LDAPXmppJid.ToLower();

            // Matching presence keys are collected first and removed in a second loop, so the
            // cache is not changed while its Keys are being enumerated. Any key that starts with
            // the prefix counts as a match.
            List<String> availableKeys = new List<String>();
            foreach (String k in xmppMgr.LdapObserveEventCache.Keys)
            {
                if (presenceKey != null && k.StartsWith(presenceKey))
                {
                    availableKeys.Add(k);
                }
            }

            foreach (String k in availableKeys)
            {
                xmppMgr.LdapObserveEventCache.Remove(k);
            }

            // The buddy-loaded key is removed only on an exact match.
            if (buddyKey != null && xmppMgr.LdapObserveEventCache.Contains(buddyKey))
            {
                xmppMgr.LdapObserveEventCache.Remove(buddyKey);
            }

            // do delete action
            vm.DeGenerationContact();
            // Frequent contacts keep their XMPP buddy, and a contact without a chat ID has none.
            // Only other contacts are removed from the roster.
            if (!contact.IsFrequent && contact.LDAPXmppJid != null)
                vm.RemoveBuddy(contact);
            // Hides the confirmation grid once the delete calls return.
            vm.DeleteGridVisibility = Visibility.Hidden;

            // navigate back
            DialPadView dialPadView = win.siderBar.MainPanel;
            // Local and frequent lists are refreshed, and the organization view is updated, before
            // the LDAP panel is shown again, so the deleted contact is no longer listed.
            dialPadView.ldapView.updateLocalContacts();
            dialPadView.ldapView.updateLocalFrequentContacts();
            // update org view
            dialPadView.ldapView.updateOrgnizationViewByContact(contact);
            dialPadView.setVisiblePanel(dialPadView.ldapView);


            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::OkButton_Click exit");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::CancelButton_Click enter");

            ContactsDetailViewModel vm = this.DataContext as ContactsDetailViewModel;
            // Closes the prompt without deleting and restores the custom-contact flags that
            // DeleteButton_Click changed.
            vm.DeleteGridVisibility = Visibility.Hidden;

            if (m_bIsCustom)
            {
                ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IsPPCIPConnecting = false;
                vm.IsCustom = true;
            }

            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::CancelButton_Click exit");
        }

        private void MakeCall(object sender, RoutedEventArgs e)
        {
            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::MakeCall enter");

            DeviceInfo device = (sender as Button).DataContext as DeviceInfo;
            ContactsDetailViewModel vm = this.DataContext as ContactsDetailViewModel;

            // A custom contact, or one with no usable JID (empty, or "(null)" in any case after
            // trimming), is dialed directly from the device. Any other contact is dialed through
            // its LDAP info, and the update grid stays visible until vm_UpdateCallAddressFinished
            // hides it.
            if (contact.IsCustom || string.IsNullOrEmpty(contact.LDAPXmppJid) || "(null)".Equals(contact.LDAPXmppJid.ToLower().Trim()))
            {
                LogManager.Debug("Will make call directly, contact xmpp jid is : " + contact.LDAPXmppJid);
                vm.MakeCallDirectly(device);
            }
            else
            {
                vm.MakeCallByLdapInfo(device);
                UpdateCallAdrressGrid.Visibility = System.Windows.Visibility.Visible;
            }

            RealPresenceDesktop.Utilities.LogManager.Debug("ContactsDetailView::MakeCall exit");
        }
        /// <summary>
        /// Switches the dial pad to its chat tab through the tab's own click handler, then hides
        /// this view and shows the chat input view. FromView is set to ContactDetailView there. The
        /// contact's unread count is reset and its history queried before the message container is
        /// cleared and re-rendered, and finally focus and the active tab are set.
        /// </summary>
        private void chatButton_Click(object sender, RoutedEventArgs e)
        {
            // It's miserable that all xaml event clicked handler of each button should also put there every time when original view want to navigate to 'chatInputView'
            // So we should find a way to reconstruct all these sort of event handler, because the apperance of this UI modification I guess .. )
            WPFWindow win = ViewUtils.WPFWindow();
            DialPadView dialPad = win.siderBar.MainPanel;
            dialPad.button_Clicked(dialPad._chatBtn, new RoutedEventArgs());
            this.Visibility = Visibility.Hidden;
            dialPad.chatInputView.animatedShow();
            dialPad.chatInputView.FromView = OriginalView.ContactDetailView;
            dialPad.chatInputView.ResetGroupUnReadMsgCount(contact.LDAPUserName);
            dialPad.chatInputView.QueryChatHistory(contact);
            dialPad.chatInputView.SetCurrChatorToChatManager();
            dialPad.chatInputView.ClearMessageContainer();
            dialPad.chatInputView.RenderMessages();
            dialPad.ViewModel.Chat_Focus = true;
            dialPad.activeBtn = dialPad._chatBtn;
        }

        private void sendButton_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Passes null event args, which chatButton_Click does not read.
            chatButton_Click(sender,null);    
        }

        private void updateAddressProgressBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On becoming visible, a new RotateTransform centred on the control spins it from 0 to
            // 360 degrees every 500 ms without end. Each time it shows again, a new transform
            // replaces the old one.
            if (updateAddressProgressBar.Visibility == Visibility.Visible)
            {
                RotateTransform transform = new RotateTransform();
                updateAddressProgressBar.RenderTransform = transform;
                updateAddressProgressBar.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                double delayTime = 500;
                RPDDoubleAnimation animation = new RPDDoubleAnimation();
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(delayTime));
                animation.From = 0;
                animation.To = 360;
                animation.RepeatBehavior = RepeatBehavior.Forever;
                transform.BeginAnimation(RotateTransform.AngleProperty, animation);
            }
            else
            {
                // Calling BeginAnimation with null removes the running rotation from the current
                // transform.
                RotateTransform rotate = updateAddressProgressBar.RenderTransform as RotateTransform;
                if (rotate != null)
                {
                    rotate.BeginAnimation(RotateTransform.AngleProperty, null);
                }
            }
        }

        /// <summary>
        /// Raised by the current view model when the call-address update ends. It hides the grid
        /// that MakeCall showed.
        /// </summary>
        private void vm_UpdateCallAddressFinished(object sender, EventArgs e)
        {
            UpdateCallAdrressGrid.Visibility = Visibility.Hidden;
        }
    }
}
