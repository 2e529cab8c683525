using System;
using System.IO;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.Profile;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The profile page: the virtual business card (name, title, location) shown to the far end,
    /// and the user's photo, cut from a picture the user picks and shown while the video is
    /// muted.
    /// </summary>
    public class ProfilePanelViewModel : SettingPanelBaseViewModel
    {
        private readonly ISettingRetriever _preferenceManager;
        private readonly IProfileManager _profileManager;

        private string _editingPhoto = string.Empty;
        private string _userPhoto = string.Empty;
        private string _userName = string.Empty;
        private string _userTitle = string.Empty;
        private string _userLocation = string.Empty;
        private bool _enableBusinessCard;
        private bool _enableProfilePhoto;

        public ProfilePanelViewModel(ISettingRetriever val, IProfileManager profileManager)
        {
            LogManager.Debug("ProfilePanelViewModel::start!");
            _preferenceManager = val;
            _profileManager = profileManager;
            getPreferenceValueFromDB();
            UpdateUserPhoto();
        }

        #region Methods called by the view

        /// <summary>
        /// Cuts the part of EditingPhoto inside the circle and keeps it as the user's photo. The
        /// four values are fractions of the picture: left and top of the cut, then its width and
        /// height.
        /// </summary>
        public void SaveUserHeadPhoto(double xRatio, double yRatio, double widthRatio, double heightRatio)
        {
            if (String.IsNullOrEmpty(EditingPhoto))
            {
                LogManager.Warn("ProfilePanelViewModel::SaveUserHeadPhoto - no picture being edited");
                return;
            }

            string target = _profileManager.CreateUserPhotoPath();
            _profileManager.CreateUserHeadPhoto(EditingPhoto, xRatio, yRatio, widthRatio, heightRatio, target);
            EditingPhoto = string.Empty;

            // The photo is shown and used from now on.
            if (!EnableProfilePhoto)
            {
                EnableProfilePhoto = true;
                StorePreference(_preferenceManager, PreferenceKey.ENABLE_PROFILE_PHOTO, bool.TrueString);
            }
            UpdateUserPhoto();
            SetVideoMutePhotoToMP();
        }

        /// <summary>
        /// Sends the business card to the media engine, which shows it to the far end.
        /// </summary>
        public void SetBusinessCardToMP()
        {
            _profileManager.SetVirtualBusinessCard(UserName, UserTitle, UserLocation, EnableBusinessCard);
        }

        /// <summary>
        /// Sends the photo the far end sees while the video is muted: the user's photo when one
        /// is set and enabled, else the default picture.
        /// </summary>
        public void SetVideoMutePhotoToMP()
        {
            if (EnableProfilePhoto)
            {
                _profileManager.SetVideoMutePhoto(true);
            }
            else
            {
                _profileManager.SetVideoMutePhotoForStandAlone(true);
            }
        }

        #endregion

        public override void SaveAll()
        {
            LogManager.Debug("ProfilePanelViewModel::SaveAll enter!");
            StorePreference(_preferenceManager, PreferenceKey.VIRTUAL_BUSINESS_CARD_NAME, (_userName ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.VIRTUAL_BUSINESS_CARD_TITLE, (_userTitle ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.VIRTUAL_BUSINESS_CARD_LOCATION, (_userLocation ?? string.Empty).Trim());
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_VIRTUAL_BUSINESS_CARD, _enableBusinessCard.ToString());
            StorePreference(_preferenceManager, PreferenceKey.ENABLE_PROFILE_PHOTO, _enableProfilePhoto.ToString());
            SetBusinessCardToMP();
            SetVideoMutePhotoToMP();
            LogManager.Debug("ProfilePanelViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
            EditingPhoto = string.Empty;
        }

        private void getPreferenceValueFromDB()
        {
            UserName = ReadString(_preferenceManager, PreferenceKey.VIRTUAL_BUSINESS_CARD_NAME, string.Empty);
            UserTitle = ReadString(_preferenceManager, PreferenceKey.VIRTUAL_BUSINESS_CARD_TITLE, string.Empty);
            UserLocation = ReadString(_preferenceManager, PreferenceKey.VIRTUAL_BUSINESS_CARD_LOCATION, string.Empty);
            EnableBusinessCard = ReadBool(_preferenceManager, PreferenceKey.ENABLE_VIRTUAL_BUSINESS_CARD, false);
            EnableProfilePhoto = ReadBool(_preferenceManager, PreferenceKey.ENABLE_PROFILE_PHOTO, false);
        }

        /// <summary>
        /// The user's photo when one was made, else the default picture.
        /// </summary>
        private void UpdateUserPhoto()
        {
            string photo = _profileManager.CreateUserPhotoPath();
            if (!EnableProfilePhoto || !File.Exists(photo))
            {
                photo = _profileManager.GetDefaultUserPhotoPath();
            }
            // Raised even for the same path, since the file behind it may have been replaced.
            _userPhoto = photo;
            OnPropertyChanged("UserPhoto");
        }

        #region Properties

        /// <summary>
        /// The picture being cut, as a file path; empty when none is.
        /// </summary>
        public string EditingPhoto
        {
            get { return _editingPhoto; }
            set
            {
                if (_editingPhoto != value)
                {
                    _editingPhoto = value;
                    OnPropertyChanged("EditingPhoto");
                }
            }
        }

        /// <summary>
        /// The photo shown on the page, as a file path.
        /// </summary>
        public string UserPhoto
        {
            get { return _userPhoto; }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                    NotifySettingChanged();
                }
            }
        }

        public string UserTitle
        {
            get { return _userTitle; }
            set
            {
                if (_userTitle != value)
                {
                    _userTitle = value;
                    OnPropertyChanged("UserTitle");
                    NotifySettingChanged();
                }
            }
        }

        public string UserLocation
        {
            get { return _userLocation; }
            set
            {
                if (_userLocation != value)
                {
                    _userLocation = value;
                    OnPropertyChanged("UserLocation");
                    NotifySettingChanged();
                }
            }
        }

        public bool EnableBusinessCard
        {
            get { return _enableBusinessCard; }
            set
            {
                if (_enableBusinessCard != value)
                {
                    _enableBusinessCard = value;
                    OnPropertyChanged("EnableBusinessCard");
                    NotifySettingChanged();
                }
            }
        }

        public bool EnableProfilePhoto
        {
            get { return _enableProfilePhoto; }
            set
            {
                if (_enableProfilePhoto != value)
                {
                    _enableProfilePhoto = value;
                    OnPropertyChanged("EnableProfilePhoto");
                    NotifySettingChanged();
                }
            }
        }

        #endregion
    }
}
