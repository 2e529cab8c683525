/*
 * Code-behind for a calendar panel that creates its own CalendarPanelViewModel as DataContext and
 * drives the view model's meeting query from visibility and preference events. Becoming visible
 * starts the query and stops a clear timer, and becoming hidden stops the query and starts that
 * timer. A change to any of three calendar preferences restarts or stops the query, depending on
 * whether the calendar is enabled. While another meeting is ongoing, the join button asks the user
 * to confirm before joining.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Calendar;
using System.Windows.Threading;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.View.Calendar
{
  /// <summary>
  /// Interaction logic for CalendarPanel.xaml
  /// </summary>
  public partial class CalendarPanel : UserControl
  {
    private DispatcherTimer calendarClearTimer;

    public CalendarPanel()
    {
      this.InitializeComponent();

      // Order matters: the handlers wired in registerEvents read the view model from DataContext,
      // and the visibility handler uses the timer, so both must exist before events are
      // subscribed.
      doBinding();
      doInit();
      registerEvents();
    }

    private void doBinding()
    {
      CalendarPanelViewModel viewModel = new CalendarPanelViewModel();
      this.DataContext = viewModel;
    }

    private void doInit()
    {
      calendarClearTimer = new DispatcherTimer();
      calendarClearTimer.Tick += new EventHandler(calendarClearTimer_Tick);
      // Twenty minutes. The timer repeats, so while the panel stays hidden ClearCalendar runs
      // every twenty minutes until the panel becomes visible again.
      calendarClearTimer.Interval = new TimeSpan(0, 20, 0);
    }

    private void calendarClearTimer_Tick(object sender, EventArgs e)
    {
      var viewModel = this.DataContext as CalendarPanelViewModel;
      viewModel.ClearCalendar();
    }

    private void registerEvents()
    {
      //?.visible change,  ?.then we should stop to query exchange server, and keep state.
      //?.to improve performance.
      IsVisibleChanged += CalendarPanel_IsVisibleChanged;

      // The same handler is subscribed to the enable, server and new-message-check preferences, so
      // a change to any of them reevaluates the query state.
      PreferenceItem prefItem = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.CALENDAR_ENABLE_CALENDAR);
      prefItem.PreferenceItemChanged += Calendar_PreferenceItemChanged;

      prefItem = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.CALENDAR_EXCHANGE_SERVER);
      prefItem.PreferenceItemChanged += Calendar_PreferenceItemChanged;

      prefItem = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.CALENDAR_CHECK_FOR_NEW_MESSAGE);
      prefItem.PreferenceItemChanged += Calendar_PreferenceItemChanged;
    }

    private void Calendar_PreferenceItemChanged(object sender, EventArgs e)
    {
      // Invoke runs the body synchronously on the panel's dispatcher thread, so the view model and
      // Visibility are read there, whichever thread raised the preference change.
      this.Dispatcher.Invoke(new Action(() =>
      {
        var viewModel = this.DataContext as CalendarPanelViewModel;

        if (ModuleContext.Instance.CalendarManager.IsCalendarEnable())
        {
          // Checks the Visibility property rather than IsVisible. When it is Visible the query is
          // stopped and started again; otherwise the start and stop pair leaves the query stopped.
          if (this.Visibility == System.Windows.Visibility.Visible)
          {
            viewModel.StopCalendarQuery();
            viewModel.StartCalendarQuery();
          }
          else
          {
            viewModel.StartCalendarQuery();
            viewModel.StopCalendarQuery();
          }
        }
        else
        {
          //?.to power off the meeting status query
          LogManager.Debug("StopCalendarQuery:begin--Because CMA is not connected");
          viewModel.StopCalendarQuery();
          LogManager.Debug("StopCalendarQuery:end--Because CMA is not connected");
        }

      }));
    }

    private void CalendarPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var viewModel = this.DataContext as CalendarPanelViewModel;
      // Refreshed on every visibility change, in both directions, from the current list count
      // before the query is started or stopped.
      if (viewModel.InfoList.Count == 0)
      {
        viewModel.IsNoMeeting = true;
      }
      else
      {
        viewModel.IsNoMeeting = false;
      }

      // The values are the old and new IsVisible. Only real transitions act: false to true starts
      // the query, and true to false stops it.
      if ((bool)e.OldValue == false && (bool)e.NewValue == true)
      {
        //?.visible open
        viewModel.StartCalendarQuery();
        calendarClearTimer.Stop();
      }
      else if ((bool)e.OldValue == true && (bool)e.NewValue == false)
      {
        //?.visible close
        LogManager.Debug("StopCalendarQuery:begin--Because visibility change to hidden");
        viewModel.StopCalendarQuery();
        LogManager.Debug("StopCalendarQuery:end--Because visibility change to hidden");

        calendarClearTimer.Start();
        viewModel.NoMeetingLabel = StringUtils.GetString("RPD_CALENDAR_NOMEETING");
      }
    }

    private CalendarInformationListItem currentItem = null;
    private void JoinButton_Click(object sender, RoutedEventArgs e)
    {
      LogManager.DebugMethodEnter();
      try
      {
        Button button = sender as Button;
        var tag = button.Tag as CalendarInformationListItem;
        var viewModel = this.DataContext as CalendarPanelViewModel;

        // No list item in the Tag means there is nothing to join.
        if (tag == null)
        {
          return;
        }

        // Short-circuit order: if the item itself is ongoing, or no meeting is ongoing at all, the
        // join happens without asking. Only otherwise is the Yes/No box shown, and only Yes joins.
        if (tag.IsOngoing
          || ModuleContext.Instance.CalendarManager.HasOnGoingMeeting == false
          || CustomMessageBoxHelper.Show(
              StringUtils.GetString("RPD_CCE_JOIN_CONFIRM_MESSAGE"),
          StringUtils.GetString("RPD_CCE_DIALOUT_JOIN_CONFIRM_CAPTION"),
          MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          viewModel.Join(tag);
        }
      }
      catch (Exception ex)
      {
        LogManager.Debug("When join in meeting, catch exception. ex: " + ex.Message);
      }

      LogManager.DebugMethodExit();
    }

    public bool IsMeetingExistInCalender()
    {
      var viewModel = this.DataContext as CalendarPanelViewModel;
      return viewModel.InfoList.Count > 0;
    }

    public CalendarInformationListItem ObtainFirstItemInListView()
    {
      var viewModel = this.DataContext as CalendarPanelViewModel;
      // First throws on an empty list, so callers are expected to check IsMeetingExistInCalender
      // beforehand.
      return viewModel.InfoList.First();
    }
  }
}
