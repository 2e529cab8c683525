/*
 * Backs the top toolbar shown while paired: the paired room's name, unpair button and confirmation
 * visibility, and an informational message. The constructor subscribes to pair status changes, and
 * each PAIRED event refreshes the room name from the manager's latest paired info. VerifyUnpair
 * chooses the unpair message by the current pair status, and Unpair hands the request to the
 * manager.
 */
using System.Text;
using System.Windows;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.CCE
{
    public class CCEPairTopToolbarViewModel : ViewModelBase
    {
        
        private bool isUnpairButtonVisible = false;
        private bool isUnpairConfirmVisible = false;
        private string informationMessage;
        private string roomName;

        public bool IsUnpairButtonVisible
        {
            get { return isUnpairButtonVisible; }
            set
            {
                if (isUnpairButtonVisible != value)
                {
                    isUnpairButtonVisible = value;
                    OnPropertyChanged("IsUnpairButtonVisible");
                }
            }
        }

        public bool IsUnpairConfirmVisible
        {
            get { return isUnpairConfirmVisible; }
            set
            {
                if (isUnpairConfirmVisible != value)
                {
                    isUnpairConfirmVisible = value;
                    OnPropertyChanged("IsUnpairConfirmVisible");
                }
            }
        }

        public string InformationMessage
        {
            get { return informationMessage; }
            set
            {
                if (informationMessage != value)
                {
                    informationMessage = value;
                    OnPropertyChanged("InformationMessage");
                }
            }
        }

        public string RoomName
        {
            get { return roomName; }
            set {
                if(roomName != value)
                {
                    roomName = value;
                    OnPropertyChanged("RoomName");
                }
            }
        }

        /// <summary>
        /// Subscribes first, then reads the room name right away so a pairing that already exists
        /// is shown without waiting for the next PAIRED event.
        /// </summary>
        public CCEPairTopToolbarViewModel() : base()
        {
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += CCEManager_CCEPairStatusChanged;

            ResetRoomName();
        }

        private void CCEManager_CCEPairStatusChanged(object sender, CCEPairStatusChangedEventArgs e)
        {
            // Only PAIRED refreshes the name; other statuses leave RoomName unchanged.
            if(e.CCEPairStatus == CCE_PAIR_STATUS.PAIRED)
            {
                ResetRoomName();
            }
        }

        /// <summary>
        /// PAIRED and JOINING share one fixed message. JOINED formats the meeting name into its
        /// message, falling back to the meeting number when the name is null or empty. Any other
        /// status leaves InformationMessage as it was.
        /// </summary>
        public void VerifyUnpair()
        {
            if(ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.PAIRED
                || ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.JOINING)
            {
                this.InformationMessage = StringUtils.GetString("RPD_CCE_PAIRED_TO_UNPAIR_INFO");
            }
            else if(ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.JOINED)
            {
                string meetingNameOrNumber = ModuleContext.Instance.CCEManager.CurrentMeetingName;
                if(string.IsNullOrEmpty(meetingNameOrNumber))
                {
                    meetingNameOrNumber = ModuleContext.Instance.CCEManager.CurrentMeetingNumber;
                }

                this.InformationMessage = string.Format(StringUtils.GetString("RPD_CCE_JOINED_TO_UNPAIR_INFO"), meetingNameOrNumber);
            }
        }

        public void Unpair()
        {
            ModuleContext.Instance.CCEManager.Unpair();
        }


        /// <summary>
        /// With no latest paired info, the previous RoomName is kept; otherwise it takes
        /// LocationName as is, even if that is empty.
        /// </summary>
        private void ResetRoomName()
        {
            PairHistoryInfo pairInfo = ModuleContext.Instance.CCEManager.LatestPairedInfo;

            if(pairInfo!=null)
            {
                RoomName = pairInfo.LocationName;
            }
        }
    }
}
