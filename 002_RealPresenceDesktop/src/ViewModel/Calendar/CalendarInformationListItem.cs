/*
 * Represents one row of the calendar panel: a meeting's name, organizer, detail text, VMR code,
 * passcode and two dial strings. It also carries flags for whether the meeting is ongoing, whether
 * it came from the calendar, and whether it has a VMR code. A row is built either from a calendar
 * entry, where the detail is the local start and end time followed by the VMR code, or from just a
 * name, code and dial string for a meeting in progress that is not in the calendar. Displayed
 * properties raise PropertyChanged through ViewModelBase only when their value actually changes.
 */
using System;

using RealPresenceDesktop.Utilities;

using RealPresenceDesktop.Model.Calendar;

namespace RealPresenceDesktop.ViewModel.Calendar
{
    public class CalendarInformationListItem : ViewModelBase
    {
        #region Properties
        private string meetingName;
        public string MeetingName
        {
            get
            {
                return meetingName;
            }
            set
            {
                if (meetingName != value)
                {
                    meetingName = value;
                    OnPropertyChanged("MeetingName");
                }
            }
        }
        private string meetingDetail;
        public string MeetingDetail
        {
            get
            {
                return meetingDetail;
            }
            set
            {
                if (meetingDetail != value)
                {
                    meetingDetail = value;
                    OnPropertyChanged("MeetingDetail");
                }
            }
        }
        private string meetingOrganizer;
        public string MeetingOrganizer
        {
            get
            {
                return meetingOrganizer;
            }
            set
            {
                if (meetingOrganizer != value)
                {
                    meetingOrganizer = value;
                    OnPropertyChanged("MeetingOrganizer");
                }
            }
        }

        private bool isOngoing;
        public bool IsOngoing
        {
            get
            {
                return isOngoing;
            }
            set
            {
                if (isOngoing != value)
                {
                    isOngoing = value;
                    OnPropertyChanged("IsOngoing");
                }
            }
        }
        
        private bool isInCalendar;
        public bool IsInCalendar
        {
            get
            {
                return isInCalendar;
            }
            set
            {
                if (value != isInCalendar)
                {
                    isInCalendar = value;
                    OnPropertyChanged("IsInCalendar");
                }
            }
        }

        /// <summary>
        /// VmrCode, PassCode and the two dial strings raise no change notification. The
        /// constructors fill them, and CalendarPanelViewModel reads them when matching the joined
        /// meeting and when joining.
        /// </summary>
        private string vmrCode;
        public string VmrCode
        {
            get
            {
                return vmrCode;
            }
            set
            {
                if (vmrCode != value)
                {
                    vmrCode = value;
                }
            }
        }

        private string passCode;
        public string PassCode
        {
            get
            {
                return passCode;
            }
            set
            {
                if (passCode != value)
                {
                    passCode = value;
                }
            }
        }

        /// <summary>
        /// True exactly when VmrCode is neither null nor empty; both constructors set it from that
        /// test.
        /// </summary>
        private bool isVMRValid;
        public bool IsVMRValid
        {
            get
            {
                return isVMRValid;
            }
            set
            {
                if (isVMRValid != value)
                {
                    isVMRValid = value;
                    OnPropertyChanged("IsVMRValid");
                }
            }
        }

        private string dialStringForCCE;
        public string DialStringForCCE
        {
            get
            {
                return dialStringForCCE;
            }
            set
            {
                if (dialStringForCCE != value)
                {
                    dialStringForCCE = value;
                }
            }
        }

        private string dialStringForNormal;
        public string DialStringForNormal
        {
            get
            {
                return dialStringForNormal;
            }
            set
            {
                if (dialStringForNormal != value)
                {
                    dialStringForNormal = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// bOngoing gives the initial IsOngoing; CalendarPanelViewModel passes false and marks the
        /// joined meeting afterwards. IsInCalendar is always true for rows built here.
        /// </summary>
        public CalendarInformationListItem(CalendarInfoItem item, bool bOngoing)
        {
            MeetingName = item.MeetingName;
            IsInCalendar = true;
            MeetingOrganizer = item.OrganizerName;
            IsOngoing = bOngoing;
            VmrCode = item.VMRCode;
            PassCode = item.PassCode;
            DialStringForCCE = item.DialStringForCCE;
            DialStringForNormal = item.DialStringForNormal;
            if (string.IsNullOrEmpty(VmrCode))
            {
                IsVMRValid = false;
            }
            else
            {
                IsVMRValid = true;
            }
            try
            {
                // A time range needs both times. With either one missing, the detail is just the
                // VMR code, which may itself be null or empty.
                if (!string.IsNullOrEmpty(item.StartTime) && !string.IsNullOrEmpty(item.EndTime))
                {
                    //HHmm-HHmm
                    string startTimeStr = item.StartTime.Replace("T", " ");
                    // Removing the T and Z leaves a plain date-time string, so DateTime.Parse
                    // returns an Unspecified kind, which ToLocalTime treats as UTC. A value ending
                    // T14:00:00Z therefore shows as 22:00 on a UTC+8 machine.
                    startTimeStr = startTimeStr.Replace("Z", "");
                    DateTime startTime = DateTime.Parse(startTimeStr);
                    DateTime startLocalTime = startTime.ToLocalTime();
                    
                    string endTimeStr = item.EndTime.Replace("T", " ");
                    endTimeStr = endTimeStr.Replace("Z", "");
                    DateTime endTime = DateTime.Parse(endTimeStr);
                    DateTime endLocalTime = endTime.ToLocalTime();

                    //Format HHmm - HHmm
                    string meetingTimeStr = string.Format("{0} - {1}", startLocalTime.ToShortTimeString(), endLocalTime.ToShortTimeString());
                    if (!string.IsNullOrEmpty(item.VMRCode)) //vmr code should be showed in CCE pair mode always
                    {
                        MeetingDetail = string.Format("{0} ({1})", meetingTimeStr, item.VMRCode);
                    }
                    else
                    {
                        MeetingDetail = meetingTimeStr;
                    }
                }
                else
                {
                    MeetingDetail = item.VMRCode;
                }
            }
            catch (Exception ex)
            {
                // A time string that Parse cannot read is logged and swallowed. MeetingDetail then
                // stays null, while the properties set above keep their values.
                LogManager.Exception(ex);
            }
        }

        /// <summary>
        /// Builds a row for a meeting in progress that is not in the calendar. The given dial
        /// string becomes the CCE one, and organizer and passcode stay null. IsInCalendar starts
        /// true, and MergeMeeting clears it afterwards.
        /// </summary>
        public CalendarInformationListItem(string mName, string vmrCode, string dialString, bool bOngoing)
        {
            MeetingName = mName;
            VmrCode = vmrCode;
            DialStringForCCE = dialString;
            // A normal (non-CCE) join dials the VMR code itself.
            DialStringForNormal = vmrCode;  //IEX-2484
            IsOngoing = bOngoing;
            IsInCalendar = true;
            if (string.IsNullOrEmpty(VmrCode))
            {
                IsVMRValid = false;
            }
            else
            {
                IsVMRValid = true;
            }
            MeetingDetail = vmrCode;
        }
    }
}
