/*
 * Wraps a calendar engine that polls a calendar server and turns its results into events for the
 * rest of the program. The constructor subscribes to the engine's dispatcher. StartCalendarQuery
 * builds the request URI and credentials from saved preferences and sign-in info. Each
 * CalendarInfoChanged callback is parsed into CalendarInfoItem objects and raised again as
 * CalendarChanged. SetAlreadyJoinedMeeting raises AlreadyJoinedMeetingChanged with args that pull
 * a bare meeting number out of a dial string.
 */
using System;
using System.Collections.Generic;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Calendar
{
    public class CalendarManager : ICalendarManager
    {
        #region Events
        public event EventHandler<CalendarListEventArgs> CalendarChanged;
        public event EventHandler<AlreadyJoinedMeetingEventArgs> AlreadyJoinedMeetingChanged;
        #endregion

        #region Public Properties
        #region HasOnGoingMeeting
        /// <summary>
        /// Only stores the flag: setting it raises no event, and the inequality check just skips a
        /// redundant assignment.
        /// </summary>
        public Boolean HasOnGoingMeeting
        {
            get
            {
                return _hasOnGoingMeeting;
            }
            set
            {
                if (_hasOnGoingMeeting != value)
                    _hasOnGoingMeeting = value;
            }
        }
        #endregion

        #region OnGoingMeetingNum
        /// <summary>
        /// Like HasOnGoingMeeting, this is a plain stored value with no change notification.
        /// </summary>
        public string OnGoingMeetingNum
        {
            get
            {
                return _onGoingMeetingNum;
            }
            set
            {
                if (_onGoingMeetingNum != value)
                    _onGoingMeetingNum = value;
            }
        }
        #endregion
        #endregion

        #region Private Variables
        private ServiceEngine.ICalendarEngine _calendarEngine;
        private ServiceEngine.ICalendarEngineEventDispatcher _calendarEventDispatcher;
        private string _onGoingMeetingNum;

        /// <summary>
        /// {0} is filled with the calendar server preference and {1} with the calendar email
        /// address; the query string after them is fixed.
        /// </summary>
        private string SERVER_URI_FORMAT = "https://{0}/cal/{1}?lookahead=60&shape=basic";

        private Boolean _hasOnGoingMeeting = false; //The flag will be true if some meetings is ongogin.

        #endregion

        #region Constructor
        /// <summary>
        /// Both arguments must be non-null because the dispatcher is subscribed to at once; from
        /// then on every CalendarInfoChanged it raises reaches this instance.
        /// </summary>
        public CalendarManager(ServiceEngine.ICalendarEngine calEngine, ServiceEngine.ICalendarEngineEventDispatcher eventDispatcher)
        {
            _calendarEngine = calEngine;
            _calendarEventDispatcher = eventDispatcher;
            _calendarEventDispatcher.CalendarInfoChanged += CalendarInfoChanged;
        }
        #endregion

        #region Public Functions

        #region StartListPolling
        public void StartCalendarQuery()
        {
            //Get the server's ip address to build the server Uri everytime when starting query 
            //in case the user have updated the server ip address.


            string value = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(Preference.PreferenceKey.CALENDAR_EXCHANGE_SERVER);
            // With no server configured the method returns without starting a query, so nothing is
            // polled.
            if (!String.IsNullOrEmpty(value))
            {
                string address = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(Preference.PreferenceKey.CALENDAR_EMAIL_ADDRESS);
                string serverUri = String.Format(SERVER_URI_FORMAT, value, address);

                int time = 10; //10 seconds
                // TryParse sets time to 0 when parsing fails, so the default has to be assigned
                // again: a preference of "30" gives 30, while "abc" or an empty value gives 10.
                if (!Int32.TryParse(ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(Preference.PreferenceKey.CALENDAR_CHECK_FOR_NEW_MESSAGE), out time))
                {
                    time = 10; //if the format is wrong, use default time 10
                }

                // Integrated login sends an empty user name and password to the engine; otherwise
                // the saved sign-in credentials are passed on.
                if (ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo._isIntegratedLogin)
                {
                    _calendarEngine.StartCalendarQuery("", "", serverUri, time);
                }
                else
                {
                    string userName = ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo._username;
                    string pwd = ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo._password;
                    _calendarEngine.StartCalendarQuery(userName, pwd, serverUri, time);
                }
            }
        }
        #endregion

        #region StopCalendarQuery
        public void StopCalendarQuery()
        {
            _calendarEngine.StopCalendarQuery();
        }
        #endregion
        #region IsCalendarEnable
        /// <summary>
        /// Returns false whenever the server connection status is not Connected, without reading
        /// the preference.
        /// </summary>
        public Boolean IsCalendarEnable()
        {
            Boolean isCalendarEnable = false;
            if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                // Boolean.Parse accepts only true or false text, ignoring case and surrounding
                // spaces, and throws for anything else, including a null value.
                isCalendarEnable = Boolean.Parse(ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceValue(Preference.PreferenceKey.CALENDAR_ENABLE_CALENDAR));
            }
            return isCalendarEnable;            
        }
        #endregion

        #region SetOnGoingMeetingInfo
        /// <summary>
        /// Event args are built only when there are subscribers, and their constructor calls
        /// IndexOf on dialString, so a null dialString then throws.
        /// </summary>
        public void SetAlreadyJoinedMeeting(String dialString, Boolean isInCall)
        {
            LogManager.Debug(String.Format("SetAlreadyJoinedMeeting invoked, AlreadyJoinedMeetingChanged: {0}", AlreadyJoinedMeetingChanged));
            if (AlreadyJoinedMeetingChanged != null)
            {
                AlreadyJoinedMeetingChanged(this, new AlreadyJoinedMeetingEventArgs(dialString, isInCall));
            }

        }
        #endregion
        #endregion

        #region Private Functions

        #region CalendarInfoChanged
        /// <summary>
        /// A statusCode of 0 takes the success path; any other code raises CalendarChanged with
        /// null event args rather than an empty list, so handlers must check e for null before
        /// reading CalendarInfoList.
        /// </summary>
        private void CalendarInfoChanged(object sender, ServiceEngine.CalendarInfoChangedEventArgs e)
        {
            if (e.CalendarInfo.statusCode == 0)
            {
                var jsonList = e.CalendarInfo.calendarList;
                List<CalendarInfoItem> calendarInfoItemList = JsonHelper.Parse(jsonList);
                if (CalendarChanged != null)
                    CalendarChanged(this, new CalendarListEventArgs(calendarInfoItemList));
            }
            else
            {
                if (CalendarChanged != null)
                    CalendarChanged(this, null);
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Holds the values for one meeting, all kept as strings; nothing here parses or checks them.
    /// </summary>
    public class CalendarInfoItem 
    {
        public CalendarInfoItem()
        {

        }
        public string Location
        {
            set;
            get;
        }
        public string MeetingName
        {
            set;
            get;
        }
        public string StartTime
        {
            set;
            get;
        }
        public string EndTime
        {
            set;
            get;
        }
        public string OrganizerName
        {
            set;
            get;
        }
        public string VMRCode
        {
            set;
            get;
        }
        public string PassCode
        {
            set;
            get;
        }
        public string DialStringForCCE
        {
            set;
            get;
        }

        public string DialStringForNormal
        {
            set;
            get;
        }
        
    }

    public class CalendarListEventArgs : EventArgs
    {
        #region Constructor
        public CalendarListEventArgs(List<CalendarInfoItem> infoList)
        {
            CalendarInfoList = infoList;
        }
        #endregion

        #region Public Properties
        public List<CalendarInfoItem> CalendarInfoList
        {
            get;
            private set;
        }
        #endregion
    }

    public class AlreadyJoinedMeetingEventArgs : EventArgs
    {
        #region Constructor
        /// <summary>
        /// Drops everything up to and including the first colon, then everything from the first at
        /// sign: "sip:1234@host" becomes "1234@host" and then "1234", while a string with neither
        /// character is used whole.
        /// </summary>
        public AlreadyJoinedMeetingEventArgs(String dialString, Boolean isInCall)
        {
            DialString = dialString;
            IsInCall = isInCall;
            //Get the meeting number from the detail dial string, exmaple: from sip9990@172.23.60.62 to 9990
            string number = dialString;
            int index = dialString.IndexOf(':');
            if (index != -1)
            {
                number = dialString.Substring(index + 1);
            }
            index = number.IndexOf('@');
            if (index != -1)
            {
                number = number.Substring(0, index);
            }
            MeetingNumber = number;
        }
        #endregion

        #region Public Properties
        public String DialString
        {
            get; 
            private set;
        }

        public String MeetingNumber
        {
            get;
            private set;
        }

        public Boolean IsInCall
        {
            get;
            private set;
        }
        #endregion
    }
}
