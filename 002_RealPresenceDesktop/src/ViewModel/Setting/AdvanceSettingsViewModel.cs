/*
 * Keeps the advanced settings panel's editable copy of four stored preferences: closed captions
 * and the callto, H.323 and SIP auto-check-link flags. A single shared instance is created on
 * first request. On creation it subscribes to stored-value changes and copies the stored values
 * into its properties. SaveAll writes all four back to the preference store, and CancelSetting
 * reloads them, which discards unsaved edits. Each property setter acts only when the value really
 * changes: it raises PropertyChanged and NotifySettingChanged, and the close-caption setter also
 * raises SettingChangesEvent.
 */
using System.Configuration;
using RealPresenceDesktop.Model.Preference;
using System.Diagnostics;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    public class AdvanceSettingsViewModel :  SettingPanelBaseViewModel
    {
        static private object lockObj = new object();

        private static AdvanceSettingsViewModel singleVM = null;
        /// <summary>
        /// The outer null check skips locking once the instance exists. The second check inside the
        /// lock means that when two threads pass the first check together, only one of them
        /// constructs the instance.
        /// </summary>
        public static AdvanceSettingsViewModel GetCloseCaptionSettingsViewModel()
        {
            if (singleVM == null)
            {
                lock (lockObj)
                {
                    if (singleVM == null)
                    {
                        singleVM = new AdvanceSettingsViewModel();
                    }
                }
            }
            return singleVM;
        }

        /// <summary>
        /// A field initializer runs before the constructor body, so this retriever is already set
        /// when the constructor reads preferences.
        /// </summary>
        private ISettingRetriever _preferenceManager = ModuleContext.Instance.UserPreferenceRetriever;

        /// <summary>
        /// Raised only by the EnableCloseCaption setter, with the new value, and only when that
        /// value differs from the current one.
        /// </summary>
        public delegate void SettingChangesEventHandler(object o, bool isEnabled);
        public event SettingChangesEventHandler SettingChangesEvent;

        /// <summary>
        /// Starts at true, so loading a stored "True" raises no events, while a stored "False"
        /// raises all three notifications during construction.
        /// </summary>
        private bool _enableCloseCaption = true;

        protected AdvanceSettingsViewModel()
        {
            PreferenceItem preItem = _preferenceManager.GetPreferenceItem(PreferenceKey.ENABLE_CLOSE_CAPTION);
            if (preItem != null)
            {
                // Any change to the stored close-caption item, from any source, reloads
                // this panel's EnableCloseCaption value from the stored preference.
                preItem.PreferenceItemChanged += OnEnableCC_PreferenceItemChanged;
            }

            // bool.Parse accepts only "True" or "False" (case-insensitive, surrounding whitespace
            // allowed), so any other stored text throws a FormatException here and in the
            // constructor.
            getPreferenceValueFromDB();

            // Unlike the close-caption item, these items are used without a null check, and all
            // three share one handler.
            preItem = _preferenceManager.GetPreferenceItem(PreferenceKey.AUTO_CHECK_CALLTO_LINK);
            preItem.PreferenceItemChanged += OnAutoCheckLinkChanged;
            preItem = _preferenceManager.GetPreferenceItem(PreferenceKey.AUTO_CHECK_H323_LINK);
            preItem.PreferenceItemChanged += OnAutoCheckLinkChanged;
            preItem = _preferenceManager.GetPreferenceItem(PreferenceKey.AUTO_CHECK_SIP_LINK);
            preItem.PreferenceItemChanged += OnAutoCheckLinkChanged;
        }

        void OnAutoCheckLinkChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            // Runs once for each link item that reports a change, so one SaveAll can trigger it up
            // to three times.
            RegEditUtils.SetAutoLinksCheck();
        }

        void OnEnableCC_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            // Re-reads the stored value instead of using the event arguments. When the stored
            // value equals the current property, the setter's equality guard makes this a no-op.
            EnableCloseCaption = bool.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_CLOSE_CAPTION));
        }

        public override void SaveAll()
        {
            LogManager.Debug("CloseCaptionSettingsViewModel::SaveAll enter!");
            // Every item is written, changed or not. The link flags are saved from their backing
            // fields, which hold the same values as their properties.
            saveChanges(PreferenceKey.ENABLE_CLOSE_CAPTION, EnableCloseCaption.ToString());
            saveChanges(PreferenceKey.AUTO_CHECK_CALLTO_LINK, _autoCheckCalltoLink.ToString());
            saveChanges(PreferenceKey.AUTO_CHECK_H323_LINK, _autoCheckH323Link.ToString());
            saveChanges(PreferenceKey.AUTO_CHECK_SIP_LINK, _autoCheckSipLink.ToString());
            LogManager.Debug("CloseCaptionSettingsViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            // Overwrites every property with its stored value, so only values that differ raise
            // change notifications.
            getPreferenceValueFromDB();
        }

        private void saveChanges(PreferenceKey key, string value)
        {
            PreferenceItem preItem = _preferenceManager.GetPreferenceItem(key);
            // Saving goes through the item itself, so subscribers such as the handlers wired in
            // the constructor hear about it.
            preItem.ChangeValueAndNotify(value, null);
        }

        private void getPreferenceValueFromDB()
        {
            string valueFromDB = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_CLOSE_CAPTION);
            EnableCloseCaption = bool.Parse(valueFromDB);

            string autoCheckFromDB = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_CHECK_CALLTO_LINK);
            AutoCheckCalltoLink = bool.Parse(autoCheckFromDB);

            autoCheckFromDB = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_CHECK_H323_LINK);
            AutoCheckH323Link = bool.Parse(autoCheckFromDB);

            autoCheckFromDB = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_CHECK_SIP_LINK);
            AutoCheckSipLink = bool.Parse(autoCheckFromDB);
        }

        public bool EnableCloseCaption
        {
            get
            {
                return _enableCloseCaption;
            }
            set
            {
                if (value != _enableCloseCaption)
                {
                    _enableCloseCaption = value;
                    OnPropertyChanged("EnableCloseCaption");
                    NotifySettingChanged();

                    // The null check avoids a NullReferenceException when nothing has subscribed.
                    if (SettingChangesEvent != null)
                    {
                        SettingChangesEvent(this, _enableCloseCaption);
                    }
                }
            }
        }

        private bool _autoCheckCalltoLink = false;
        public bool AutoCheckCalltoLink
        {
            get
            {
                return _autoCheckCalltoLink;
            }
            set
            {
                if (value != _autoCheckCalltoLink)
                {
                    _autoCheckCalltoLink = value;
                    OnPropertyChanged("AutoCheckCalltoLink");
                    NotifySettingChanged();
                }
            }
        }

        private bool _autoCheckH323Link = false;
        public bool AutoCheckH323Link
        {
            get
            {
                return _autoCheckH323Link;
            }
            set
            {
                if (value != _autoCheckH323Link)
                {
                    _autoCheckH323Link = value;
                    OnPropertyChanged("AutoCheckH323Link");
                    NotifySettingChanged();
                }
            }
        }

        private bool _autoCheckSipLink = false;
        public bool AutoCheckSipLink
        {
            get
            {
                return _autoCheckSipLink;
            }
            set
            {
                if (value != _autoCheckSipLink)
                {
                    _autoCheckSipLink = value;
                    OnPropertyChanged("AutoCheckSipLink");
                    NotifySettingChanged();
                }
            }
        }
    }
}
