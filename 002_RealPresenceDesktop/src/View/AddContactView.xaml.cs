/*
 * Shows a form for saving a contact as a local contact, opened either from the directory list or
 * from a recent-call group. animatedShow must run first: it stores the contact and the optional
 * group, builds a new AddContactViewModel as DataContext and fades the view in. Done checks the
 * email text, then either saves at once or shows a confirm grid when the contact already exists;
 * Continue saves anyway and Cancel backs out. The saved group decides where Back returns to, and a
 * change of directory user also acts as Back while the view is visible.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Utilities.Animation.Double;
using RealPresenceDesktop.ViewModel;

namespace RealPresenceDesktop.View
{
	public partial class AddContactView : UserControl
	{
		/// <summary>
		/// Set by animatedShow and read by every button handler; the view model is built from it
		/// and device edits index into its Devices.
		/// </summary>
		private ContactInfo contact;
		/// <summary>
		/// Null when the view was opened from the directory; otherwise the recent-call group to
		/// return to on Back.
		/// </summary>
		private CallHistoryGroupInfo groupInfo;
		/// <summary>
		/// Holds the email box's colour from before it was turned red, so it can be put back after
		/// a valid entry or on Back.
		/// </summary>
		private Brush emailOldBrush;

		public AddContactView()
		{
			InitializeComponent();
			cancelButton.Content = StringUtils.GetString("RPD_CONTACTDETAIL_CANCELBUTTONCONTENT");
			// The handler is attached once per control instance, in the constructor.
			ModuleContext.Instance.LDAPManager.LdapUserChanged += new EventHandler(OnLdapUserChanged);
		}

		public void animatedShow(ContactInfo ci, CallHistoryGroupInfo gi)
		{
			LogManager.Debug("AddContactView::animatedShow enter");
			// Both fields must be set before DoDataBinding, which reads contact to build the view
			// model.
			contact= ci;
			groupInfo = gi;
			DoDataBinding();

			WPFWindow window = ViewUtils.WPFWindow();
			Visibility = Visibility.Visible;
			// The directory list is collapsed while this form is shown; the Back and save paths
			// bring it back through setVisiblePanel.
			window.siderBar.MainPanel.ldapView.Visibility = Visibility.Collapsed;

			Storyboard storyboard = new Storyboard();            
			double duration = 500;            

			DoubleAnimation showAnimation = new DoubleAnimation();
			Storyboard.SetTarget(showAnimation, this);
			Storyboard.SetTargetProperty(showAnimation, new PropertyPath("Opacity"));
			// The fade starts at 0.3 rather than 0, so the form is partly visible at once and
			// reaches full opacity after 500 ms.
			showAnimation.From = 0.3;
			showAnimation.To = 1;
			showAnimation.Duration= new Duration(TimeSpan.FromMilliseconds(duration));
			storyboard.Children.Add(showAnimation);

			storyboard.Begin(this, true);
			LogManager.Debug("AddContactView::animatedShow exit");
		}

		/// <summary>
		/// DoLocalContactDataBinding(ForAdd)
		/// </summary>
		private void DoDataBinding()
		{
			LogManager.Debug("AddContactView::DoDataBinding enter");
			AddContactViewModel viewModelDataSource = new AddContactViewModel(contact);
			// Each call replaces the DataContext with a new view model, so state such as the
			// confirm grid does not carry over from a previous show.
			this.DataContext = viewModelDataSource;
			LogManager.Debug("AddContactView::DoDataBinding exit");
		}

		private void OnLdapUserChanged(object sender, EventArgs e)
		{
			// Only a visible form is closed; a hidden one keeps its data until the next
			// animatedShow replaces it.
			if (Visibility == System.Windows.Visibility.Visible)
			{
				// Passing null sender and args is fine because NavBackBtn_Click reads neither.
				NavBackBtn_Click(null, null);
			}
		}

		private void NavBackBtn_Click(object sender, RoutedEventArgs e)
		{
			LogManager.Debug("AddContactView::NavBackBtn_Click enter");
			if (groupInfo == null)
			{
				// The red colour is reset only on this branch; the recents branch just hides the
				// form.
				if ( emailOldBrush != null)
					emailTextBox.Foreground = emailOldBrush;
				WPFWindow window = ViewUtils.WPFWindow();
				DialPadView mp = window.siderBar.MainPanel;
				mp.setVisiblePanel(mp.ldapView);
			}
			else
			{
				// With a group, Back reopens that group's recents detail, clears contact focus and
				// sets recent focus, and marks the recents button as active.
				CallHistoryGroupInfoArgs newE = new CallHistoryGroupInfoArgs(groupInfo);
				WPFWindow window = ViewUtils.WPFWindow();
				DialPadView mp = window.siderBar.MainPanel;
				Visibility = System.Windows.Visibility.Hidden;
				mp.ViewModel.Contact_Focus = false;
				mp.recentsDetailView.recentPanel_DetailButtonClicked(this, newE);
				mp.ViewModel.Recent_Focus = true;
				mp.activeBtn = mp._recentBtn;
			}
			LogManager.Debug("AddContactView::NavBackBtn_Click exit");
		}

		/// <summary>
		/// 点击Done，出现是否将该联系本地添加提示，若没有添加成功，则提示信息
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			LogManager.Debug("AddContactView::OkButton_Click(Done Button) enter");
			AddContactViewModel innerViewModel = this.DataContext as AddContactViewModel;
			bool iseMaltype = validateEmailString(emailTextBox.Text);
			if (!iseMaltype)
			{
				// Checking for red first keeps a second failed attempt from saving red over the
				// original brush.
				if (emailTextBox.Foreground != Brushes.Red)
				{
					emailOldBrush = emailTextBox.Foreground;
					emailTextBox.Foreground = Brushes.Red;
				}
				emailTextBox.Focus();
			}
			else
			{
				if ( emailOldBrush != null)
                    emailTextBox.Foreground = emailOldBrush;
				
				// If the contact is already present, nothing is saved here; the confirm grid is
				// shown and AddContactContinueButton_Click does the save.
				bool isExist = innerViewModel.ifContactExist(contact);
				if (isExist)
				{
					string prompt = String.Format( StringUtils.GetString("RPD_ADDCONTACT_ADDCONTACTPROMPT"),contact.LDAPUserName);
					innerViewModel.AddPromption = prompt;
					innerViewModel.AddContactGridVisibility = Visibility.Visible;
				}
				else
				{
					// After saving, the directory list is shown and refreshed, then scrolled to
					// the contact returned by addLocalContact.
					ContactInfo scrollContactInfo = innerViewModel.addLocalContact();

					WPFWindow window = ViewUtils.WPFWindow();
					DialPadView mp = window.siderBar.MainPanel;

					mp.setVisiblePanel(mp.ldapView);
					mp.ldapView.updateLocalContacts();
					mp.ldapView.scrollLocalContacts(scrollContactInfo);
					innerViewModel.AddContactGridVisibility = Visibility.Hidden;
				}
				LogManager.Debug("AddContactView::OkButton_Click(Done Button) exit");
			}
		}

		private bool validateEmailString(string m_strEmail)
		{
			// An empty email counts as valid, so the field is optional.
			if ( string.IsNullOrEmpty(m_strEmail))
			{
				return true;
			}
			else
			{
				Regex reg = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
				if (reg.IsMatch(m_strEmail))
					return true;
				else
					return false; 
			}
		}

		private void AddDeviceButton_Click(object sender, RoutedEventArgs e)
		{
			LogManager.Debug("AddContactView::AddDeviceButton_Click enter");
			WPFWindow window = ViewUtils.WPFWindow();
			DialPadView mp = window.siderBar.MainPanel;
			// Passes -2 in place of a device index, unlike the edit handler, which passes the
			// found position.
			mp.editContactView.animatedShow( this, contact, -2 );
			LogManager.Debug("AddContactView::AddDeviceButton_Click exit");
		}

		private void EditDeviceInfoButton_Click(object sender, RoutedEventArgs e)
		{
			LogManager.Debug("AddContactView::EditDeviceInfoButton_Click enter");
			Button btn = sender as Button;
			DeviceInfo deviceinfo = btn.DataContext as DeviceInfo;
            int index = -1;
			// index counts up before each comparison, so it holds the zero-based position of the
			// first device that di.Equal accepts; for a match at the third device it is 2.
			foreach (DeviceInfo di in contact.Devices)
			{
                index++;
				if (di.Equal(deviceinfo))
				{
					break;
				}
			}
			WPFWindow window = ViewUtils.WPFWindow();
			DialPadView mp = window.siderBar.MainPanel;
			if (groupInfo == null)
			{
				mp.editContactView.animatedShow(this, contact, index);
			}
			else
			{
				mp.editContactView.animatedShow(this, contact, index);
				// Both branches open the editor the same way; only a view opened from call history
				// also sets the editor's call-history flag.
				mp.editContactView.SetEditFlagFromCallHistory();
			}			
			LogManager.Debug("AddContactView::EditDeviceInfoButton_Click exit");
		}

		/// <summary>
		/// 确认添加本地联系人
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddContactContinueButton_Click(object sender, RoutedEventArgs e)
		{
			LogManager.Debug("AddContactView::AddContactContinueButton_Click enter");
			AddContactViewModel innerViewModel = this.DataContext as AddContactViewModel;
			// Saves without the existence check, since the user has already confirmed past the
			// prompt.
			ContactInfo scrollContactInfo = innerViewModel.addLocalContact();
			WPFWindow window = ViewUtils.WPFWindow();
			DialPadView mp = window.siderBar.MainPanel;
			mp.setVisiblePanel(mp.ldapView);
			mp.ldapView.updateLocalContacts();
			mp.ldapView.scrollLocalContacts(scrollContactInfo);
			innerViewModel.AddContactGridVisibility = Visibility.Hidden;
			LogManager.Debug("AddContactView::AddContactContinueButton_Click exit");
		}

		/// <summary>
		/// 不添加不提示
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddContactCancelButton_Click(object sender, RoutedEventArgs e)
		{
			LogManager.Debug("AddContactView::AddContactCancelButton_Click enter");
			WPFWindow window = ViewUtils.WPFWindow();
			DialPadView mp = window.siderBar.MainPanel;
			mp.setVisiblePanel(mp.ldapView);
			AddContactViewModel innerViewModel = this.DataContext as AddContactViewModel;
			innerViewModel.AddContactGridVisibility = Visibility.Hidden;
			// Nothing is saved; the list scrolls to the contact that was being added.
			mp.ldapView.scrollLocalContacts(contact);
			LogManager.Debug("AddContactView::AddContactCancelButton_Click exit");
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Return moves focus to the next control instead of acting as Enter, and it is marked
			// handled before the base handler runs.
			if (e.Key == Key.Return)
			{
				TraversalRequest r = new TraversalRequest(FocusNavigationDirection.Next);
				UIElement uiElement = Keyboard.FocusedElement as UIElement;
				if (uiElement != null)
				{
					uiElement.MoveFocus(r);
				}
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}
	}
}
