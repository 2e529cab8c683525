/*
 * Start-up chooser between placing a call and pairing with a room, with an optional choice
 * remembered in user preferences. ShowPanel puts its decision off to a dispatcher tick, then
 * either shows the chooser or goes straight to the saved scenario. The first time either button is
 * used, showRememberTip marks the prompt as shown, asks whether to save that scenario, and then
 * navigates; later clicks navigate directly. showNormal and the two goTo methods move the central
 * panel, sidebar, camera and smart pairing discovery between chooser, call and pair modes.
 */
using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace RealPresenceDesktop.View
{
	public partial class SelectScenarioView : UserControl
	{
        /// <summary>
        /// Callers set this before ShowPanel to show the chooser once instead of auto-routing; the
        /// tick handler resets it to false.
        /// </summary>
        public bool IsFromBack = false;
        public SelectScenarioView()
		{
			this.InitializeComponent();
			this.doInit();
			this.doBinding();
			this.registerEvents();
		}

		private void doBinding()
		{
		}

		private void doInit()
		{
			btnCall.Content = StringUtils.GetString("RPD_SELECTSCENARIO_BTNCALL");
			btnPair.Content = StringUtils.GetString("RPD_SELECTSCENARIO_BTNPAIR");
		}

		private void registerEvents()
		{
		}

		/// <summary>
		/// Maps the stored index to 1 (call) or 2 (pair). A missing item or any other text, such as
		/// "0" or "3", gives 0, which means show the chooser.
		/// </summary>
		private int getScenarioSelection()
		{
			int selection = 0;
			PreferenceItem preferenceItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_INDEX);
			if (preferenceItem != null)
			{
				if (preferenceItem.Value.Trim() == "1")
				{
					selection = 1;
				}
				else
				{
					if (preferenceItem.Value.Trim() == "2")
					{
						selection = 2;
					}
				}
			}
			return selection;
		}

		private bool getIsScenarioSelectionShowed()
		{
			bool flag = false;
			PreferenceItem preferenceItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_SHOWED);
			if (preferenceItem != null)
			{
				// TryParse ignores case, so "True" counts; a value it cannot parse leaves the flag
				// false.
				bool.TryParse(preferenceItem.Value, out flag);
			}
			return flag;
		}

		public void ShowPanel()
		{
			DispatcherTimer dispatcherTimer = new DispatcherTimer();
            // TimeSpan(long) counts 100-nanosecond ticks, so this is 1000 ticks (0.1 ms). In
            // effect the timer defers the work to a later dispatcher pass.
            dispatcherTimer.Interval = new TimeSpan(1000L);
            dispatcherTimer.Start();
            dispatcherTimer.Tick += delegate(object sender, EventArgs e)
            {
                // Stopping first means the handler runs once per ShowPanel call.
                dispatcherTimer.Stop();
                if (this.IsFromBack)
                {
                    this.IsFromBack = false;
                    this.showNormal();
                    return;
                }
                int scenarioSelection = this.getScenarioSelection();
                if (scenarioSelection == 1)
                {
                    this.btnCall_Click(this, null);
                    return;
                }
                if (scenarioSelection == 2)
                {
                    this.btnPair_Click(this, null);
                    return;
                }
                this.showNormal();
            };
		}

		private void showNormal()
		{
			ViewUtils.ShowSidebar(false);
			// Any existing central panel is closed before this view takes its place.
			if (ViewUtils.WPFWindow().CentralPanel != null)
			{
				ViewUtils.CloseCentralPanel();
			}
			ViewUtils.WPFWindow().CentralPanel = this;

            base.Visibility = Visibility.Visible;
			// Back on the chooser, the camera started by goToPlaceCall and the discovery started
			// by goToConnectRoom are stopped.
			ViewUtils.WPFWindow().StopCamera();
			SmartPairingManager.SharedInstance().StopDiscoveringDevices();
		}

		public void HidePanel()
		{
			base.Visibility = Visibility.Collapsed;
		}

		public void ClosePanel()
		{
			WPFWindow wPFWindow = ViewUtils.WPFWindow();
			// Clears the slot only if it holds a chooser, so a different panel shown in the
			// meantime stays.
			if (wPFWindow.CentralPanel != null && wPFWindow.CentralPanel is SelectScenarioView)
			{
				base.Visibility = Visibility.Collapsed;
				wPFWindow.CentralPanel = null;
			}
		}

		private void btnCall_Click(object sender, RoutedEventArgs e)
		{
			bool isScenarioSelectionShowed = this.getIsScenarioSelectionShowed();
			// Until the prompt has been shown once, the click goes through showRememberTip, which
			// navigates afterwards.
			if (!isScenarioSelectionShowed)
			{
				this.showRememberTip(1);
			}
			else
			{
				this.goToPlaceCall();
			}
		}

		private void btnPair_Click(object sender, RoutedEventArgs e)
		{
			bool isScenarioSelectionShowed = this.getIsScenarioSelectionShowed();
			if (!isScenarioSelectionShowed)
			{
				this.showRememberTip(2);
			}
			else
			{
				this.goToConnectRoom();
			}
		}

		private void goToPlaceCall()
		{
			ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IsCallMode = true;
			ViewUtils.ShowSidebar(true);
			ViewUtils.ShowPanelInSideBar("MainPanel", true);
			ViewUtils.WPFWindow().siderBar.MainPanel._dialBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
			ViewUtils.WPFWindow().StartCamera();
			this.ClosePanel();
			// The nav bar appears only when no call is connected, dialing or ringing.
			if (ViewUtils.WPFWindow() != null && ViewUtils.WPFWindow().ViewModel.CallStatus != CallStatus.connected && ViewUtils.WPFWindow().ViewModel.CallStatus != CallStatus.dialPending && ViewUtils.WPFWindow().ViewModel.CallStatus != CallStatus.ringing)
			{
				ViewUtils.ShowNavBar(true, true);
			}
		}

		private void goToConnectRoom()
		{
			this.ClosePanel();
			ViewUtils.ShowPairModeSideBar();
			ViewUtils.ShowNavBar(true, true);
            SmartPairingManager.SharedInstance().StartDiscoveringDevices();
		}

		private void showRememberTip(int from)
		{
			PreferenceItem preferenceItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_SHOWED);
			if (preferenceItem != null)
			{
				// Marked before the dialog opens, so later clicks skip the prompt whatever the
				// answer.
				preferenceItem.ChangeValueAndNotify("true", null);
			}
			this.HidePanel();
			string text = StringUtils.GetString("SCENARIO_PREFERENCE_MSGBOX_TITLE");
			// from is 1 for call and 2 for pair; any other value keeps the title unformatted.
			if (from == 1)
			{
				text = string.Format(StringUtils.GetString("SCENARIO_PREFERENCE_MSGBOX_TITLE"), StringUtils.GetString("RPD_SELECTSCENARIO_BTNCALL"));
			}
			else
			{
				if (from == 2)
				{
					text = string.Format(StringUtils.GetString("SCENARIO_PREFERENCE_MSGBOX_TITLE"), StringUtils.GetString("RPD_SELECTSCENARIO_BTNPAIR"));
				}
			}
			MessageBoxResult result = CustomMessageBoxHelper.Show(text + "\r\n" + StringUtils.GetString("SCENARIO_PREFERENCE_MSGBOX_CONTENT"), StringUtils.GetString("SCENARIO_PREFERENCE"), MessageBoxButton.YesNo);
			// Yes saves from as the index, so the next ShowPanel auto-routes; No saves "0"; any
			// other result leaves the index as it was.
			if (result == MessageBoxResult.Yes)
			{
				PreferenceItem preferenceItem2 = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_INDEX);
				preferenceItem2.ChangeValueAndNotify(from.ToString(), null);
			}
			else if (result == MessageBoxResult.No)
			{
				PreferenceItem preferenceItem3 = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_INDEX);
				preferenceItem3.ChangeValueAndNotify("0", null);
			}
			// Navigation happens whatever the answer was.
			if (from == 1)
			{
				this.goToPlaceCall();
			}
			else
			{
				if (from == 2)
				{
					this.goToConnectRoom();
				}
			}
		}
	}
}
