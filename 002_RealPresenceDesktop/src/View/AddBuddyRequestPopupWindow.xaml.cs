/*
 * Shows an always-on-top popup in the lower-right corner of the desktop work area, asking whether
 * to accept an incoming buddy request. The caller sets BuddyJID and BuddyName before the user
 * clicks. Accept confirms the request through the XMPP manager, adds the buddy with unknown status
 * and reports it as loaded under its bare JID. Reject declines the request and deletes the buddy
 * entry. Either button closes the window, and IsAccepted then tells the caller which choice was
 * made.
 */
using RealPresenceDesktop.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for AddBuddyRequestPopupWindow.xaml
    /// </summary>
    public partial class AddBuddyRequestPopupWindow : Window
    {
        private bool isAccepted;
        private string buddyJID;
        private string buddyName;

        public AddBuddyRequestPopupWindow()
        {
            InitializeComponent();
            Rect workingArea = SystemParameters.WorkArea;
            // Width and Height are read after InitializeComponent, so the XAML sizes are already
            // set. Subtracting them from the right and bottom edges of the work area, which leaves
            // out the taskbar, pins the window to the lower-right corner.
            Left = workingArea.Right - this.Width;
            Top = workingArea.Bottom - this.Height;
            Topmost = true;
            ShowInTaskbar = false;
           
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            IsAccepted = true;
            // The full JID, including any resource part, is used both for the confirmation and for
            // the new buddy.
            ModuleContext.Instance.XMPPManager.ConfirmBuddyAddRequest(BuddyJID, true);
            RealPresenceDesktop.Model.XMPP.XMPPBuddy buddy = new Model.XMPP.XMPPBuddy { JID = BuddyJID, Name = BuddyName, Status = Model.XMPP.BuddyStatus.UnKnown };
            ModuleContext.Instance.XMPPManager.AddBuddy(buddy);
            string pureJID = BuddyJID;
            // Strips everything from the first slash so the loaded handler gets a bare JID, e.g.
            // "user@host/desk" becomes "user@host". With no slash, or a slash at index 0, the
            // value is left unchanged. BuddyJID must be set before the click, since IndexOf is
            // called on it.
            if (pureJID.IndexOf("/") > 0)
            {
                pureJID = pureJID.Substring(0,pureJID.IndexOf("/") );
            }
            ModuleContext.Instance.XMPPManager._XMPPEngine_XMPPBuddyLoadedEvent(pureJID, BuddyName);
           
            Close();
        }

        private void RejectButton_Click(object sender, RoutedEventArgs e)
        {
            IsAccepted = false;
            // Declining also calls DeleteBuddy with a buddy built from the same JID and name.
            ModuleContext.Instance.XMPPManager.ConfirmBuddyAddRequest(BuddyJID, false);
            RealPresenceDesktop.Model.XMPP.XMPPBuddy buddy = new Model.XMPP.XMPPBuddy { JID = BuddyJID, Name = BuddyName, Status = Model.XMPP.BuddyStatus.UnKnown};
            ModuleContext.Instance.XMPPManager.DeleteBuddy(buddy);
           
            Close();
        }
        

        /// <summary>
        /// Set just before Close by whichever button was pressed; it stays false if the window is
        /// closed any other way.
        /// </summary>
        public bool IsAccepted
        {
            get
            {
                return isAccepted;
            }
            set
            {
                isAccepted = value;
            }
        }

        public string BuddyJID
        {
            get
            {
                return buddyJID;
            }
            set
            {
                buddyJID = value;
            }
        }

        public string BuddyName
        {
            get
            {
                return buddyName;
            }
            set
            {
                buddyName = value;
            }
        }
    }
}
