/*
 * Turns pairing-state changes and device responses from ModuleContext.Instance.CCEManager into
 * bindable status, error, PIN-prompt and hang-up-confirm properties for the CCE background view,
 * and forwards volume, mute, recording and privilege data to the shared CCEMeetingToolbarViewModel
 * singleton. The constructor subscribes to pair-status, response, PIN-error and CMA connection
 * events, so every update arrives through those handlers rather than through calls from the view.
 * CCEManager_CCEPairStatusChanged stores the new status and then runs one ResponseFor* method per
 * state. Those methods and the hang-up confirm methods also show or hide the main window's
 * cceMeetingToolbar element directly. A one-second DispatcherTimer runs the elapsed-time display
 * between JOINED and UNJOINING, and ShowMessageBox keeps the last dialog so that unpairing can
 * close it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;

using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl;
using RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab;
using RealPresenceDesktop.Model.CCE.AssistEvent;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.ViewModel.CCE
{
    /// <summary>
    /// View model behind the CCE background panel; each bindable property raises PropertyChanged
    /// only when its value actually changes, so assigning the same value again never refreshes
    /// bindings.
    /// </summary>
    public class CCEBackgroundViewModel : ViewModelBase
    {
        private bool isCCEBackgroundVisible;
        private bool isPairFailed;
        private CCE_PAIR_STATUS currentCCEPairStatus;
        private string _currentMeetingNum = string.Empty;
        private string _currentMeetingName = string.Empty;
        private string _currentMeetingLastedTime;
        private string statusMessage = string.Empty;
        private string errorMessage;
        private string meetingNotificationMessage;
        private bool isMeetingNotificationVisible = false;
        private bool isInputMeetingPinCode;
        private bool isMissingPinCode;
        private bool isIENeedUpgrade;
        private bool _isConfirmHangUp = false;
        private string _hangUpConfirmTip;
        /// <summary>
        /// Elapsed time of the current meeting, built up by the timer one Interval per tick and
        /// reset to zero each time JOINED is entered.
        /// </summary>
        private System.TimeSpan meetingLastedTime;
        /// <summary>
        /// Dispatcher timer created once in the constructor; started in ResponseForJoined and
        /// stopped on UNJOINING, so the counter runs only in between.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer meetingLastsTimer;
        private ObservableCollection<LocationAndEpListItem> epListInOneRoom;
        /// <summary>
        /// Most recent dialog from ShowMessageBox; ResponseForUnpairied checks it to dismiss a
        /// still-active prompt when the pairing ends.
        /// </summary>
        private CustomMessageBox messageBox;

        public bool IsCCEBackgroundVisible
        {
            get { return isCCEBackgroundVisible; }
            set
            {
                if (isCCEBackgroundVisible != value)
                {
                    isCCEBackgroundVisible = value;
                    this.OnPropertyChanged("IsCCEBackgroundVisible");
                }
            }
        }

        /// <summary>
        /// Returns the toolbar singleton so bindings reach the same instance that the response
        /// handlers below update.
        /// </summary>
        public CCEMeetingToolbarViewModel MeetingToolbarVM
        {
            get
            {
                return CCEMeetingToolbarViewModel.Instance;
            }
        }

        public bool IsPairFailed
        {
            get { return isPairFailed; }
            set
            {
                if (isPairFailed != value)
                {
                    isPairFailed = value;
                    this.OnPropertyChanged("IsPairFailed");
                }
            }
        }

        public CCE_PAIR_STATUS CurrentCCEPairStatus
        {
            get { return currentCCEPairStatus; }
            set
            {
                if (currentCCEPairStatus != value)
                {
                    currentCCEPairStatus = value;
                    this.OnPropertyChanged("CurrentCCEPairStatus");
                }
            }
        }

        public string CurrentMeetingNum
        {
            get { return _currentMeetingNum; }
            set
            {
                if (_currentMeetingNum != value)
                {
                    _currentMeetingNum = value;
                    this.OnPropertyChanged("CurrentMeetingNum");
                }
            }
        }

        public string CurrentMeetingName
        {
            get { return _currentMeetingName; }
            set
            {
                if (_currentMeetingName != value)
                {
                    _currentMeetingName = value;
                    this.OnPropertyChanged("CurrentMeetingName");
                }
            }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                if (statusMessage != value)
                {
                    statusMessage = value;
                    this.OnPropertyChanged("StatusMessage");
                }
            }
        }

        public string CurrentMeetingLastedTime
        {
            get
            {
                return _currentMeetingLastedTime;
            }
            set
            {
                if (_currentMeetingLastedTime != value)
                {
                    _currentMeetingLastedTime = value;
                    this.OnPropertyChanged("CurrentMeetingLastedTime");
                }
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    this.OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public string MeetingNotificationMessage
        {
            get { return meetingNotificationMessage; }
            // Changing the message also forces IsMeetingNotificationVisible to true; assigning the
            // text already stored leaves the flag alone, so a hidden notification is not shown
            // again by repeating the same text.
            set
            {
                if (meetingNotificationMessage != value)
                {
                    meetingNotificationMessage = value;
                    this.IsMeetingNotificationVisible = true;
                    this.OnPropertyChanged("MeetingNotificationMessage");
                }
            }
        }

        public bool IsMeetingNotificationVisible
        {
            get { return isMeetingNotificationVisible; }
            set
            {
                if (isMeetingNotificationVisible != value)
                {
                    isMeetingNotificationVisible = value;
                    this.OnPropertyChanged("IsMeetingNotificationVisible");
                }
            }
        }

        public bool IsInputMeetingPinCode
        {
            get { return isInputMeetingPinCode; }
            set
            {
                if (isInputMeetingPinCode != value)
                {
                    isInputMeetingPinCode = value;
                    this.OnPropertyChanged("IsInputMeetingPinCode");
                }
            }
        }

        public bool IsMissingPinCode
        {
            get { return isMissingPinCode; }
            set
            {
                if (isMissingPinCode != value)
                {
                    isMissingPinCode = value;
                    this.OnPropertyChanged("IsMissingPinCode");
                }
            }
        }

        public bool IsIENeedUpgrade
        {
            get { return isIENeedUpgrade; }
            set
            {
                if (isIENeedUpgrade != value)
                {
                    isIENeedUpgrade = value;
                    this.OnPropertyChanged("IsIENeedUpgrade");
                }
            }
        }

        public bool IsConfirmHangUp
        {
            get { return _isConfirmHangUp; }
            set
            {
                if (_isConfirmHangUp != value)
                {
                    _isConfirmHangUp = value;
                    this.OnPropertyChanged("IsConfirmHangUp");
                }
            }
        }

        public string HangUpConfirmTip
        {
            get { return _hangUpConfirmTip; }
            set
            {
                if (_hangUpConfirmTip != value)
                {
                    _hangUpConfirmTip = value;
                    this.OnPropertyChanged("HangUpConfirmTip");
                }
            }
        }

        public ObservableCollection<LocationAndEpListItem> EpListInOneRoom
        {
            get { return epListInOneRoom; }
            set
            {
                if (this.epListInOneRoom != value)
                {
                    this.epListInOneRoom = value;
                    this.OnPropertyChanged("EpListInOneRoom");
                }
            }
        }

        /// <summary>
        /// Subscribes the handlers to the CCE manager and the CMA connection status, then prepares
        /// a one-second timer that does not start here.
        /// </summary>
        public CCEBackgroundViewModel()
        {
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += CCEManager_CCEPairStatusChanged;
            ModuleContext.Instance.CCEManager.CCEResponseReceived += CCEManager_CCEResponseReceived;
            ModuleContext.Instance.CCEManager.CCEMeetingPinError += CCEManager_CCEMeetingPinError;
            // A CMA disconnect clears the pair-failure state through the handler below.
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += CMAServerConnectionStatus_ConnectionStatusChanged;

            meetingLastsTimer = new System.Windows.Threading.DispatcherTimer();
            meetingLastsTimer.Interval = System.TimeSpan.FromSeconds(1);
            // The timer is only configured here; ResponseForJoined calls Start after resetting
            // meetingLastedTime.
            meetingLastsTimer.Tick += meetingLastsTimer_Tick;

            meetingLastedTime = new System.TimeSpan(0, 0, 0);
            messageBox = new CustomMessageBox();
        }

        /// <summary>
        /// When the CMA server connection drops, any pair-failure flag and error text are cleared;
        /// every other connection status leaves them untouched.
        /// </summary>
        private void CMAServerConnectionStatus_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == RealPresenceDesktop.Model.ServerConnectionManage.ServerConnectionStatus.Disconnected)
            {
                this.IsPairFailed = false;
                this.ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Runs on the UI thread because it is a DispatcherTimer, so the bound string can be set
        /// directly. It adds the Interval for each tick instead of reading a clock, so the display
        /// counts ticks. After 65 ticks the TimeSpan is 1 minute 5 seconds, and ToString gives
        /// "00:01:05".
        /// </summary>
        private void meetingLastsTimer_Tick(object sender, System.EventArgs e)
        {
            meetingLastedTime = meetingLastedTime.Add(meetingLastsTimer.Interval);
            CurrentMeetingLastedTime = meetingLastedTime.ToString();
        }

        /// <summary>
        /// Dispatches on the exact runtime type of e.Response, so a subclass of a listed type
        /// matches no branch and is ignored. The three status families are lists of items in which
        /// entries with no explicit object are skipped. Volume and mute come from
        /// StatusChangeIndication and StatusResponse. Capabilities come from StatusIndication and
        /// StatusResponse. Only StatusResponse carries the in-call state on to the calendar.
        /// </summary>
        private void CCEManager_CCEResponseReceived(object sender, CCEResponseReceivedEventArgs e)
        {
            if (e.Response.GetType() == typeof(StatusChangeIndication))
            {
                foreach (StatusChangeIndicationResponse response in (e.Response as StatusChangeIndication).value.responses)
                {
                    // Items whose explicit response object is null are skipped so the type checks
                    // below never run on null.
                    object explicitResponseObject = response.GetExplicitResponseObject();

                    if (explicitResponseObject == null)
                    {
                        continue;
                    }

                    Type objectType = explicitResponseObject.GetType();

                    // Only volume level and audio mute change anything here; the other listed
                    // types fall through with no effect.
                    if (objectType == typeof(VolumeLevelResponse))
                    {
                        CCEMeetingToolbarViewModel.Instance.Volume = (explicitResponseObject as VolumeLevelResponse).volumeLevel;
                    }
                    else if (objectType == typeof(AudioMuteStatusResponse))
                    {
                        CCEMeetingToolbarViewModel.Instance.IsMicMute = (explicitResponseObject as AudioMuteStatusResponse).isMuted;
                    }
                    else if (objectType == typeof(VideoMuteStatusResponse))
                    {
                        // not processed now. 
                    }
                    else if (objectType == typeof(CallStatusResponse))
                    {
                        // not processed now. 
                    }
                    else if (objectType == typeof(EpInactivityResponse))
                    {
                        // not processed now. 
                    }
                }
            }
            else if (e.Response.GetType() == typeof(StatusIndication))
            {
                foreach (StatusIndicationResponse response in (e.Response as StatusIndication).value.responses)
                {
                    object explicitResponseObject = response.GetExplicitResponseObject();

                    if (explicitResponseObject == null)
                    {
                        continue;
                    }

                    Type objectType = explicitResponseObject.GetType();

                    if (objectType == typeof(VolumeRangeStatusResponse))
                    {
                        // not processed now. 
                    }
                    else if (objectType == typeof(EpctrlCapabilitiesResponse))
                    {
                        // Capabilities decide whether the toolbar lets the user mute the
                        // microphone and change the volume; each privilege is passed to the
                        // toolbar separately.
                        bool micMutePrivilege = (explicitResponseObject as EpctrlCapabilitiesResponse).CanSetAudioMute();
                        CCEMeetingToolbarViewModel.Instance.SetMuteMicphonePrivilege(micMutePrivilege);

                        bool volumeChangePrivilege = (explicitResponseObject as EpctrlCapabilitiesResponse).CanSetVolume();
                        CCEMeetingToolbarViewModel.Instance.SetVolumeChangePrivilege(volumeChangePrivilege);
                    }
                }
            }
            else if (e.Response.GetType() == typeof(StatusResponse))
            {
                foreach (BasicStatusResponse response in (e.Response as StatusResponse).value.responses)
                {
                    object explicitResponseObject = response.GetExplicitResponseObject();

                    if (explicitResponseObject == null)
                    {
                        continue;
                    }

                    Type objectType = explicitResponseObject.GetType();

                    // Same volume and mute handling as the change-indication branch, so a full
                    // status poll and an incremental change update the toolbar in the same way.
                    if (objectType == typeof(VolumeLevelResponse))
                    {
                        CCEMeetingToolbarViewModel.Instance.Volume = (explicitResponseObject as VolumeLevelResponse).volumeLevel;
                    }
                    else if (objectType == typeof(AudioMuteStatusResponse))
                    {
                        CCEMeetingToolbarViewModel.Instance.IsMicMute = (explicitResponseObject as AudioMuteStatusResponse).isMuted;
                    }
                    else if (objectType == typeof(VideoMuteStatusResponse))
                    {
                        // not processed now. 
                    }
                    else if (objectType == typeof(CallStatusResponse))
                    {
                        // The call's destination and in-call flag go to the calendar manager,
                        // which records whether that dialed meeting is already joined.
                        bool isInCall = (explicitResponseObject as CallStatusResponse).callInfo.isInCall;
                        string dialstring = (explicitResponseObject as CallStatusResponse).callInfo.destinationCall;
                        ModuleContext.Instance.CalendarManager.SetAlreadyJoinedMeeting(dialstring, isInCall);
                    }
                    else if (objectType == typeof(EpInactivityResponse))
                    {
                        // not processed now. 
                    }
                    else if (objectType == typeof(VolumeRangeStatusResponse))
                    {
                        // not processed now. 
                    }
                    else if (objectType == typeof(EpctrlCapabilitiesResponse))
                    {
                        bool micMutePrivilege = (explicitResponseObject as EpctrlCapabilitiesResponse).CanSetAudioMute();
                        CCEMeetingToolbarViewModel.Instance.SetMuteMicphonePrivilege(micMutePrivilege);

                        bool volumeChangePrivilege = (explicitResponseObject as EpctrlCapabilitiesResponse).CanSetVolume();
                        CCEMeetingToolbarViewModel.Instance.SetVolumeChangePrivilege(volumeChangePrivilege);
                    }
                }
            }
            else if (e.Response.GetType() == typeof(JoinResponse))
            {
                // Join responses need no handling here; pairing and joining progress arrives
                // through the pair-status event instead.
                return;
            }
            else if (e.Response.GetType() == typeof(MeetingStatusNotification))
            {
                // A meeting-status notification wraps a single payload, not a list, so there is no
                // loop here.
                object explicitResponseObject = (e.Response as MeetingStatusNotification).value.GetExplicitResponseObject();

                Type objectType = explicitResponseObject.GetType();

                if (objectType == typeof(RecordingNotification))
                {
                    // The recording flag and the recording-control privilege both go to the
                    // toolbar so it can show and enable its recording control.
                    CCEMeetingToolbarViewModel.Instance.IsRecording = (explicitResponseObject as RecordingNotification).value.status;
                }
                else if (objectType == typeof(PrivilegesNotification))
                {
                    CCEMeetingToolbarViewModel.Instance.SetRecordingPrivilege((explicitResponseObject as PrivilegesNotification).value.RecordingCtrl);
                }
                else if (objectType == typeof(RestartNeededNotification))
                {
                    // The restart message is shown before RestartRPD is called, so the user is
                    // told before the application restarts.
                    CustomMessageBoxHelper.Show(StringUtils.GetString("RPD_CCE_RESTART_MESSAGE"), StringUtils.GetString("RPD_CCE_CONFIRM_CAPTOIN"), MessageBoxButton.OK);
                    Util.RestartRPD();
                }
            }
            else if (e.Response.GetType() == typeof(RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab.Error))
            {
                // Error info show by MeetingCollab.ErrorInfo, not Error. 
                return;
            }
            else if (e.Response.GetType() == typeof(RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab.ErrorInfo))
            {
                // The failure flag is raised only when the manager reports a move from PAIRING
                // straight to UNPAIRED, meaning the pairing attempt itself failed; in every other
                // state the description is shown without marking pairing as failed.
                if (ModuleContext.Instance.CCEManager.LastPairStatus == CCE_PAIR_STATUS.PAIRING && ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNPAIRED)
                {
                    this.IsPairFailed = true;
                    this.ErrorMessage = (e.Response as RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab.ErrorInfo).errorDescription;
                }
                else
                {
                    // Both branches set the same description; they differ only in IsPairFailed,
                    // which the view uses to tell a failed pairing apart from other errors.
                    this.IsPairFailed = false;
                    this.ErrorMessage = (e.Response as RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab.ErrorInfo).errorDescription;
                }
            }
            else if (e.Response.GetType() == typeof(DropDownEventArgs))
            {
                // The unpair offer is only made while some pairing exists, meaning not UNPAIRED
                // and not UNKNOWN. A duplicate login gets its own wording. ShowMessageBox
                // is modal, so this handler waits for the user's answer.
                if (ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNPAIRED && ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNKNOWN)
                {
                    string message = string.Empty;

                    if ((e.Response as DropDownEventArgs).Reason == DROP_DOWM_REASON.DUPLICATE_USER_LOGIN)
                    {
                        message = StringUtils.GetString("RPD_CCE_DROP_DOWN_DUPLICATE_USER_LOGIN_UNPAIR_CONFIRM_MESSAGE");
                    }
                    else
                    {
                        message = StringUtils.GetString("RPD_CCE_DROP_DOWN_UNPAIR_CONFIRM_MESSAGE");
                    }

                    MessageBoxResult result = ShowMessageBox(message, StringUtils.GetString("RPD_CCE_DROP_DOWN_UNPAIR_CONFIRM_CAPTION"), MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {
                        // Only a Yes answer unpairs; No or closing the dialog keeps the current
                        // pairing.
                        this.CCEUnpair();
                    }
                }
            }
            else if (e.Response.GetType() == typeof(MeetingEndedEventArgs))
            {
                // "Meeting has ended" dialog displays only when CCE is in call
                if (ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNPAIRED
                    && ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNKNOWN
                    && CCEStatusManager.Instance.PairStatus != CCE_PAIR_STATUS.JOINING)
                {
                    MessageBoxResult result = ShowMessageBox(StringUtils.GetString("RPD_CCE_MEETING_END_UNPAIR_CONFIRM_MESSAGE"), StringUtils.GetString("RPD_CCE_DROP_DOWN_UNPAIR_CONFIRM_CAPTION"), MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {
                        this.CCEUnpair();
                    }
                }
            }
        }

        /// <summary>
        /// Handles every pair-status transition raised by the CCE manager; the old status is passed
        /// only to the PAIRED case, where it decides whether the error text is cleared.
        /// </summary>
        private void CCEManager_CCEPairStatusChanged(object sender, CCEPairStatusChangedEventArgs e)
        {
            // The new status is stored before the per-state handling runs, so bindings already see
            // it. UNKNOWN and any status not listed below change only this property.
            this.CurrentCCEPairStatus = e.CCEPairStatus;

            switch (e.CCEPairStatus)
            {
                case CCE_PAIR_STATUS.UNPAIRED:
                    this.ResponseForUnpairied();
                    break;
                case CCE_PAIR_STATUS.PAIRING:
                    this.ResponseForPairing();
                    break;
                case CCE_PAIR_STATUS.PAIRED:
                    this.ResponseForPaired(e.OldCCEPairStatus);
                    break;
                case CCE_PAIR_STATUS.JOINING:
                    this.ResponseForJoining();
                    break;
                case CCE_PAIR_STATUS.JOINED:
                    this.ResponseForJoined();
                    break;
                case CCE_PAIR_STATUS.UNJOINING:
                    // Leaving a meeting stops the elapsed counter and blanks its display. It also
                    // brings the toolbar back if the hang-up confirmation had removed it from the
                    // layout.
                    meetingLastsTimer.Stop();
                    this.CurrentMeetingLastedTime = string.Empty;
                    HideHangUpConfirm();
                    break;
            }
        }

        /// <summary>
        /// PIN errors are acted on only while the manager is JOINING; outside that state they are
        /// dropped so no PIN prompt appears in a meeting or while unpaired.
        /// </summary>
        private void CCEManager_CCEMeetingPinError(object sender, CCEMeetingPinCodeErrorEventArgs e)
        {
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.JOINING)
            {
                // The PIN prompt opens for any error type, but only MISSING and WRONG set
                // IsMissingPinCode; any other type leaves it as it was.
                this.IsInputMeetingPinCode = true;
                if (e.ErrorType == CCE_MEETING_PIN_CODE_ERROR_TYPE.MISSING_PIN_CODE)
                {
                    this.IsMissingPinCode = true;
                }
                else if (e.ErrorType == CCE_MEETING_PIN_CODE_ERROR_TYPE.WRONG_PIN_CODE)
                {
                    this.IsMissingPinCode = false;
                }
            }
        }

        /// <summary>
        /// Entering PAIRING shows the localized panel title followed by "..." as progress text,
        /// clears earlier failures and hides the CCE web view.
        /// </summary>
        private void ResponseForPairing()
        {
            this.StatusMessage = StringUtils.GetString("RPD_CCE_PANELTITLE") + "...";
            this.IsPairFailed = false;
            this.ErrorMessage = string.Empty;

            ViewUtils.ShowCCEWebView(false);
        }

        /// <summary>
        /// Entering PAIRED clears the meeting number and name and closes the PIN prompt and hang-up
        /// confirmation. It also collapses the toolbar, which is how a finished meeting returns to
        /// the idle paired view.
        /// </summary>
        private void ResponseForPaired(CCE_PAIR_STATUS oldStatus)
        {
            this.StatusMessage = string.Empty;
            this.IsPairFailed = false;
            this.CurrentMeetingNum = string.Empty;
            this.CurrentMeetingName = string.Empty;
            // Error text is cleared only on a fresh pairing from PAIRING, so an error raised while
            // returning from a meeting stays visible.
            if (oldStatus == CCE_PAIR_STATUS.PAIRING)
            {
                ErrorMessage = string.Empty;
            }

            // The IE check can only raise IsIENeedUpgrade here; ShowHangUpConfirm sets it to
            // false.
            if (!ModuleContext.Instance.CCEManager.IsIEVersionOK())
            {
                this.IsIENeedUpgrade = true;
            }

            this.IsInputMeetingPinCode = false;

            // HideHangUpConfirm makes the toolbar visible and puts it back in the grid, and the
            // following step then collapses it. This order leaves the toolbar in the layout but
            // not shown.
            HideHangUpConfirm();

            if (ViewUtils.WPFWindow().cceMeetingToolbar != null)
            {
                ViewUtils.WPFWindow().cceMeetingToolbar.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Entering UNPAIRED clears the meeting details and the PIN prompt and resets the toolbar
        /// view model for the unpaired state. It then hides the toolbar and closes any dialog that
        /// is still active.
        /// </summary>
        private void ResponseForUnpairied()
        {
            this.StatusMessage = string.Empty;
            this.CurrentMeetingNum = string.Empty;
            this.CurrentMeetingName = string.Empty;
            // The backing field is written directly, so no PropertyChanged event is raised for
            // IsIENeedUpgrade here.
            this.isIENeedUpgrade = false;
            this.IsInputMeetingPinCode = false;

            CCEMeetingToolbarViewModel.Instance.ResetForUnpaired();

            HideHangUpConfirm();

            if (ViewUtils.WPFWindow().cceMeetingToolbar != null)
            {
                ViewUtils.WPFWindow().cceMeetingToolbar.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Closes the last dialog from ShowMessageBox if it is still the active window, such as
            // an unpair prompt that is still open when the pairing ends.
            if (messageBox.IsActive)
            {
                messageBox.Close();
            }
        }

        /// <summary>
        /// Shows the dialing text with the manager's current meeting number filled into the
        /// RPD_DIALING_TO format, sets the toolbar buttons for joining and closes any PIN prompt.
        /// </summary>
        private void ResponseForJoining()
        {
            string callingNumber = ModuleContext.Instance.CCEManager.CurrentMeetingNumber;

            this.StatusMessage = String.Format(StringUtils.GetString("RPD_DIALING_TO"), callingNumber);
            this.IsPairFailed = false;
            this.ErrorMessage = string.Empty;

            CCEMeetingToolbarViewModel.Instance.SetButtonEnableForJoining();

            this.IsInputMeetingPinCode = false;
        }

        /// <summary>
        /// Entering JOINED clears status and errors. It hides the CCE web view for P2P calls and
        /// shows it for every other call type, enables the in-call toolbar buttons and starts the
        /// elapsed timer.
        /// </summary>
        private void ResponseForJoined()
        {
            this.StatusMessage = string.Empty;
            this.IsPairFailed = false; 
            this.ErrorMessage = string.Empty; 

            if (ModuleContext.Instance.CCEManager.GetCCECallType() == CCE_CALL_TYPE.P2P_CALL)
            {
                ViewUtils.ShowCCEWebView(false);
            }
            else
            {
                ViewUtils.ShowCCEWebView(true);
            }

            CCEMeetingToolbarViewModel.Instance.SetButtonEnableForJoined();

            this.CurrentMeetingNum = ModuleContext.Instance.CCEManager.CurrentMeetingNumber;
            // For a P2P call the status line shows the meeting name from the manager in place of
            // the dialing text; otherwise StatusMessage stays empty from the first step of this
            // method.
            if (this.MeetingToolbarVM.IsP2PCall)
            {
                this.StatusMessage = ModuleContext.Instance.CCEManager.CurrentMeetingName;
            }
            else if (ModuleContext.Instance.CCEManager.GetCCECallType() == CCE_CALL_TYPE.DIAL_OUT_CALL && this.MeetingToolbarVM.IsP2PCall)
            {
                this.StatusMessage = string.Empty;
            }

            // The counter is reset before Start so a rejoin begins from zero and the first tick
            // shows "00:00:01".
            meetingLastedTime = new System.TimeSpan(0, 0, 0);
            meetingLastsTimer.Start();

        }

        private void ResponseForHangUp()
        {
            this.StatusMessage = string.Empty;
            this.IsPairFailed = false;
            this.ErrorMessage = string.Empty;
            this.CurrentMeetingNum = string.Empty;
            this.CurrentMeetingName = string.Empty;
        }

        /// <summary>
        /// Clears the error and closes the PIN prompt before handing the PIN to the manager, so a
        /// later PIN error event can open the prompt again.
        /// </summary>
        public void RetryJoinMeeting(string meetingPinCode)
        {
            this.ErrorMessage = string.Empty;
            this.IsInputMeetingPinCode = false;

            ModuleContext.Instance.CCEManager.RetryJoinMeeting(meetingPinCode);
        }

        /// <summary>
        /// Shows the hang-up confirmation in place of the toolbar. It clears the IE-upgrade and PIN
        /// overlays, hides the toolbar and removes it from rootLayoutGrid. The Contains check makes
        /// a repeated call harmless.
        /// </summary>
        public void ShowHangUpConfirm()
        {
            LogManager.Debug("CCE meeting hangup tip view show");

            this.IsIENeedUpgrade = false;
            this.IsInputMeetingPinCode = false;
            this.IsConfirmHangUp = true;
            this.HangUpConfirmTip = StringUtils.GetString("RPD_CCE_HANGUPTIPS");

            if (ViewUtils.WPFWindow().cceMeetingToolbar != null)
            {
                ViewUtils.WPFWindow().cceMeetingToolbar.Visibility = System.Windows.Visibility.Hidden;
                if (ViewUtils.WPFWindow().rootLayoutGrid.Children.Contains(ViewUtils.WPFWindow().cceMeetingToolbar))
                {
                    ViewUtils.WPFWindow().rootLayoutGrid.Children.Remove(ViewUtils.WPFWindow().cceMeetingToolbar);
                }
            }
        }

        /// <summary>
        /// Reverses ShowHangUpConfirm. The Contains check stops the toolbar from being added twice,
        /// which WPF rejects for an element that already has a parent. Pair-state handlers call it
        /// as well, so it must work when no confirmation is showing.
        /// </summary>
        public void HideHangUpConfirm()
        {
            LogManager.Debug("CCE meeting hangup tip view hide");
            this.IsConfirmHangUp = false;
            this.HangUpConfirmTip = string.Empty;

            if (ViewUtils.WPFWindow().cceMeetingToolbar != null)
            {
                ViewUtils.WPFWindow().cceMeetingToolbar.Visibility = System.Windows.Visibility.Visible;
                if (!ViewUtils.WPFWindow().rootLayoutGrid.Children.Contains(ViewUtils.WPFWindow().cceMeetingToolbar))
                {
                    ViewUtils.WPFWindow().rootLayoutGrid.Children.Add(ViewUtils.WPFWindow().cceMeetingToolbar);
                }
            }
        }

        /// <summary>
        /// Only asks the manager to hang up; the resulting UNJOINING and later status events do the
        /// UI cleanup.
        /// </summary>
        public void CCEHangUp()
        {
            ModuleContext.Instance.CCEManager.HangUp();
        }

        /// <summary>
        /// Only asks the manager to unpair; the view resets when the UNPAIRED status event arrives.
        /// </summary>
        public void CCEUnpair()
        {
            ModuleContext.Instance.CCEManager.Unpair();
        }

        /// <summary>
        /// Builds a new dialog for each call and stores it in messageBox so unpairing can close it.
        /// The dialog is owned by the main window and shown with ShowDialog, so the caller waits
        /// here. The result is whatever the dialog set when it closed.
        /// </summary>
        private MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton buttons)
        {
            messageBox = new CustomMessageBox();
            messageBox.tbTitle.Text = caption;
            messageBox.tbMessage.Text = message;
            messageBox.Buttons = buttons;
            messageBox.Owner = ViewUtils.WPFWindow();
            messageBox.ShowDialog();

            return messageBox.Result;
        }      
    }
}
