/*
 * Lets the user edit a contact's details or one of its devices, fading in over the panel it was
 * opened from and later returning there, to the contact detail panel or to the LDAP view.
 * animatedShow records the return panel, gives the control a fresh EditContactViewModel as
 * DataContext and only then shows itself; every handler afterwards reads that view model and the
 * two panel fields to decide what to save and where to go. The OK handler checks the IP or e-mail
 * text, saves through the view model and turns a rejected field red, keeping its old brush so Back
 * or a later successful save can restore it. The delete buttons switch confirmation grids on the
 * view model, and a change of LDAP user while the control is visible drops the edits and returns
 * to the LDAP view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using System;

namespace RealPresenceDesktop.View
{
    public partial class EditContactView : UserControl
    {
        /// <summary>
        /// Contact handed to animatedShow; it supplies the delete prompts and the device list
        /// searched by EditDeviceButton_Click, and is passed back to the add-contact view.
        /// </summary>
        private RealPresenceDesktop.Model.LDAP.ContactInfo contact;
        /// <summary>
        /// Copied into the view model's DeviceIndex: -2 when AddDeviceButton_Click shows the
        /// control, otherwise the position found by EditDeviceButton_Click or whatever the caller
        /// passed.
        /// </summary>
        private int deviceIndex;
        /// <summary>
        /// Foreground of each text box saved just before it is turned red; each stays null until
        /// its field first fails, and a non-null value is restored on Back or after a successful
        /// save.
        /// </summary>
        private Brush deviceNameOldBrush;
        private Brush emailOldBrush;
        private Brush ipOldBrush;
        /// <summary>
        /// Main window taken once at construction and used to reach the side bar's main panel for
        /// navigation.
        /// </summary>
        private WPFWindow wpfWin = ViewUtils.WPFWindow();
        /// <summary>
        /// Return panel that was in effect before the latest animatedShow; Back moves it into
        /// origianlPanel and clears it, giving one level of nesting.
        /// </summary>
        private UIElement backOriginalPanel;
        /// <summary>
        /// Panel hidden by animatedShow and shown again on Back; it is this control itself when a
        /// device is added or edited from here.
        /// </summary>
        private UIElement origianlPanel;
        public EditContactView()
        {
            this.InitializeComponent();
            deleteContactOkButton.Content = StringUtils.GetString("RPD_CONTACT_DELETE");
            // The chained assignment gives both cancel buttons the same caption.
            deleteDeviceCancelButton.Content = deleteContactCancelButton.Content = StringUtils.GetString("RPD_CONTACTDETAIL_CANCELBUTTONCONTENT");

            // Subscribed here, so OnLdapUserChanged runs for every LDAP user change while this
            // control exists.
            ModuleContext.Instance.LDAPManager.LdapUserChanged += new EventHandler(OnLdapUserChanged);
        }
        
        //区域显示动画效果
        public void animatedShow(UIElement orgPanel, RealPresenceDesktop.Model.LDAP.ContactInfo ci, int devIndex)
        {
            LogManager.Debug("EditContactView::animatedShow enter");
            this.contact = ci;
            this.deviceIndex = devIndex;
            // Runs before the visibility changes below, as DoDataBinding's note requires.
            DoDataBinding();
            WPFWindow win = ViewUtils.WPFWindow();
            // Shifts the current return panel back one level. Example: opened from the detail
            // panel, then Add Device gives backOriginalPanel = detail panel and origianlPanel =
            // this control.
            this.backOriginalPanel = this.origianlPanel;
            this.origianlPanel = orgPanel;
            // When orgPanel is this control, the next line makes it visible again, so the control
            // stays on screen and only its data changes.
            this.origianlPanel.Visibility = Visibility.Hidden;
            this.Visibility = Visibility.Visible;
            double time = 500; //animation move time

            //区域显示动画
            Storyboard storyboard = new Storyboard();

            // Fades opacity from 0.3 to 1 over the 500 ms above.
            DoubleAnimation flyInAnimation = new DoubleAnimation();
            Storyboard.SetTarget(flyInAnimation, this);
            Storyboard.SetTargetProperty(flyInAnimation, new PropertyPath("Opacity"));
            flyInAnimation.From = 0.3;
            flyInAnimation.To = 1;
            flyInAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(time));
            storyboard.Children.Add(flyInAnimation);

            storyboard.Begin(this, true);
            LogManager.Debug("EditContactView::animatedShow exit");
        }

        //set flag to show whether edit from callhistory or not.
        public void SetEditFlagFromCallHistory()
        {
            // DataContext is only set in DoDataBinding, so this must follow animatedShow; each
            // show builds a new view model, and that resets the flag.
            EditContactViewModel model = this.DataContext as EditContactViewModel;
            model.IsEditForCallHistory = true;
        }

        //Note: 必须在本类的visibility更改之前调用此方法
        private void DoDataBinding()
        {
            LogManager.Debug("EditContactView::DoDataBinding enter");
            // A new view model for each show, so no state from an earlier edit carries over.
            EditContactViewModel model = new EditContactViewModel(this.contact);
            this.DataContext = model;
            model.DeviceIndex = this.deviceIndex;//device index
            LogManager.Debug("EditContactView::DoDataBinding exit");
        }

        private void OnLdapUserChanged(object sender, EventArgs e)
        {
            // Acts only while the control is showing; when hidden, the next animatedShow rebuilds
            // the view model anyway.
            if (this.Visibility == Visibility.Visible)
            {
                EditContactViewModel model = this.DataContext as EditContactViewModel;
                // Same restore call Back makes, so the edits are dropped before the control
                // switches to the LDAP view.
                model.resumeContact();
                DialPadView view = wpfWin.siderBar.MainPanel;
                view.setVisiblePanel(view.ldapView);
            }
        }   

        /// <summary>
        /// back button
        /// </summary>
        private void NavBackBtn_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::NavBackBtn_Click enter");
            EditContactViewModel model = this.DataContext as EditContactViewModel;
            model.resumeContact();
            // Puts back the colours of fields that failed validation and hides any IP error left
            // by validateIpString.
            if (deviceNameOldBrush != null) deviceNameTextBox.Foreground = deviceNameOldBrush;
            if (emailOldBrush != null) emailTextBox.Foreground = emailOldBrush;
            if (ipOldBrush != null) ipTextBox.Foreground = ipOldBrush;
            if (ipErrorInfoTextBlock.Visibility == Visibility.Visible) ipErrorInfoTextBlock.Visibility = Visibility.Hidden;
            
            DialPadView view = wpfWin.siderBar.MainPanel;
            // A nested device add or edit returns to this same control: DeviceIndex goes to -1 and
            // no panel switch happens.
            if (this.origianlPanel == this)
                model.DeviceIndex = -1;
            else 
                view.setVisiblePanel(this.origianlPanel);

            // Restores the outer return panel. Continuing the example: the first Back sets
            // DeviceIndex to -1 and origianlPanel to the detail panel, and the second Back shows
            // the detail panel.
            if (backOriginalPanel != null)
            {
                this.origianlPanel = backOriginalPanel;
                backOriginalPanel = null;
            }
            LogManager.Debug("EditContactView::NavBackBtn_Click exit");
        }


        /// <summary>
        /// save edited msg
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::OkButton_Click(Dont Button) enter");
            EditContactViewModel model = this.DataContext as EditContactViewModel;
            bool mark = true;
            // mark is false when the control was opened from AddContactView; the edit then goes
            // back to that view.
            if (this.origianlPanel is AddContactView) mark = false;
            // Opened from AddContactView, or adding or editing a device, the IP text is checked;
            // otherwise only the e-mail text is.
            if (!mark || (model.IsAddDevice || model.IsEditDeviceInfo))
            {
                if (!validateIpString(ipTextBox.Text.Trim()))
                {
                    // The old brush is saved only while the field is not already red, so a second
                    // failure cannot store red as the colour to restore.
                    if (ipTextBox.Foreground != Brushes.Red)
                    {
                        ipOldBrush = ipTextBox.Foreground;
                        ipTextBox.Foreground = Brushes.Red;
                    }
                    ipTextBox.Focus();
                    return;
                }
            }
            else
            {
                if (!validateEmailString(emailTextBox.Text.Trim()))
                {
                    if (emailTextBox.Foreground != Brushes.Red)
                    {
                        emailOldBrush = emailTextBox.Foreground;
                        emailTextBox.Foreground = Brushes.Red;
                    }
                    emailTextBox.Focus();
                    return;
                }
            }
            
            // When the save fails, the device name field is marked red and focused.
            if (!model.saveEditedContact(mark))
            {
                LogManager.Debug("EditContactView::OkButton_Click(Done Button) exit");
                deviceNameTextBox.Focus();
                if (deviceNameTextBox.Foreground != Brushes.Red)
                {
                    deviceNameOldBrush = deviceNameTextBox.Foreground;
                    deviceNameTextBox.Foreground = Brushes.Red;
                }
            }
            else
            {
                // The edited contact goes back to the detail panel and the local and frequent
                // lists are reloaded; from AddContactView the contact is handed back to that view.
                if (mark)
                {
                    this.Visibility = Visibility.Hidden;
                    DialPadView view = wpfWin.siderBar.MainPanel;

                    ContactsDetailInfoArgs args = new ContactsDetailInfoArgs(model.Contact);
                    view.ldapContactsDetailView.contactDetailButtonClicked(sender, args);
                    view.ldapView.updateLocalContacts();
                    view.ldapView.updateLocalFrequentContacts();
                }
                else
                {
                    //跳入添加联系人界面
                    this.Visibility = Visibility.Hidden;
                    DialPadView view = wpfWin.siderBar.MainPanel;
                    view.addContactView.animatedShow(this.contact, null);
                }
                // On success the red fields and the IP error are cleared, in the same way as in
                // Back.
                if (deviceNameOldBrush != null) deviceNameTextBox.Foreground = deviceNameOldBrush;
                if (emailOldBrush != null) emailTextBox.Foreground = emailOldBrush;
                if (ipOldBrush != null) ipTextBox.Foreground = ipOldBrush;
                if (ipErrorInfoTextBlock.Visibility == Visibility.Visible) ipErrorInfoTextBlock.Visibility = Visibility.Hidden;
                LogManager.Debug("EditContactView::OkButton_Click(Done Button) exit");
            }
        }

        //delete contact button pressed
        private void DeleteContactButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::DeleteContactButton_Click enter");
            string dltMessage = string.Format(StringUtils.GetString("RPD_CONTACTDETAIL_DELETECONTACTPROMPT"),
                                               this.contact.LDAPUserName);
            // Frequent contacts get their own confirmation text; both prompts take the contact's
            // LDAP user name.
            if (this.contact.IsFrequent)
                dltMessage = string.Format(StringUtils.GetString("RPD_CONTACTDETAIL_DELETEFREQUENTCONTACTPROMPT"),
                                           this.contact.LDAPUserName);

            EditContactViewModel model = this.DataContext as EditContactViewModel;
            model.DeletePromption = dltMessage;
            // Contact editing is switched off while the confirmation grid shows; the cancel
            // handler switches it back on.
            model.IsEditContactInfo = false;
            model.DeleteContactGridVisibility = Visibility.Visible;
            LogManager.Debug("EditContactView::DeleteContactButton_Click exit");
        }

        //delete contact ok button pressed
        private void DeleteContactOkButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::DeleteContactOkButton_Click enter");
            EditContactViewModel model = this.DataContext as EditContactViewModel;
            // After the view model call the local and frequent lists are reloaded so they no
            // longer show the contact, then the LDAP view is shown.
            model.DeGenerationContact();
            model.DeleteContactGridVisibility = Visibility.Hidden;
            
            DialPadView view = wpfWin.siderBar.MainPanel;
            view.ldapView.updateLocalContacts();
            view.ldapView.updateLocalFrequentContacts();
            view.setVisiblePanel(view.ldapView);
            LogManager.Debug("EditContactView::DeleteContactOkButton_Click exit");
        }

        //delete contact cancel button pressed
        private void DeleteContactCancelButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::DeleteContactCancelButton_Click enter");
            EditContactViewModel model = this.DataContext as EditContactViewModel;
            model.DeleteContactGridVisibility = Visibility.Hidden;
            model.IsEditContactInfo = true;
            LogManager.Debug("EditContactView::DeleteContactCancelButton_Click exit");
        }

        //ask whether to delete the current device from device list
        private void DeleteDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::DeleteDeviceButton_Click enter");
            EditContactViewModel model = this.DataContext as EditContactViewModel;
            model.DeleteDeviceGridVisibility = Visibility.Visible;
            // Device editing is switched off while the device confirmation grid shows;
            // DeleteDeviceCancelButton_Click restores both settings.
            model.IsEditDeviceInfo = false;
            LogManager.Debug("EditContactView::DeleteDeviceButton_Click exit");
        }

        //delete the current device from device list
        private void DeleteDeviceOkButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::DeleteOkButton_Click enter");

            EditContactViewModel model = this.DataContext as EditContactViewModel;
            //is it add contact or edit contact?
            bool mark = true;
            // Same test as in OkButton_Click: it decides between returning to the detail panel and
            // returning to the add-contact view.
            if (this.origianlPanel is AddContactView) mark = false;
            if (model != null)
            {
                model.deleteDevice(mark);
            }

            DialPadView view = wpfWin.siderBar.MainPanel;
            // Lists are reloaded before the detail panel is rebuilt from model.Contact, so both
            // show the device list after the removal.
            if (mark)
            {
                this.Visibility = Visibility.Hidden;
                view.ldapView.updateLocalContacts();
                view.ldapView.updateLocalFrequentContacts();
                ContactsDetailInfoArgs args = new ContactsDetailInfoArgs(model.Contact);
                view.ldapContactsDetailView.contactDetailButtonClicked(sender, args);
            }
            else
            {
                this.Visibility = Visibility.Hidden;
                view.addContactView.animatedShow(this.contact, null);
            }
            LogManager.Debug("EditContactView::DeleteOkButton_Click exit");
        }

        //cancel to delete the current device from device list
        private void DeleteDeviceCancelButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("EditContactView::DeleteCancelButton_Click enter");
            EditContactViewModel model = this.DataContext as EditContactViewModel;
            model.DeleteDeviceGridVisibility = Visibility.Hidden;
            model.IsEditDeviceInfo = true;
            LogManager.Debug("EditContactView::DeleteCancelButton_Click exit");
        }

        

        #region -------key react-----

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter moves focus to the next control in tab order, and marking the event handled
            // stops it going any further as a key press.
            if (e.Key == Key.Return)
            {
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        #endregion

        private bool validateEmailString(string m_strEmail)
        {
            // An empty address is accepted.
            if (string.IsNullOrEmpty(m_strEmail))
            {
                return true;
            }
            else
            {
                Regex regex = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
                if (regex.IsMatch(m_strEmail))
                    return true;
                else
                    return false;
            }
        }

        private bool validateIpString(string m_strIp)
        {
             // Empty input is accepted; every rejection below also puts a message in
             // ipErrorInfoTextBlock and shows it.
             if (string.IsNullOrEmpty(m_strIp))
            {
                return true;
            }
            else
            {
                if (!m_strIp.Contains("."))
                {
                    ipErrorInfoTextBlock.Text = StringUtils.GetString("RPD_EDITDEVICE_IPFORMATERROR");
                    ipErrorInfoTextBlock.Visibility = Visibility.Visible;
                    return false;
                }
                else
                {
                    string first = m_strIp.Substring(0, m_strIp.IndexOf("."));
                    string last = m_strIp.Substring(m_strIp.LastIndexOf(".") + 1, m_strIp.Length - m_strIp.LastIndexOf(".") - 1);
                    if ("0".Equals(first) || "0".Equals(last))
                    {
                        ipErrorInfoTextBlock.Text = StringUtils.GetString("RPD_EDITDEVICE_IP0ERROR");
                        ipErrorInfoTextBlock.Visibility = Visibility.Visible;
                        return false;
                    }
                    else if ("127".Equals(first))
                    {
                        ipErrorInfoTextBlock.Text = StringUtils.GetString("RPD_EDITDEVICE_IP127ERROR");
                        ipErrorInfoTextBlock.Visibility = Visibility.Visible;
                        return false;
                    }
                    else
                    {
                        Regex regex = new Regex(@"^(([0-9]|([1-9]\d)|(1\d\d)|(2([0-4]\d|5[0-5])))\.){3}([0-9]|([1-9]\d)|(1\d\d)|(2([0-4]\d|5[0-5])))$");
                        Regex regex0 = new Regex(@"^(([0-9]|([1-9]\d)|(1\d\d)|(2([0-4]\d|5[0-5])))\.){3}([0-9]|([1-9]\d)|(1\d\d)|(2([0-4]\d|5[0-5])))(([#]{2,2})(\d+))$");
                        Regex regex1 = new Regex(@"^(([0-9]|([1-9]\d)|(1\d\d)|(2([0-4]\d|5[0-5])))\.){3}([0-9]|([1-9]\d)|(1\d\d)|(2([0-4]\d|5[0-5])))((([#]{2,2})(\d+)){2,2})$");
                        if (regex.IsMatch(m_strIp) || regex0.IsMatch(m_strIp) || regex1.IsMatch(m_strIp))
                        {
                            int topType = int.Parse(m_strIp.Substring(0, m_strIp.IndexOf(".")));
                            if (topType > 223 && topType < 240)
                            {
                                ipErrorInfoTextBlock.Text = StringUtils.GetString("RPD_EDITDEVICE_IP223ERROR");
                                ipErrorInfoTextBlock.Visibility = Visibility.Visible;
                                return false;
                            }
                            else if (topType >= 240)
                            {
                                ipErrorInfoTextBlock.Text = StringUtils.GetString("RPD_EDITDEVICE_IP240ERROR");
                                ipErrorInfoTextBlock.Visibility = Visibility.Visible;
                                return false;
                            }
                            return true;
                        }
                        else
                        {
                            ipErrorInfoTextBlock.Text = StringUtils.GetString("RPD_EDITDEVICE_IPFORMATERROR");
                            ipErrorInfoTextBlock.Visibility = Visibility.Visible;
                            return false;
                        }
                    }
                }
            }
        }

        private void EditDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.DebugMethodEnter();

            // The clicked button's DataContext is the device it was shown for.
            Button btn = sender as Button;
            DeviceInfo device = btn.DataContext as DeviceInfo;
            int index = -1;
            // index rises once per device, so it stops at the zero-based position of the first
            // device whose Equal returns true.
            foreach (DeviceInfo di in this.contact.Devices)
            {
                index++;
                if (di.Equal(device))
                {
                    break;
                }
            }

            DialPadView view = ViewUtils.WPFWindow().siderBar.MainPanel;
            // Passing this control as the origin makes Back come back here with DeviceIndex -1,
            // while the current origin moves to backOriginalPanel.
            view.editContactView.animatedShow(this, this.contact, index);

            LogManager.DebugMethodExit();
        }

        private void AddDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.DebugMethodEnter();
            // Shows this control again as its own origin with device index -2; the view model
            // decides what -2 means.
            this.animatedShow(this, this.contact, -2);

            LogManager.DebugMethodExit();
        }
    }
}
