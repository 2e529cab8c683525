/*
 * Backs a general-settings panel: it loads preference strings into bool, int and string properties
 * for UI binding, and writes the editable ones back to the preference store when SaveAll runs. The
 * constructor loads all values first and then subscribes to preference, XMPP and CCE change
 * events, so later outside changes to CMA, music mode, scenario index or CCE state refresh the
 * matching properties. Editable properties call NotifySettingChanged as well as raising property
 * change. EnableCMA, EnableMusicMode and IsPPCIPVisible only mirror outside state and are not
 * written by SaveAll. CancelSetting discards unsaved edits by reloading everything from the store.
 */
using System;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.XMLAPI.schema;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.XMPP;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// Settings panel view model; the base class supplies NotifySettingChanged and
    /// OnPropertyChanged, which every setter here uses to flag unsaved edits and refresh bindings.
    /// </summary>
    public class GeneralPanelViewModel : SettingPanelBaseViewModel
    {

        /// <summary>
        /// Preference store this panel reads from in getPreferenceValueFromDB and writes to in
        /// SaveChanges; it is set once in the constructor.
        /// </summary>
        private RealPresenceDesktop.Model.Preference.ISettingRetriever _preferenceManager;
        private string _h323DisplayName;
        private bool _enableCMA;
        private bool _autoStartProgram;
        private bool _autoAnswer;
        private bool _autoAnswerAudioMute;
        private bool _autoAnswerVideoMute;
        private bool _autoAudioMuteDialIn;
        private bool _autoVideoMuteDialIn;
        private bool _h323Enabled;
        private bool _sipEnabled;
        private bool _enableMusciMode;
        private PreferenceNotificationMediator _preferenceNotificationMediator = null;
        private RealPresenceDesktop.XMLAPI.schema.CallType _dialingPreference = CallType.SIP;
        private int _scenarioSelectionIndex;
        /// <summary>
        /// Starts visible; the CCE and XMPP handlers set it from the CCE state only after one of
        /// their events fires.
        /// </summary>
        private Boolean _isPPCIPVisible = true;
        private Boolean _enableAutoFaceBrighten = false;

        /// <summary>
        /// Loading runs before registerEvent, so the properties already hold the stored values
        /// before any change event can reach the handlers.
        /// </summary>
        public GeneralPanelViewModel(ISettingRetriever val)
        {
            LogManager.Debug("GeneralPanelViewModel::start!");
            _preferenceManager = val;
            getPreferenceValueFromDB();
            registerEvent();
        }

        /// <summary>
        /// Two items come from the injected retriever and two from ModuleContext's influx
        /// retriever. The scenario-index event comes from the influx retriever, but its handler
        /// re-reads the value through _preferenceManager.
        /// </summary>
        private void registerEvent(){

            PreferenceItem preferenceCMA = _preferenceManager.GetPreferenceItem(PreferenceKey.ENABLE_CMA);
            preferenceCMA.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(OnEnableCMAChanged);
            PreferenceItem musicMode = _preferenceManager.GetPreferenceItem(PreferenceKey.ENABLE_MUSIC_MODE);
            musicMode.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(OnEnableMusicModeChanged);

            ModuleContext.Instance.XMPPManager.XMPPConnectStatusChanged += new EventHandler<XMPPConnectStatusChangedEventArgs>(XMPPManager_XMPPConnectStatusChanged);


            PreferenceItem preferenceIsCCEEnable = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.CCE_ENABLE_CCE);
            preferenceIsCCEEnable.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(EnableCCE_PreferenceItemChanged);
            PreferenceItem item = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_INDEX);
            item.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(Item_PreferenceItemChanged);
        }

        /// <summary>
        /// The event args are ignored; the value is re-read from the store and normalised by
        /// getScenarioSelectionIndex.
        /// </summary>
        private void Item_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            getScenarioSelectionIndex();
        }

        /// <summary>
        /// PPCIP controls are hidden while CCE is enabled and shown otherwise; the XMPP status
        /// handler applies the same rule.
        /// </summary>
        private void EnableCCE_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            if (ModuleContext.Instance.CCEManager.IsCCEEnable())
            {
                IsPPCIPVisible = false;
            }
            else
            {
                IsPPCIPVisible = true;
            }
        }

        /// <summary>
        /// Boolean.Parse accepts only "true" or "false" (any case, surrounding whitespace allowed).
        /// Any other stored text throws FormatException, and null throws ArgumentNullException.
        /// </summary>
        private void OnEnableMusicModeChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            string enableStatus = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_MUSIC_MODE);
            EnableMusicMode = Boolean.Parse(enableStatus);
        }

        /// <summary>
        /// Re-reads the stored string instead of using the event args, so the property always
        /// matches the store after a change.
        /// </summary>
        private void OnEnableCMAChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            string enableStatus = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_CMA);
            EnableCMA = Boolean.Parse(enableStatus);
        }

        /// <summary>
        /// Writes nine keys. Bools are stored through ToString as "True" or "False", which
        /// Boolean.Parse reads back on the next load. The scenario index is stored as "0", "1" or
        /// "2".
        /// </summary>
        public override void SaveAll()
        {
            LogManager.Debug("H323PanelViewModel::SaveAll enter!");

            SaveChanges(PreferenceKey.H323_DISPLAYNAME, _h323DisplayName);
            SaveChanges(PreferenceKey.AUTO_START_PROGRAM, _autoStartProgram.ToString());
            SaveChanges(PreferenceKey.AUTOANSWER, _autoAnswer.ToString());
            SaveChanges(PreferenceKey.AUTO_ANSWER_AUDIO_MUTE, _autoAnswerAudioMute.ToString());
            SaveChanges(PreferenceKey.AUTO_ANSWER_VIDEO_MUTE, _autoAnswerVideoMute.ToString());
            SaveChanges(PreferenceKey.AUTO_AUDIO_MUTE_DIAL_IN, _autoAudioMuteDialIn.ToString());
            SaveChanges(PreferenceKey.AUTO_VIDEO_MUTE_DIAL_IN, _autoVideoMuteDialIn.ToString());
            SaveChanges(PreferenceKey.SCENARIO_SELECTION_INDEX, _scenarioSelectionIndex.ToString());
            SaveChanges(PreferenceKey.ENABLE_AUTO_FACE_BRIGHTEN, EnableAutoFaceBrighten.ToString());

            LogManager.Debug("H323PanelViewModel::SaveAll exit!");
        }

        /// <summary>
        /// Looks up the item for the key and lets ChangeValueAndNotify store the value and raise
        /// PreferenceItemChanged, which can reach the handlers registered above.
        /// </summary>
        private void SaveChanges(PreferenceKey key, string value)
        {
            PreferenceItem item = _preferenceManager.GetPreferenceItem(key);
            item.ChangeValueAndNotify(value, null);
        }

        /// <summary>
        /// Reloading through the property setters raises property change for each value that
        /// differs, so the bound UI reverts. It also re-applies music mode to MediaController.
        /// </summary>
        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
        }

        #region public

        public string H323DisplayName
        {
            get
            {
                return _h323DisplayName;
            }
            set
            {
                // Ordinal string comparison, so a change in letter case alone still counts as an
                // edit.
                if (value != this._h323DisplayName)
                {
                    this._h323DisplayName = value;
                    this.NotifySettingChanged();
                    OnPropertyChanged("H323DisplayName");
                }
            }
        }

        public bool AutoStartProgram
        {
            get
            {
                return _autoStartProgram;
            }
            set
            {
                if (!value.Equals(_autoStartProgram))
                {
                    _autoStartProgram = value;
                    OnPropertyChanged("AutoStartProgram");
                    this.NotifySettingChanged();
                }
            }
        }

        public bool AutoAnswer
        {
            get
            {
                return _autoAnswer;
            }
            set
            {
                if (!value.Equals(_autoAnswer))
                {
                    _autoAnswer = value;
                    OnPropertyChanged("AutoAnswer");
                    this.NotifySettingChanged();
                }
            }
        }

        public bool AutoAnswerAudioMute
        {
            get
            {
                return _autoAnswerAudioMute;
            }
            set
            {
                if (!value.Equals(_autoAnswerAudioMute))
                {
                    _autoAnswerAudioMute = value;
                    OnPropertyChanged("AutoAnswerAudioMute");
                    this.NotifySettingChanged();
                }
            }
        }

        public bool AutoAnswerVideoMute
        {
            get
            {
                return _autoAnswerVideoMute;
            }
            set
            {
                if (!value.Equals(_autoAnswerVideoMute))
                {
                    _autoAnswerVideoMute = value;
                    OnPropertyChanged("AutoAnswerVideoMute");
                    this.NotifySettingChanged();
                }
            }
        }

        public bool AutoAudioMuteDialIn
        {
            get
            {
                return _autoAudioMuteDialIn;
            }
            set
            {
                if (!value.Equals(_autoAudioMuteDialIn))
                {
                    _autoAudioMuteDialIn = value;
                    OnPropertyChanged("AutoAudioMuteDialIn");
                    this.NotifySettingChanged();
                }
            }
        }

        public bool AutoVideoMuteDialIn
        {
            get
            {
                return _autoVideoMuteDialIn;
            }
            set
            {
                if (!value.Equals(_autoVideoMuteDialIn))
                {
                    _autoVideoMuteDialIn = value;
                    OnPropertyChanged("AutoVideoMuteDialIn");
                    this.NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Has no NotifySettingChanged call and is not written by SaveAll; it reflects the stored
        /// value through OnEnableCMAChanged.
        /// </summary>
        public bool EnableCMA
        {
            get
            {
                return _enableCMA;
            }
            set
            {
                if (!value.Equals(_enableCMA))
                {
                    _enableCMA = value;
                    OnPropertyChanged("EnableCMA");
                }
            }
        }

        /// <summary>
        /// Read-only mirror of ENABLE_MUSIC_MODE; the value is pushed to MediaController only in
        /// getPreferenceValueFromDB, not when this setter runs.
        /// </summary>
        public bool EnableMusicMode
        {
            get
            {
                return _enableMusciMode;
            }

            set
            {
                if (!value.Equals(_enableMusciMode))
                {
                    _enableMusciMode = value;
                    OnPropertyChanged("EnableMusicMode");
                }
            }
        }
        #endregion

        /// <summary>
        /// Visibility flag driven by the CCE state; it is never saved.
        /// </summary>
        public Boolean IsPPCIPVisible
        {
            get
            {
                return _isPPCIPVisible;
            }

            set
            {
                if (_isPPCIPVisible != value)
                {
                    _isPPCIPVisible = value;
                    OnPropertyChanged("IsPPCIPVisible");
                }
            }
        }

        void XMPPManager_XMPPConnectStatusChanged(object sender, XMPPConnectStatusChangedEventArgs e)
        {
            if (ModuleContext.Instance.CCEManager.IsCCEEnable())
            {
                IsPPCIPVisible = false;
            }
            else
            {
                IsPPCIPVisible = true;
            }
        }

      #region private

        /// <summary>
        /// Each setter runs with the stored value. A non-boolean string in any key throws and stops
        /// the load at that point, leaving later properties unchanged.
        /// </summary>
        private void getPreferenceValueFromDB()
        {
            H323DisplayName = _preferenceManager.GetPreferenceValue(PreferenceKey.H323_DISPLAYNAME);

            string enableStatus = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_CMA);
            EnableCMA = Boolean.Parse(enableStatus);
 
            string autoStartProgramValue = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_START_PROGRAM);
            AutoStartProgram = Boolean.Parse(autoStartProgramValue);

            string autoAnswerValue = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTOANSWER);
            AutoAnswer = Boolean.Parse(autoAnswerValue);

            string autoAnswerAudioMuteValue = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_ANSWER_AUDIO_MUTE);
            AutoAnswerAudioMute = Boolean.Parse(autoAnswerAudioMuteValue);

            string autoAnswerVideoMuteValue = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_ANSWER_VIDEO_MUTE);
            AutoAnswerVideoMute = Boolean.Parse(autoAnswerVideoMuteValue);

            string autoAudioMuteDialInValue = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_AUDIO_MUTE_DIAL_IN);
            AutoAudioMuteDialIn = Boolean.Parse(autoAudioMuteDialInValue);

            string autoVideoMuteDialInValue = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_VIDEO_MUTE_DIAL_IN);
            AutoVideoMuteDialIn = Boolean.Parse(autoVideoMuteDialInValue);

            string autoLinkCheckH323 = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_CHECK_H323_LINK);
            string autoLinkCheckSIP = _preferenceManager.GetPreferenceValue(PreferenceKey.AUTO_CHECK_SIP_LINK);
            
            string musicModeStatus = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_MUSIC_MODE);
            EnableMusicMode = Boolean.Parse(musicModeStatus);

            // PPCIP auto-detect is read only when music mode is off. Stored music mode "True"
            // passes (true, false) whatever PPCIP holds; "False" with PPCIP "True" passes (false,
            // true).
            Boolean _enablePPCIP = false;
            if (!EnableMusicMode)
            {
                string enablePPCIP = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_PPCIP_AUTO_DETECT);
                _enablePPCIP = Boolean.Parse(enablePPCIP);
            }

            // Runs on every load, including CancelSetting, so the media layer is reset to the
            // stored music-mode state.
            MediaController.Instance().EnableMusicMode(EnableMusicMode,_enablePPCIP);

            // Goes through the normalising reader instead of a direct parse, so bad or empty text
            // gives 0 instead of throwing.
            getScenarioSelectionIndex();

            EnableAutoFaceBrighten = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_AUTO_FACE_BRIGHTEN));
        }
        #endregion

        /// <summary>
        /// The setter accepts any int, but values loaded from the store are normalised to 0, 1 or
        /// 2.
        /// </summary>
        public int ScenarioSelectionIndex
        {
            get
            {
                return _scenarioSelectionIndex;
            }

            set
            {
                if (_scenarioSelectionIndex != value)
                {
                    _scenarioSelectionIndex = value;
                    this.NotifySettingChanged();
                    OnPropertyChanged("ScenarioSelectionIndex");
                }
            }
        }

        /// <summary>
        /// Trims before comparing, so " 2 " gives 2. Anything other than "1" or "2", such as "3" or
        /// "abc", falls back to 0, as do null and empty strings.
        /// </summary>
        private void getScenarioSelectionIndex()
        {
            string scenarioSelection = _preferenceManager.GetPreferenceValue(PreferenceKey.SCENARIO_SELECTION_INDEX);
            if (!String.IsNullOrEmpty(scenarioSelection))
            {
                if (scenarioSelection.Trim().Equals("1"))
                {
                    ScenarioSelectionIndex = 1;
                }
                else if (scenarioSelection.Trim().Equals("2"))
                {
                    ScenarioSelectionIndex = 2;
                }
                else
                {
                    ScenarioSelectionIndex = 0;
                }
            }
            else
            {
                ScenarioSelectionIndex = 0;
            }
        }

        /// <summary>
        /// Saved by SaveAll through this property and loaded last in getPreferenceValueFromDB.
        /// </summary>
        public bool EnableAutoFaceBrighten
        {
            get
            {
                return _enableAutoFaceBrighten;
            }
            set
            {
                if (!value.Equals(_enableAutoFaceBrighten))
                {
                    _enableAutoFaceBrighten = value;
                    OnPropertyChanged("EnableAutoFaceBrighten");
                    this.NotifySettingChanged();
                }
            }
        }
    }
}
