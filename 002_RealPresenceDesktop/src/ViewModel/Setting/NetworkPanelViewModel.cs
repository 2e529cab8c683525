using System;
using System.Collections.Generic;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The network page: the call rate used for new calls and whether the provisioned quality of
    /// service (QoS) marking is never used.
    /// </summary>
    public class NetworkPanelViewModel : SettingPanelBaseViewModel
    {
        private readonly ISettingRetriever _preferenceManager;
        private readonly List<PreDefinedCallRate> _callRates = new List<PreDefinedCallRate>((PreDefinedCallRate[])Enum.GetValues(typeof(PreDefinedCallRate)));

        private PreDefinedCallRate _defaultCallRate = PreDefinedCallRate.CALLRATE1920;
        private bool _neverUseQoS;

        public NetworkPanelViewModel(ISettingRetriever val)
        {
            LogManager.Debug("NetworkPanelViewModel::start!");
            _preferenceManager = val;
            getPreferenceValueFromDB();
        }

        /// <summary>
        /// The rate is stored under its name, for example CALLRATE768, which is how the call
        /// placing and the provisioning file read it.
        /// </summary>
        public override void SaveAll()
        {
            LogManager.Debug("NetworkPanelViewModel::SaveAll enter!");
            StorePreference(_preferenceManager, PreferenceKey.DEFAULT_CALL_RATE, _defaultCallRate.ToString());
            StorePreference(_preferenceManager, PreferenceKey.NEVER_USE_QOS, _neverUseQoS.ToString());
            LogManager.Debug("NetworkPanelViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
        }

        private void getPreferenceValueFromDB()
        {
            DefaultCallRate = ParseCallRate(ReadString(_preferenceManager, PreferenceKey.DEFAULT_CALL_RATE, string.Empty));
            NeverUseQoS = ReadBool(_preferenceManager, PreferenceKey.NEVER_USE_QOS, false);
        }

        /// <summary>
        /// Reads a stored rate the way the call placing does: a name or number of a defined rate,
        /// CALLRATE64 as audio only, CALLRATE192 as 256, anything else as 1920.
        /// </summary>
        public static PreDefinedCallRate ParseCallRate(string text)
        {
            PreDefinedCallRate rate;
            if (!String.IsNullOrEmpty(text) && Enum.TryParse(text.Trim(), out rate) && Enum.IsDefined(typeof(PreDefinedCallRate), rate))
            {
                return rate;
            }
            if ("CALLRATE64".Equals(text, StringComparison.InvariantCultureIgnoreCase))
            {
                return PreDefinedCallRate.AUDIOONLY;
            }
            if ("CALLRATE192".Equals(text, StringComparison.InvariantCultureIgnoreCase))
            {
                return PreDefinedCallRate.CALLRATE256;
            }
            return PreDefinedCallRate.CALLRATE1920;
        }

        /// <summary>
        /// The rates the list offers, lowest first.
        /// </summary>
        public List<PreDefinedCallRate> CallRates
        {
            get { return _callRates; }
        }

        public PreDefinedCallRate DefaultCallRate
        {
            get { return _defaultCallRate; }
            set
            {
                if (_defaultCallRate != value)
                {
                    _defaultCallRate = value;
                    OnPropertyChanged("DefaultCallRate");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// True: calls never mark their packets with the provisioned QoS values.
        /// </summary>
        public bool NeverUseQoS
        {
            get { return _neverUseQoS; }
            set
            {
                if (_neverUseQoS != value)
                {
                    _neverUseQoS = value;
                    OnPropertyChanged("NeverUseQoS");
                    OnPropertyChanged("UseProvisionedQoS");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// The opposite of NeverUseQoS, for the other choice of the pair.
        /// </summary>
        public bool UseProvisionedQoS
        {
            get { return !_neverUseQoS; }
            set { NeverUseQoS = !value; }
        }
    }
}
