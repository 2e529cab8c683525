/*
 * Shows every call with one party of the recents list. recentPanel_DetailButtonClicked receives a
 * history group, keeps it, fills the name, address and call list, and makes this panel the visible
 * one of the side bar's dial pad view. The back button shows the recents list again, and the call
 * button hands the kept group to RecentsPanel.CallBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// The calls with one party of the recents list, newest first, with call back.
    /// </summary>
    public partial class RecentsDetailsPanel : UserControl
    {
        /// <summary>
        /// Set only by the detail handler and null until then, so the call button does nothing
        /// before any group has been shown.
        /// </summary>
        private CallHistoryGroupInfo _groupInfo;

        /// <summary>
        /// A call of the list.
        /// </summary>
        public class RecentCallItem
        {
            public RecentCallItem(CallHistoryDetailInfo detail)
            {
                Detail = detail;
            }

            public CallHistoryDetailInfo Detail { get; private set; }

            public DateTime StartTime
            {
                get { return Detail.StartTime; }
            }

            public string DurationText
            {
                // Duration is read as seconds, so 3725 gives the label followed by "01:02:05".
                get { return StringUtils.GetString("RPD_DISCONNECT_DURATION") + " " + TimeSpan.FromSeconds(Detail.Duration).ToString(); }
            }
        }

        public RecentsDetailsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the calls of the chosen history entry in place of the recents list.
        /// </summary>
        public void recentPanel_DetailButtonClicked(object sender, CallHistoryGroupInfoArgs e)
        {
            _groupInfo = e.GroupInfo;
            nameTextBlock.Text = _groupInfo.DisplayName;

            CallHistoryDetailInfo[] details = CallHistoryManager.Instance.GetDetailInfoOfGroup(_groupInfo);
            List<RecentCallItem> items = new List<RecentCallItem>();
            string address = string.Empty;
            if (details != null && details.Length > 0)
            {
                // Sorting newest first makes items[0] the latest call, and the address lines are
                // taken from that call only.
                items.AddRange(details.OrderByDescending(d => d.StartTime).Select(d => new RecentCallItem(d)));
                CallHistoryDetailInfo latest = items[0].Detail;
                // Empty entries and entries equal to the text "(null)" are dropped and the rest go
                // one per line; a call with only a SIP URI and an IP address gives two lines.
                address = string.Join("\n", new string[] { latest.SIPURI, latest.H323E164, latest.H323Alias, latest.H323URL, latest.IPAddress }
                    .Where(a => !string.IsNullOrEmpty(a) && a != "(null)"));
            }
            // With no details the address and the list are both left empty.
            addressTextBlock.Text = address;
            callsListBox.ItemsSource = items;

            this.Opacity = 1;
            DialPadView mainPanel = ViewUtils.WPFWindow().siderBar.MainPanel;
            mainPanel.setVisiblePanel(this);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            DialPadView mainPanel = ViewUtils.WPFWindow().siderBar.MainPanel;
            mainPanel.setVisiblePanel(mainPanel.recents);
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            if (_groupInfo != null)
            {
                // CallBack does nothing while a call is in progress.
                RecentsPanel.CallBack(_groupInfo);
            }
        }
    }
}
