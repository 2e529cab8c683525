using System;
using System.Windows.Input;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewCommands;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// The dial pad's address field, shared by every dial pad through getDialPadPanelViewModel.
    /// Two dial codes typed into the field are handled by the pad itself: "#001#" flips the simple
    /// SDP setting and "#68742#" flips music mode (see ToggleShortenSDP and ToggleMusicMode).
    /// </summary>
    public class DialPadPanelViewModel : ViewModelBase
    {
        private static readonly object lockObj = new object();
        private static DialPadPanelViewModel singleVM = null;

        private readonly ISettingRetriever _preferenceManager;
        private string _callAddress = string.Empty;
        private ICommand _makeCall;

        /// <summary>
        /// Lazily creates the one instance; the second check inside the lock stops two threads
        /// from each building one.
        /// </summary>
        public static DialPadPanelViewModel getDialPadPanelViewModel()
        {
            if (singleVM == null)
            {
                lock (lockObj)
                {
                    if (singleVM == null)
                    {
                        singleVM = new DialPadPanelViewModel(ModuleContext.Instance.UserPreferenceRetriever);
                    }
                }
            }
            return singleVM;
        }

        /// <summary>
        /// The codes read and write the given preferences; the shared instance uses the user's.
        /// </summary>
        public DialPadPanelViewModel(ISettingRetriever preferenceManager)
        {
            _preferenceManager = preferenceManager;
        }

        /// <summary>
        /// The text of the address field; null is kept as an empty string.
        /// </summary>
        public string CallAddress
        {
            get
            {
                return _callAddress;
            }
            set
            {
                string newValue = value ?? string.Empty;
                if (newValue != _callAddress)
                {
                    _callAddress = newValue;
                    OnPropertyChanged("CallAddress");
                }
            }
        }

        /// <summary>
        /// Dials the current address through the shared make-call command; enabled when that
        /// command is.
        /// </summary>
        public ICommand MakeCall
        {
            get
            {
                if (_makeCall == null)
                {
                    _makeCall = new RelayCommand(
                        param => RPDCommandManager.Instance.MakeCall.Execute(CallAddress),
                        param => RPDCommandManager.Instance.MakeCall.CanExecute(CallAddress));
                }
                return _makeCall;
            }
        }

        /// <summary>
        /// Flips the stored "support simple SDP" setting and broadcasts it, so the call-control
        /// configuration is written again. Returns the new state.
        /// </summary>
        public bool ToggleShortenSDP()
        {
            bool enabled = TogglePreference(PreferenceKey.SUPPORT_SIMPLE_SDP);
            LogManager.Info("DialPadPanelViewModel::ToggleShortenSDP - simple SDP is now {0}", enabled);
            return enabled;
        }

        /// <summary>
        /// Flips the stored music-mode setting and broadcasts it; the settings panels and the
        /// media engine follow the preference. Returns the new state.
        /// </summary>
        public bool ToggleMusicMode()
        {
            bool enabled = TogglePreference(PreferenceKey.ENABLE_MUSIC_MODE);
            LogManager.Info("DialPadPanelViewModel::ToggleMusicMode - music mode is now {0}", enabled);
            return enabled;
        }

        /// <summary>
        /// Sends the preference changes made since the last broadcast to their observers.
        /// </summary>
        public void NotifyChanges()
        {
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();
        }

        /// <summary>
        /// A missing or unreadable value counts as false, so the first toggle turns it on.
        /// </summary>
        private bool TogglePreference(PreferenceKey key)
        {
            bool toggled = !ReadBool(_preferenceManager, key, false);
            StorePreference(_preferenceManager, key, toggled.ToString());
            NotifyChanges();
            return toggled;
        }
    }
}
