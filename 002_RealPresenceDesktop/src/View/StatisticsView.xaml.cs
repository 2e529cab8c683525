/*
 * A timer started on Loaded and stopped on Unloaded calls Refresh every two seconds; Refresh also
 * runs once at load, so figures show without waiting for the first tick. Each refresh asks the
 * statistics manager for a report on the toolbar view model's current call session and writes its
 * call type, call rate and channel rows into the view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RealPresenceDesktop.Model.CallStatistics;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Media statistics of the current call (one row per audio, video and content channel),
    /// read again every two seconds while shown.
    /// </summary>
    public partial class StatisticsView : UserControl
    {
        /// <summary>
        /// Supplies the call session, read afresh on each refresh, so the view follows whichever
        /// call the toolbar holds.
        /// </summary>
        private readonly TalkingViewToolbarViewModel _toolbarViewModel;
        private readonly DispatcherTimer _refreshTimer = new DispatcherTimer();

        public StatisticsView(TalkingViewToolbarViewModel toolbarViewModel)
        {
            InitializeComponent();
            _toolbarViewModel = toolbarViewModel;
            _refreshTimer.Interval = TimeSpan.FromSeconds(2);
            _refreshTimer.Tick += new EventHandler(refreshTimer_Tick);
            this.Loaded += new RoutedEventHandler(StatisticsView_Loaded);
            // Stopping the timer here keeps it from going on querying statistics for a view no
            // longer shown.
            this.Unloaded += new RoutedEventHandler(StatisticsView_Unloaded);
        }

        private void StatisticsView_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
            _refreshTimer.Start();
        }

        private void StatisticsView_Unloaded(object sender, RoutedEventArgs e)
        {
            _refreshTimer.Stop();
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // With no view model or no call, the fields keep their last values and ticks continue,
            // so figures return once a session exists.
            if (_toolbarViewModel == null || _toolbarViewModel.CurrentCallSession == null)
            {
                return;
            }

            try
            {
                StatisticsInfo report = ModuleContext.Instance.StatisticsManager.GetMediaStatistics(_toolbarViewModel.CurrentCallSession);
                tbCallType.Text = report.CallType;
                tbCallRate.Text = report.CallRate;
                // The manager refills one report object, so the rows are copied.
                channelGrid.ItemsSource = new List<ChannelInfo>(report.Channels);
            }
            catch (Exception ex)
            {
                // A failure is only logged; the next tick tries again.
                LogManager.Exception(ex);
            }
        }
    }
}
