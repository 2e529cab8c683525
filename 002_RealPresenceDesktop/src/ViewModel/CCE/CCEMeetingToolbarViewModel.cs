/*
 * Holds the in-meeting toolbar state as change-notifying properties for binding: mic mute,
 * recording, the volume panel, the volume level and whether each control is enabled. Enablement
 * comes from three cached privilege flags that the Set*Privilege methods store and apply at once
 * only while the pair status is JOINED; SetButtonEnableForJoined copies them out later according
 * to the call type. The mic and recording toggles do not flip local state; they ask CCEManager for
 * the opposite of the current value. One shared instance is reached through Instance, and the two
 * Reset methods undo state when leaving a meeting or unpairing.
 */
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;

using ConfigurationModule = RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.ViewModel.CCE
{
    public class CCEMeetingToolbarViewModel : ViewModelBase
    {
        private bool isMicMute = false;

        /// <summary>
        /// Like every property here, the setter raises PropertyChanged only when the value actually
        /// differs, so assigning the same value produces no notification.
        /// </summary>
        public bool IsMicMute
        {
            get { return isMicMute; }
            set
            {
                if (isMicMute != value)
                {
                    isMicMute = value;
                    OnPropertyChanged("IsMicMute");
                }
            }
        }

        private bool isMicMuteEnable = false;

        public bool IsMicMuteEnable
        {
            get { return isMicMuteEnable; }
            set
            {
                if (isMicMuteEnable != value)
                {
                    isMicMuteEnable = value;
                    OnPropertyChanged("IsMicMuteEnable");
                }
            }
        }

        private bool isRecording = false;

        public bool IsRecording
        {
            get { return isRecording; }
            set
            {
                if (isRecording != value)
                {
                    isRecording = value;
                    OnPropertyChanged("IsRecording");
                }
            }
        }

        private bool isChangeVolume = false;

        public bool IsChangeVolume
        {
            get { return isChangeVolume; }
            set
            {
                if (isChangeVolume != value)
                {
                    isChangeVolume = value;
                    OnPropertyChanged("IsChangeVolume");
                }
            }
        }

        /// <summary>
        /// Starts at 10; SetVolume truncates it to an int before sending, so 10.7 is sent as 10.
        /// </summary>
        private float volume = 10;
        public float Volume
        {
            get { return volume; }
            set
            {
                if (volume != value)
                {
                    volume = value;
                    OnPropertyChanged("Volume");
                }
            }
        }

        private bool isRecordingEnable = false;

        public bool IsRecordingEnable
        {
            get { return isRecordingEnable; }
            set
            {
                if (isRecordingEnable != value)
                {
                    isRecordingEnable = value;
                    OnPropertyChanged("IsRecordingEnable");
                }
            }
        }

        private bool isChangeVolumeEnable = false;
        public bool IsChangeVolumeEnable
        {
            get { return isChangeVolumeEnable; }
            set
            {
                if (isChangeVolumeEnable != value)
                {
                    isChangeVolumeEnable = value;
                    OnPropertyChanged("IsChangeVolumeEnable");
                }
            }
        }

        private bool isRpwsWebViewVisible = false;

        public bool IsRpwsWebViewVisible
        {
            get { return isRpwsWebViewVisible; }
            set
            {
                if (isRpwsWebViewVisible != value)
                {
                    isRpwsWebViewVisible = value;
                    OnPropertyChanged("IsRpwsWebViewVisible");
                }
            }
        }

        private bool isP2PCall = false;

        public bool IsP2PCall
        {
            get { return isP2PCall; }
            set {
                if(isP2PCall!=value)
                {
                    isP2PCall = value;
                    OnPropertyChanged("IsP2PCall");
                }
            }
        }

        /// <summary>
        /// Cached privileges that outlive each meeting, so a value received before JOINED can be
        /// applied later by SetButtonEnableForJoined; only ResetForUnpaired clears them.
        /// </summary>
        private bool recordingPrivilegeFromRPWS = false;
        private bool muteMicphonePrivilegeFromPRWS = false;
        private bool volumeChangePrivilegeFromRPWS = false;

        #region Singleton

        private static CCEMeetingToolbarViewModel instance;
        /// <summary>
        /// The private constructor makes Instance the only way to obtain this view model.
        /// </summary>
        private CCEMeetingToolbarViewModel()
        {

        }

        public static CCEMeetingToolbarViewModel Instance
        {
            get
            {
                // The instance is created lazily on first access and then reused for every later
                // call.
                if (instance == null)
                {
                    instance = new CCEMeetingToolbarViewModel();
                }

                return instance;
            }
        }
        #endregion

        /// <summary>
        /// The privilege is always stored, but the button is updated only when already JOINED; for
        /// example, a value that arrives while JOINING waits until SetButtonEnableForJoined applies
        /// it.
        /// </summary>
        public void SetRecordingPrivilege(bool bEnable)
        {
            recordingPrivilegeFromRPWS = bEnable;

            if(ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.JOINED)
            {
                IsRecordingEnable = recordingPrivilegeFromRPWS;
            }
        }

        public void SetMuteMicphonePrivilege(bool bEnable)
        {
            muteMicphonePrivilegeFromPRWS = bEnable;

            if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.JOINED)
            {
                IsMicMuteEnable = muteMicphonePrivilegeFromPRWS;
            }
        }

        public void SetVolumeChangePrivilege(bool bEnable)
        {
            volumeChangePrivilegeFromRPWS = bEnable;

            if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.JOINED)
            {
                IsChangeVolumeEnable = volumeChangePrivilegeFromRPWS;
            }
        }

       /// <summary>
       /// Sends the negation of IsMicMute to the manager; IsMicMute itself is not changed by this
       /// method.
       /// </summary>
       public void ToggleMuteMicphone()
        {
            ModuleContext.Instance.CCEManager.MuteMicphone(!IsMicMute);
        }

        /// <summary>
        /// Like the mic toggle, this requests the opposite of IsRecording from the manager and
        /// leaves IsRecording untouched here.
        /// </summary>
        public void ToggleRecording()
        {
            ModuleContext.Instance.CCEManager.DoRecording(!IsRecording);
        }

        /// <summary>
        /// A purely local toggle of the volume panel flag, with no call to the manager.
        /// </summary>
        public void ToggleVolume()
        {
            IsChangeVolume = !IsChangeVolume;
        }

        public void SetVolume()
        {
            // The float Volume is cast to int, which truncates toward zero.
            ModuleContext.Instance.CCEManager.SetVolume((int)Volume);
        }

        /// <summary>
        /// Disables all three controls during joining but keeps the cached privileges, so they can
        /// be restored once joined.
        /// </summary>
        public void SetButtonEnableForJoining()
        {
            IsRecordingEnable = false;
            IsChangeVolumeEnable = false;
            IsMicMuteEnable = false;
        }

        /// <summary>
        /// Maps the call type to button state: click-to-join and dial-out both apply all three
        /// privileges, while P2P sets IsP2PCall and keeps recording disabled whatever its
        /// privilege. Any other call type leaves every property, including IsP2PCall, unchanged.
        /// </summary>
        public void SetButtonEnableForJoined()
        {
            CCE_CALL_TYPE status = ModuleContext.Instance.CCEManager.GetCCECallType();
            if(status == CCE_CALL_TYPE.CLICK_TO_JOIN_CALL)
            {
                IsP2PCall = false;

                IsRecordingEnable = recordingPrivilegeFromRPWS;
                IsChangeVolumeEnable = volumeChangePrivilegeFromRPWS;
                IsMicMuteEnable = muteMicphonePrivilegeFromPRWS;

            }
            else if(status == CCE_CALL_TYPE.DIAL_OUT_CALL)
            {
                IsP2PCall = false;

                IsRecordingEnable = recordingPrivilegeFromRPWS;
                IsChangeVolumeEnable = volumeChangePrivilegeFromRPWS;
                IsMicMuteEnable = muteMicphonePrivilegeFromPRWS;
            }
            else if(status == CCE_CALL_TYPE.P2P_CALL)
            {
                IsP2PCall = true;

                IsRecordingEnable = false;
                IsChangeVolumeEnable = volumeChangePrivilegeFromRPWS;
                IsMicMuteEnable = muteMicphonePrivilegeFromPRWS;
            }
        }

        public void HangUp()
        {
            // While still JOINING, hang-up just cancels the join; once past that, it hides the web
            // view and shows a confirmation on the background view instead of ending the call
            // directly.
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.JOINING)
            {
                ModuleContext.Instance.CCEManager.CancelJoining();
            }
            else
            {
                ViewUtils.ShowCCEWebView(false);
                ViewUtils.WPFWindow().cceBackground.ViewModel.ShowHangUpConfirm();
            }
        }

        /// <summary>
        /// Closes the volume panel if it is open, going through ToggleVolume so the property change
        /// is raised.
        /// </summary>
        public void ResetForUnjoining()
        {
            if (IsChangeVolume)
            {
                ToggleVolume();
            }
        }

        /// <summary>
        /// Clears the mute and recording flags and all cached privileges; the Is*Enable flags,
        /// IsChangeVolume and Volume keep their values.
        /// </summary>
        public void ResetForUnpaired()
        {
            IsMicMute = false;
            IsRecording = false;
            
            recordingPrivilegeFromRPWS = false;
            muteMicphonePrivilegeFromPRWS = false;
            volumeChangePrivilegeFromRPWS = false;
        }
    }
}
