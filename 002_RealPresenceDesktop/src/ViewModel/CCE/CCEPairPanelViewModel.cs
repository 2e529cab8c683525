/*
 * Drives the pairing panel: a list of recent rooms built from the pair-history manager, manual
 * pairing by room ID, cancelling, and deleting history entries. The constructor fills the list,
 * subscribes to manager and preference events, and prepares the trusted site. Starting a pair
 * disables list items; when the manager reports UNPAIRED, every item is re-enabled and the list is
 * rebuilt. LocationAndEpListItem wraps one history record with a display name and enable/pairing
 * flags, and can turn itself back into a record for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;

using System.Windows;

using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.ViewModel.CCE
{
    public class CCEPairPanelViewModel : CallSessionViewModelBase
    {
        

        #region Private Members
        /// <summary>
        /// The collection is changed in place with Clear, Add and Remove, so bound views follow
        /// item changes; replacing the whole collection raises HistoryInfoList instead.
        /// </summary>
        private ObservableCollection<LocationAndEpListItem> historyInfoList = new ObservableCollection<LocationAndEpListItem>();
        public ObservableCollection<LocationAndEpListItem> HistoryInfoList
        {
            get { return historyInfoList; }
            set
            {
                if (historyInfoList != value)
                {
                    historyInfoList = value;
                    OnPropertyChanged("HistoryInfoList");
                }
            }
        }

        /// <summary>
        /// True whenever the list is empty after a rebuild or a delete; the view can use it for the
        /// empty state.
        /// </summary>
        private bool _isNoRecentRoom = false;
        public bool IsNoRecentRoom
        {
            get { return _isNoRecentRoom; }
            set
            {
                if (_isNoRecentRoom != value)
                {
                    _isNoRecentRoom = value;
                    OnPropertyChanged("IsNoRecentRoom");
                }
            }
        }

        #region Fields for manual pair
        private string manualSystemID;
        public string ManulRoomSystemID
        {
            get { return manualSystemID; }
            set
            {
                if (manualSystemID != value)
                {
                    manualSystemID = value;
                    OnPropertyChanged("ManulRoomSystemID");
                }
            }
        }

        /// <summary>
        /// False only after a pair starts from a list item; restored by SetAllItemEnable.
        /// </summary>
        private bool isManualInputEnable = true;
        public bool IsManualInputEnable
        {
            get { return isManualInputEnable; }
            set
            {
                if (isManualInputEnable != value)
                {
                    isManualInputEnable = value;
                    OnPropertyChanged("IsManualInputEnable");
                }
            }
        }

        private bool isManualPairing = false;
        public bool IsManualPairing
        {
            get { return isManualPairing; }
            set
            {
                if (isManualPairing != value)
                {
                    isManualPairing = value;
                    OnPropertyChanged("IsManualPairing");
                }
            }
        }
        #endregion

        private bool isAnyListItemSelected = false;
        public bool IsAnyListItemSelected
        {
            get { return isAnyListItemSelected; }
            set
            {
                if (isAnyListItemSelected != value)
                {
                    isAnyListItemSelected = value;
                    OnPropertyChanged("IsAnyListItemSelected");
                }
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// InitInfoList runs before registerEvents, so the list reflects the state at construction
        /// and later changes arrive through the handlers.
        /// </summary>
        public CCEPairPanelViewModel() : base()
        {
            InitInfoList();
            registerEvents();


            ModuleContext.Instance.CCEManager.PrepareTrustedSite();
        }



        /// <summary>
        /// Marks the chosen item as pairing, disables every other item and manual input, then asks
        /// the manager to pair with the item's LocationID.
        /// </summary>
        public void StartPair(LocationAndEpListItem item)
        {
            item.IsPairing = true;
            IsManualPairing = true;
            SetAllOthersDisable(item);

            ModuleContext.Instance.CCEManager.StartPair(item.LocationID);
        }

        /// <summary>
        /// A null or empty ID does nothing. Otherwise every list item is disabled, but manual input
        /// stays enabled and no item is marked IsPairing.
        /// </summary>
        public void StartPair(string roomID)
        {
            if(!string.IsNullOrEmpty(roomID))
            {
                IsManualPairing = true;

                foreach(LocationAndEpListItem item in historyInfoList)
                {
                    item.IsEnable = false;
                }

                ModuleContext.Instance.CCEManager.StartPair(roomID);
            }
            
        }

        /// <summary>
        /// Clears only IsManualPairing before asking the manager to cancel; list items are
        /// re-enabled in the UNPAIRED status handler, not here.
        /// </summary>
        public void CancelPairing()
        {
            IsManualPairing = false;
            ModuleContext.Instance.CCEManager.CancelPairing();
        }

        /// <summary>
        /// Subscribes to three sources: pair status changes, pair history changes, and changes to
        /// the CCE_BYOD_URL preference.
        /// </summary>
        protected override void registerEvents()
        {
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += CCEManager_CCEPairStatusChanged;
            ModuleContext.Instance.CCEManager.HistoryPairManager.PairHistoryChanged += HistoryPairManager_PairHistoryChanged;

            PreferenceItem preferenceCceUrl = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.CCE_BYOD_URL);
            preferenceCceUrl.PreferenceItemChanged += CCE_Url_PreferenceItemChanged;
        }

        /// <summary>
        /// A new URL preference means the trusted site is prepared again.
        /// </summary>
        private void CCE_Url_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            ModuleContext.Instance.CCEManager.PrepareTrustedSite();
        }

        /// <summary>
        /// Rebuilds the list, subject to the status check in InitInfoList.
        /// </summary>
        private void HistoryPairManager_PairHistoryChanged(object sender, EventArgs e)
        {
            InitInfoList();
        }

        private void CCEManager_CCEPairStatusChanged(object sender, CCEPairStatusChangedEventArgs e)
        {
            CCE_PAIR_STATUS status = e.CCEPairStatus;
            // Only UNPAIRED is handled; existing items are re-enabled and their pairing flags
            // cleared before the list is rebuilt.
            if (status == CCE_PAIR_STATUS.UNPAIRED)
            {
                SetAllItemEnable();
                InitInfoList();
            }
        }

        /// <summary>
        /// Every item except the given one is disabled, and manual input is disabled as well.
        /// </summary>
        private void SetAllOthersDisable(LocationAndEpListItem item)
        {
            foreach (LocationAndEpListItem otheritem in historyInfoList)
            {
                if (otheritem != item) { otheritem.IsEnable = false; };
            }

            IsManualInputEnable = false;
        }

        private void SetAllItemEnable()
        {
            foreach (LocationAndEpListItem otheritem in historyInfoList)
            {
                otheritem.IsEnable = true;
                otheritem.IsPairing = false;
            }

            IsManualInputEnable = true;
            IsManualPairing = false;
        }

        /// <summary>
        /// The list is rebuilt from GetRecentPairList only when the status is UNPAIRED or UNKNOWN;
        /// in any other state the current list is kept, though IsNoRecentRoom is still recomputed
        /// from its count. For example, while PAIRED with three items, the items stay and the flag
        /// ends false.
        /// </summary>
        private void InitInfoList()
        {
            IsNoRecentRoom = false;
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNPAIRED
                || ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNKNOWN)
            {
                HistoryInfoList.Clear();
                foreach (PairHistoryInfo info in ModuleContext.Instance.CCEManager.HistoryPairManager.GetRecentPairList())
                {
                    LocationAndEpListItem item = new LocationAndEpListItem(info);
                    HistoryInfoList.Add(item);
                }
            }

            if(HistoryInfoList.Count == 0)
            {
                IsNoRecentRoom = true;
            }
        }

        /// <summary>
        /// The item leaves the list before its history record is deleted; any exception is logged
        /// and not rethrown, and an emptied list sets IsNoRecentRoom.
        /// </summary>
        public void Delete(LocationAndEpListItem item)
        {
            try
            {
                HistoryInfoList.Remove(item);
                
                PairHistoryInfo pairHistoryInfo = item.ConvertToPairHistoryInfo();
                ModuleContext.Instance.CCEManager.HistoryPairManager.DeletePairInfo(pairHistoryInfo);

                if(HistoryInfoList.Count <= 0)
                {
                    IsNoRecentRoom = true;
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }
        }
        #endregion

        
    }

    /// <summary>
    /// A view item for one pair-history record: the record's fields copied at construction, plus
    /// display name, enable and pairing flags for the view.
    /// </summary>
    public class LocationAndEpListItem : ViewModelBase
    {
        private string roomAndEpName;
        private bool isEnable;
        private bool isPairing;

        public string RoomAndEpName
        {
            get { return roomAndEpName; }
            set {
                if (roomAndEpName != value) {
                    roomAndEpName = value;
                    OnPropertyChanged("RoomAndEpName");
                }
            }
        }

        public bool IsEnable
        {
            get { return isEnable; }
            set {
                if (isEnable != value) {
                    isEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        public bool IsPairing
        {
            get { return isPairing; }
            set
            {
                if (isPairing != value)
                {
                    isPairing = value;
                    OnPropertyChanged("IsPairing");
                }
            }
        }

        #region Pair History Info
        /// <summary>
        /// These are set only in the constructor, so ConvertToPairHistoryInfo rebuilds a record
        /// with the same values.
        /// </summary>
        public string LocationID { get; private set; }
        public string LocationName { get; private set; }
        public string EpID { get; private set; }
        public string EpIP { get; private set; }
        public string EpType { get; private set; }
        public string EpName { get; private set; }
        public DateTime PairTime { get; private set; }
        #endregion

        #region Constructor
        public LocationAndEpListItem(PairHistoryInfo info)
        {
            LocationID = info.LocationID;
            LocationName = info.LocationName;
            EpID = info.EpID;
            EpIP = info.EpIP;
            EpType = info.EpType;
            EpName = info.EpName;
            PairTime = info.LastPairTime;

            // The display name prefers LocationName and falls back to LocationID when the name is
            // null or empty; for example, "Lab" with EpType "Desk" gives "Lab - Desk".
            if (!string.IsNullOrEmpty(LocationName))
            {
                RoomAndEpName = string.Format("{0} - {1}", LocationName, EpType);
            }
            else
            {
                RoomAndEpName = string.Format("{0} - {1}", LocationID, EpType);
            }
            
            // New items start enabled and not pairing, so a rebuilt list is fully selectable.
            IsEnable = true;
            IsPairing = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Delete passes the new PairHistoryInfo built here to DeletePairInfo.
        /// </summary>
        public PairHistoryInfo ConvertToPairHistoryInfo()
        {
            return new PairHistoryInfo(LocationID, LocationName, EpID, EpIP, EpType, EpName, PairTime);
        }
        #endregion
    }
}
