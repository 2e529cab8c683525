/*
 * Lists the call history groups, latest call first. Refresh reads them from CallHistoryManager
 * when the panel is built, after each history change and each time the panel becomes visible.
 * Every row button carries its group in Tag. The call button passes the group to the static
 * CallBack, which the details panel also uses. The detail button raises DetailButtonClicked for
 * whoever shows the details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// The recent calls: one line per party, newest first, with call back and details.
    /// </summary>
    public partial class RecentsPanel : UserControl
    {
        public delegate void CallPlace(string msg);

        /// <summary>
        /// Raised with a notice when a call back from the list could not be placed.
        /// </summary>
        public static event CallPlace CallPlaced;

        /// <summary>
        /// Carries the group of the row whose detail button was pressed; nothing happens if no
        /// handler is attached.
        /// </summary>
        public event EventHandler<CallHistoryGroupInfoArgs> DetailButtonClicked;

        public RecentsPanel()
        {
            InitializeComponent();
            CallHistoryManager.Instance.CallHistoryChanged += new EventHandler(CallHistoryManager_CallHistoryChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(RecentsPanel_IsVisibleChanged);
            Refresh();
        }

        private void CallHistoryManager_CallHistoryChanged(object sender, EventArgs e)
        {
            // The refresh is queued on the panel's dispatcher and runs later on the UI thread,
            // where ItemsSource may be set; the handler itself returns at once.
            this.Dispatcher.BeginInvoke(new Action(Refresh));
        }

        private void RecentsPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible refreshes; hiding the panel leaves the list as it is.
            if ((bool)e.NewValue)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            CallHistoryGroupInfo[] groups = CallHistoryManager.Instance.GetGroupInfo();
            List<CallHistoryGroupInfo> items = new List<CallHistoryGroupInfo>();
            if (groups != null)
            {
                // A null result from GetGroupInfo gives an empty list; each refresh binds a new
                // list.
                items.AddRange(groups.OrderByDescending(g => g.LastCallTime));
            }
            recentsListBox.ItemsSource = items;
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            // A button whose Tag is not a group is ignored.
            CallHistoryGroupInfo groupInfo = ((FrameworkElement)sender).Tag as CallHistoryGroupInfo;
            if (groupInfo != null)
            {
                CallBack(groupInfo);
            }
        }

        private void DetailButton_Click(object sender, RoutedEventArgs e)
        {
            CallHistoryGroupInfo groupInfo = ((FrameworkElement)sender).Tag as CallHistoryGroupInfo;
            if (groupInfo != null && DetailButtonClicked != null)
            {
                DetailButtonClicked(this, new CallHistoryGroupInfoArgs(groupInfo));
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (CustomMessageBoxHelper.Show(StringUtils.GetString("RPD_RECENT_CLEAR_CONFIRM_MSG"), StringUtils.GetString("RPD_CONTACT_DELETE"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Deletion runs only on Yes, and the list is refreshed right away without waiting
                // for the change event.
                CallHistoryManager.Instance.DeleteRecord();
                Refresh();
            }
        }

        /// <summary>
        /// Calls the party of a history entry again, at the addresses of its latest call.
        /// </summary>
        internal static void CallBack(CallHistoryGroupInfo groupInfo)
        {
            // No call back while any call session exists, and in that case no notice is raised
            // either.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                return;
            }

            CallHistoryDetailInfo[] details = CallHistoryManager.Instance.GetDetailInfoOfGroup(groupInfo);
            if (details == null || details.Length == 0)
            {
                return;
            }
            // The addresses of the newest call by StartTime are passed in the order E.164, alias,
            // URL, SIP URI, IP address.
            CallHistoryDetailInfo latest = details.OrderByDescending(d => d.StartTime).First();
            AddressInfos addresses = new AddressInfos(latest.H323E164, latest.H323Alias, latest.H323URL, latest.SIPURI, latest.IPAddress);

            LogManager.Debug("RecentsPanel::CallBack {0}", groupInfo.DisplayName);
            string result = ModuleContext.Instance.PlaceCallAssistant.PlaceCall(groupInfo.CallType, addresses, groupInfo.DisplayName, ViewUtils.GetIfNeedRecall());
            // Only an ILLEGAL_ADDRESS_INFO result, compared as text, raises the notice; any other
            // result stays silent.
            if (result == DialTerminalResult.ILLEGAL_ADDRESS_INFO.ToString() && CallPlaced != null)
            {
                CallPlaced(StringUtils.GetString("RPD_RECENT_CALL_FAILED"));
            }
        }
    }
}
