/*
 * Backs the calendar panel. It keeps a list of meeting rows built from the calendar manager's
 * latest meeting list combined with the meeting that CCE pairing reports as already joined. It
 * also joins a chosen meeting, either through the CCE manager or as a normal call. The last
 * calendar list and the last joined-meeting state are cached in fields, so that calendar,
 * joined-meeting and pair-status events can each rebuild the whole list through MergeMeeting. XMPP
 * connection changes trigger a new query or clear the list. The calendar manager's ongoing-meeting
 * flags are kept in step with whichever row is shown as ongoing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.Model.Calendar;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Model.XMPP;

using System.Windows.Media.Animation;
using System.Windows;

namespace RealPresenceDesktop.ViewModel.Calendar
{
    public class CalendarPanelViewModel : CallSessionViewModelBase
    {
        /// <summary>
        /// Last joined-meeting state seen while paired. It is null when unpaired or before any
        /// report, and is passed to MergeMeeting together with the cached list.
        /// </summary>
        AlreadyJoinedMeetingEventArgs alreadyInCallMeeting = null;
        /// <summary>
        /// Last calendar list received, kept so that a pair-status or joined-meeting change can
        /// rebuild the rows without a new query. It is null until the first CalendarChanged event
        /// that carries arguments.
        /// </summary>
        List<CalendarInfoItem> latestCalendarInfoList = null;
        #region Properties
        private ObservableCollection<CalendarInformationListItem> infoList = new ObservableCollection<CalendarInformationListItem>();
        public ObservableCollection<CalendarInformationListItem> InfoList
        {
            get
            {
                return infoList;
            }
            // Replacing the collection recalculates IsNoMeeting from its count. The code in this
            // class instead works on the existing collection with Clear and Add and sets
            // IsNoMeeting itself.
            set
            {
                infoList = value;
                if (infoList.Count == 0)
                {
                    IsNoMeeting = true;
                }
                else
                {
                    IsNoMeeting = false;
                }
                OnPropertyChanged("InfoList");
                LogManager.Debug("refresh InfoList");
            }
        }

        /// <summary>
        /// Starts true and changes only when pairing is complete, taking the result of
        /// CCEManager.IsIEVersionOK.
        /// </summary>
        private bool isEnable = true;
        public bool IsEnable
        {
            get
            {
                return isEnable;
            }
            set
            {
                if (isEnable != value)
                {
                    isEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        /// <summary>
        /// Starts true so that the empty-state text shows until a calendar list arrives.
        /// </summary>
        private bool _isNoMeeting = true;
        public bool IsNoMeeting
        {
            get
            {
                return _isNoMeeting;
            }
            set
            {
                if (_isNoMeeting != value)
                {
                    _isNoMeeting = value;
                    OnPropertyChanged("IsNoMeeting");
                }
            }
        }

        /// <summary>
        /// Initial empty-state text. CalendarChanged switches it to the no-response text when the
        /// event carries no arguments, and back to this text when a list turns out empty.
        /// </summary>
        private string _noMeetingLabel = StringUtils.GetString("RPD_CALENDAR_NOMEETING");
        public string NoMeetingLabel
        {
            get
            {
                return _noMeetingLabel;
            }
            set
            {
                _noMeetingLabel = value;
                OnPropertyChanged("NoMeetingLabel");
            }
        }
        #endregion

        public CalendarPanelViewModel()
        {
            // Only a CCE already paired at construction can disable the panel here; later pairings
            // are handled in CCEManager_CCEPairStatusChanged.
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.PAIRED)
            {
                IsEnable = ModuleContext.Instance.CCEManager.IsIEVersionOK();
            }

            registerEvents();
        }
        #region Methods

        /// <summary>
        /// Subscribes to calendar, joined-meeting, CCE pairing and XMPP events, then lets the base
        /// class watch the call sessions.
        /// </summary>
        protected override void registerEvents()
        {
            ModuleContext.Instance.CalendarManager.CalendarChanged += new EventHandler<CalendarListEventArgs>(CalendarManager_CalendarChanged);
            ModuleContext.Instance.CalendarManager.AlreadyJoinedMeetingChanged += new EventHandler<AlreadyJoinedMeetingEventArgs>(CalendarManager_AlreadyJoinedMeetingChanged);
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += new EventHandler<CCEPairStatusChangedEventArgs>(CCEManager_CCEPairStatusChanged);
            ModuleContext.Instance.XMPPManager.XMPPConnectStatusChanged += new EventHandler<XMPPConnectStatusChangedEventArgs>(XMPPManager_XMPPConnectStatusChanged);
            base.registerEvents();
        }

        /// <summary>
        /// On connect, the rows are cleared and a new query is requested. On disconnect, the rows
        /// are cleared only if the CMA server connection is also down, so the list survives a drop
        /// of XMPP alone.
        /// </summary>
        void XMPPManager_XMPPConnectStatusChanged(object sender, XMPPConnectStatusChangedEventArgs e)
        {
            if (e.Connected)
            {
                initInfoList();
            }
            else
            {
                if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Disconnected)
                {
                    InfoList.Clear();
                }
            }
        }

        /// <summary>
        /// Only the PAIRING to PAIRED transition re-evaluates IsEnable. Becoming unpaired forgets
        /// the joined meeting and rebuilds from the cached calendar, which removes any ongoing mark
        /// and any in-progress row.
        /// </summary>
        void CCEManager_CCEPairStatusChanged(object sender, CCEPairStatusChangedEventArgs e)
        {
            if (e.OldCCEPairStatus == CCE_PAIR_STATUS.PAIRING && e.CCEPairStatus == CCE_PAIR_STATUS.PAIRED)
            {
                IsEnable = ModuleContext.Instance.CCEManager.IsIEVersionOK();
            }

            if (e.CCEPairStatus == CCE_PAIR_STATUS.UNPAIRED)
            {
                alreadyInCallMeeting = null;
                MergeMeeting(latestCalendarInfoList, alreadyInCallMeeting);
            }
        }

        void CalendarManager_AlreadyJoinedMeetingChanged(object sender, AlreadyJoinedMeetingEventArgs e)
        {
            LogManager.Debug(string.Format("AlreadyJoinedMeetingEventArgs: {0}", e));
            // Joined-meeting reports are ignored while the pair status is UNPAIRED or UNKNOWN,
            // matching the reset done on UNPAIRED in the pair-status handler.
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNPAIRED && ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNKNOWN)
            {
                // Leaving is recognised when not in call and either the dial string or the meeting
                // number is empty. The first ongoing row is then marked as neither ongoing nor in
                // the calendar, and the calendar manager's ongoing flags are cleared.
                if (!e.IsInCall && (string.IsNullOrEmpty(e.DialString) || string.IsNullOrEmpty(e.MeetingNumber)))
                {
                    LogManager.Debug("Leave incall meeting");

                    alreadyInCallMeeting = null;
                    //leave incall meeting
                    CalendarInformationListItem firstItem = null;
                    try
                    {
                        // First throws InvalidOperationException when no row is ongoing; the catch
                        // turns that into null.
                        firstItem = InfoList.First(item => item.IsOngoing);
                    }
                    catch
                    {
                        firstItem = null;
                    }
                    if (firstItem != null)
                    {
                        firstItem.IsOngoing = false;
                        firstItem.IsInCalendar = false;
                        #region IEX-877
                        ModuleContext.Instance.CalendarManager.HasOnGoingMeeting = false;
                        ModuleContext.Instance.CalendarManager.OnGoingMeetingNum = string.Empty;
                        #endregion
                    }
                }

                // Runs in every paired case, including after the leave branch, so the stored state
                // follows the latest report and the list is rebuilt from it. When IsInCall is
                // false, MergeMeeting marks nothing ongoing and resets the manager's flags.
                alreadyInCallMeeting = new AlreadyJoinedMeetingEventArgs(e.MeetingNumber, e.IsInCall);
                MergeMeeting(latestCalendarInfoList, alreadyInCallMeeting);
            }
            else
            {
                LogManager.Debug("Current pair status is unpaired, do not set already joined meeting!");
            }
        }


        /// <summary>
        /// Null event arguments mean no response from the calendar: only the label changes, and the
        /// rows and cache stay as they were. Otherwise the list is cached and merged, and an empty
        /// result shows the no-meeting text.
        /// </summary>
        void CalendarManager_CalendarChanged(object sender, CalendarListEventArgs e)
        {
            if (e != null)
            {
                IsNoMeeting = false;
                latestCalendarInfoList = e.CalendarInfoList;
                MergeMeeting(latestCalendarInfoList, alreadyInCallMeeting);
                if (InfoList.Count == 0)
                {
                    IsNoMeeting = true;
                    NoMeetingLabel = StringUtils.GetString("RPD_CALENDAR_NOMEETING");
                }
            }
            else
            {
                NoMeetingLabel = StringUtils.GetString("RPD_CALENDAR_NORESPONSE");
            }
        }

        /// <summary>
        /// Rebuilds InfoList from scratch. Every calendar entry becomes a row, and when in call,
        /// the first one whose VMR code matches the joined meeting number (ignoring case) is marked
        /// ongoing. If in call with no matching entry, a conference-in-progress row is added.
        /// Ongoing rows are placed first and the rest after, each group in calendar order. For rows
        /// A, B, C where B matches an in-call meeting, the list becomes B, A, C.
        /// </summary>
        void MergeMeeting(List<CalendarInfoItem> calendarList, AlreadyJoinedMeetingEventArgs alreadyInMeeting)
        {
            try
            {
                LogManager.Debug(string.Format("Conference whether in progress: {0}", alreadyInMeeting));
                // Cleared before building, so an exception part way through leaves the list empty
                // or partly filled; the catch only logs it.
                InfoList.Clear();
                ObservableCollection<CalendarInformationListItem> newInfoList = new ObservableCollection<CalendarInformationListItem>();
                bool bConferenceInCalendar = false;
                if (calendarList != null)
                {
                    bool isOngoingSetted = false;
                    foreach (CalendarInfoItem calendarInfoItem in calendarList)
                    {
                        CalendarInformationListItem calendarItem = new CalendarInformationListItem(calendarInfoItem, false);
                        // A null VMR code never matches. bConferenceInCalendar is set on any
                        // match, even when not in call, although it is only read when in call.
                        if (alreadyInMeeting != null && calendarInfoItem.VMRCode != null && calendarInfoItem.VMRCode.Equals(alreadyInMeeting.MeetingNumber, StringComparison.InvariantCultureIgnoreCase))
                        {
                            bConferenceInCalendar = true;
                            if (alreadyInMeeting.IsInCall)
                            {
                                // Only one calendar row is marked ongoing, even if several share
                                // the joined VMR code.
                                if (!isOngoingSetted)
                                {
                                    calendarItem.IsOngoing = true;
                                    #region IEX-877
                                    ModuleContext.Instance.CalendarManager.HasOnGoingMeeting = true;
                                    ModuleContext.Instance.CalendarManager.OnGoingMeetingNum = calendarItem.VmrCode;
                                    #endregion
                                    isOngoingSetted = true;
                                }
                            }

                        }

                        newInfoList.Add(calendarItem);
                    }
                }
                // The added row is built with IsOngoing equal to IsInCall, which is true here, so
                // it is placed first and counted as in progress.
                if (alreadyInMeeting != null && alreadyInMeeting.IsInCall && !bConferenceInCalendar)
                {
                    CalendarInformationListItem inProgressItem = new CalendarInformationListItem(StringUtils.GetString("RPD_CALENDAR_CONFERENCE_IN_PROGRESS"), alreadyInMeeting.MeetingNumber, alreadyInMeeting.DialString, alreadyInMeeting.IsInCall);
                    #region IEX-877
                    ModuleContext.Instance.CalendarManager.HasOnGoingMeeting = true;
                    ModuleContext.Instance.CalendarManager.OnGoingMeetingNum = inProgressItem.VmrCode;
                    #endregion
                    // The second row constructor sets IsInCalendar to true, so it is cleared here
                    // to mark the row as not coming from the calendar.
                    inProgressItem.IsInCalendar = false;
                    newInfoList.Add(inProgressItem);
                }

                int inProgressCount = 0;
                foreach (CalendarInformationListItem calendarInfoListItem in newInfoList)
                {
                    if (calendarInfoListItem.IsOngoing)
                    {
                        LogManager.Debug(string.Format("Conference in progress: {0}", calendarInfoListItem));
                        InfoList.Add(calendarInfoListItem);
                        inProgressCount++;
                    }
                }

                foreach (CalendarInformationListItem calendarInfoListItem in newInfoList)
                {
                    if (!calendarInfoListItem.IsOngoing)
                    {
                        InfoList.Add(calendarInfoListItem);
                    }
                }

                // With no ongoing row, the calendar manager's ongoing flags are reset to keep them
                // in step with the list.
                if (inProgressCount == 0)
                {
                    #region IEX-877
                    ModuleContext.Instance.CalendarManager.HasOnGoingMeeting = false;
                    ModuleContext.Instance.CalendarManager.OnGoingMeetingNum = string.Empty;
                    #endregion
                }
                LogManager.Debug(string.Format("InfoList: {0}", InfoList));
                if (InfoList.Count == 0)
                {
                    IsNoMeeting = true;
                }
                else
                {
                    IsNoMeeting = false;
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }
        }

        /// <summary>
        /// Empties the rows, then calls StartCalendarQuery and StopCalendarQuery on the calendar
        /// manager back to back. Rows come back only through CalendarChanged.
        /// </summary>
        void initInfoList()
        {
            InfoList.Clear();
            StartCalendarQuery();
            StopCalendarQuery();
        }

        /// <summary>
        /// With CCE enabled, an UNPAIRED or UNKNOWN status falls back to the normal MakeCall
        /// command with DialStringForNormal. PAIRED joins through the CCE manager, and any other
        /// status only logs an error. With CCE disabled, the normal call is always used. MakeCall
        /// runs only if its CanExecute accepts the dial string.
        /// </summary>
        public void Join(CalendarInformationListItem item)
        {
            LogManager.DebugMethodEnter();
            if (ModuleContext.Instance.CCEManager.IsCCEEnable())
            {
                if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNPAIRED || ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNKNOWN)
                {
                    if (ViewCommands.RPDCommandManager.Instance.MakeCall.CanExecute(item.DialStringForNormal))
                    {
                        ViewCommands.RPDCommandManager.Instance.MakeCall.Execute(item.DialStringForNormal);
                    }
                    else
                    {
                        LogManager.Debug("[RPWS] Cannot make a normal call!");
                    }
                }
                else if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.PAIRED)
                {
                    #region IEX-877
                    //Set Meeting Name
                    string passcode = string.Empty;
                    // A null or empty passcode is passed to JoinMeeting as an empty string.
                    if (!string.IsNullOrEmpty(item.PassCode))
                    {
                        passcode = item.PassCode;
                    }
                    ModuleContext.Instance.CCEManager.JoinMeeting(item.VmrCode, passcode, item.DialStringForCCE, item.MeetingName);
                    // The in-progress row's localized label is not a real meeting name, so that
                    // label, like an empty name, leaves CurrentMeetingName empty.
                    if (!string.IsNullOrEmpty(item.MeetingName) && !item.MeetingName.Equals(StringUtils.GetString("RPD_CALENDAR_CONFERENCE_IN_PROGRESS")))
                    {
                        ModuleContext.Instance.CCEManager.CurrentMeetingName = item.MeetingName;
                    }
                    else
                    {
                        ModuleContext.Instance.CCEManager.CurrentMeetingName = string.Empty;
                    }
                    #endregion//IEX-877
                }
                else
                {
                    LogManager.Error(string.Format("[RPWS]Pair status incorrect, cannot place a call. CurrentPairStatus : {0}", ModuleContext.Instance.CCEManager.CurrentPairStatus));
                }
            }
            else
            {
                if (ViewCommands.RPDCommandManager.Instance.MakeCall.CanExecute(item.DialStringForNormal))
                {
                    ViewCommands.RPDCommandManager.Instance.MakeCall.Execute(item.DialStringForNormal);
                }
                else
                {
                    LogManager.Debug("[RPWS] Cannot make a normal call!");
                }
            }
            LogManager.DebugMethodExit();
        }

        public void StartCalendarQuery()
        {
            ModuleContext.Instance.CalendarManager.StartCalendarQuery();
        }

        public void StopCalendarQuery()
        {
            ModuleContext.Instance.CalendarManager.StopCalendarQuery();
        }

        /// <summary>
        /// Clears the rows only. The cached calendar list and joined state remain, so the next
        /// merge brings the rows back.
        /// </summary>
        public void ClearCalendar()
        {
            InfoList.Clear();
        }
        #endregion
    }
}
