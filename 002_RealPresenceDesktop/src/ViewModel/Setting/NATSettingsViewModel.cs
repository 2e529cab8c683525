using System;
using System.Net;
using System.Net.Sockets;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// The NAT page: the first UDP and TCP ports of the call port ranges, and the public (WAN)
    /// address used behind a NAT, detected automatically or typed in. Each range keeps the width
    /// it was stored with, so moving its first port moves its last port too.
    /// </summary>
    public class NATSettingsViewModel : SettingPanelBaseViewModel
    {
        /// <summary>
        /// The first port given by the Reset buttons.
        /// </summary>
        public const int DEFAULT_START_PORT = 3230;

        /// <summary>
        /// Ports below this are reserved for the system.
        /// </summary>
        public const int MIN_PORT = 1024;
        public const int MAX_PORT = 65535;

        /// <summary>
        /// Width of a range with no stored last port: eight ports, 3230 to 3237.
        /// </summary>
        private const int DEFAULT_PORT_SPAN = 7;

        private readonly ISettingRetriever _preferenceManager;

        private int _udpStartPort = DEFAULT_START_PORT;
        private int _udpPortSpan = DEFAULT_PORT_SPAN;
        private int _tcpStartPort = DEFAULT_START_PORT;
        private int _tcpPortSpan = DEFAULT_PORT_SPAN;
        private bool _useNatConfig;
        private bool _autoDetectNatAddress = true;
        private string _natWanAddress = string.Empty;
        private string _errorMsg = string.Empty;

        public NATSettingsViewModel(ISettingRetriever val)
        {
            LogManager.Debug("NATSettingsViewModel::start!");
            _preferenceManager = val;
            getPreferenceValueFromDB();
        }

        #region Checks

        /// <summary>
        /// The whole UDP range must lie between 1024 and 65535; otherwise ErrorMsg says so.
        /// </summary>
        public bool checkUdpStartPort()
        {
            if (!IsRangeValid(_udpStartPort, _udpPortSpan))
            {
                ErrorMsg = string.Format(StringUtils.GetString("RPD_SETTING_NAT_INVALID_UDP_PORT"), MIN_PORT, MAX_PORT - _udpPortSpan);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The whole TCP range must lie between 1024 and 65535; otherwise ErrorMsg says so.
        /// </summary>
        public bool checkTcpStartPort()
        {
            if (!IsRangeValid(_tcpStartPort, _tcpPortSpan))
            {
                ErrorMsg = string.Format(StringUtils.GetString("RPD_SETTING_NAT_INVALID_TCP_PORT"), MIN_PORT, MAX_PORT - _tcpPortSpan);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A typed WAN address must be an IPv4 address in dotted form; it is not checked when NAT
        /// is off or the address is detected automatically.
        /// </summary>
        public bool checkIpFormat()
        {
            if (!UseNatConfig || AutoDetectNatAddress)
            {
                return true;
            }
            if (!IsIPv4Address(NatWanAddress))
            {
                ErrorMsg = StringUtils.GetString("RPD_SETTING_NAT_INVALID_WAN_ADDRESS");
                return false;
            }
            return true;
        }

        /// <summary>
        /// All fields valid; the first invalid one leaves its message in ErrorMsg.
        /// </summary>
        public bool CanSave()
        {
            return checkUdpStartPort() && checkTcpStartPort() && checkIpFormat();
        }

        private static bool IsRangeValid(int startPort, int span)
        {
            return startPort >= MIN_PORT && startPort + span <= MAX_PORT;
        }

        /// <summary>
        /// Four dot-separated numbers from 0 to 255, for example 203.0.113.7.
        /// </summary>
        public static bool IsIPv4Address(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }
            string trimmed = text.Trim();
            string[] parts = trimmed.Split('.');
            if (parts.Length != 4)
            {
                return false;
            }
            foreach (string part in parts)
            {
                int number;
                if (part.Length == 0 || part.Length > 3 || !Int32.TryParse(part, out number) || number < 0 || number > 255)
                {
                    return false;
                }
            }
            IPAddress address;
            return IPAddress.TryParse(trimmed, out address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Raises the change of a property again, so a binding shows the kept value after the
        /// user emptied its field.
        /// </summary>
        public void TriggerOnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        #endregion

        public override void SaveAll()
        {
            LogManager.Debug("NATSettingsViewModel::SaveAll enter!");
            StorePreference(_preferenceManager, PreferenceKey.CALL_UDP_START_PORT, _udpStartPort.ToString());
            StorePreference(_preferenceManager, PreferenceKey.CALL_UDP_END_PORT, UdpEndPort.ToString());
            StorePreference(_preferenceManager, PreferenceKey.CALL_TCP_START_PORT, _tcpStartPort.ToString());
            StorePreference(_preferenceManager, PreferenceKey.CALL_TCP_END_PORT, TcpEndPort.ToString());
            StorePreference(_preferenceManager, PreferenceKey.USE_NAT_CONFIG, _useNatConfig.ToString());
            StorePreference(_preferenceManager, PreferenceKey.AUTO_DETECT_NAT_ADDRESS, _autoDetectNatAddress.ToString());
            StorePreference(_preferenceManager, PreferenceKey.NAT_WAN_ADDRESS, (_natWanAddress ?? string.Empty).Trim());
            LogManager.Debug("NATSettingsViewModel::SaveAll exit!");
        }

        public override void CancelSetting()
        {
            getPreferenceValueFromDB();
            ErrorMsg = string.Empty;
        }

        private void getPreferenceValueFromDB()
        {
            int udpStart = ReadInt(_preferenceManager, PreferenceKey.CALL_UDP_START_PORT, DEFAULT_START_PORT);
            int udpEnd = ReadInt(_preferenceManager, PreferenceKey.CALL_UDP_END_PORT, udpStart + DEFAULT_PORT_SPAN);
            _udpPortSpan = udpEnd >= udpStart ? udpEnd - udpStart : DEFAULT_PORT_SPAN;
            UdpStartPort = udpStart;

            int tcpStart = ReadInt(_preferenceManager, PreferenceKey.CALL_TCP_START_PORT, DEFAULT_START_PORT);
            int tcpEnd = ReadInt(_preferenceManager, PreferenceKey.CALL_TCP_END_PORT, tcpStart + DEFAULT_PORT_SPAN);
            _tcpPortSpan = tcpEnd >= tcpStart ? tcpEnd - tcpStart : DEFAULT_PORT_SPAN;
            TcpStartPort = tcpStart;

            OnPropertyChanged("UdpEndPort");
            OnPropertyChanged("TcpEndPort");

            UseNatConfig = ReadBool(_preferenceManager, PreferenceKey.USE_NAT_CONFIG, false);
            AutoDetectNatAddress = ReadBool(_preferenceManager, PreferenceKey.AUTO_DETECT_NAT_ADDRESS, true);
            NatWanAddress = ReadString(_preferenceManager, PreferenceKey.NAT_WAN_ADDRESS, string.Empty);
        }

        #region Properties

        public int UdpStartPort
        {
            get { return _udpStartPort; }
            set
            {
                if (_udpStartPort != value)
                {
                    _udpStartPort = value;
                    OnPropertyChanged("UdpStartPort");
                    OnPropertyChanged("UdpEndPort");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// The last UDP port: the first one plus the stored width of the range.
        /// </summary>
        public int UdpEndPort
        {
            get { return _udpStartPort + _udpPortSpan; }
        }

        public int TcpStartPort
        {
            get { return _tcpStartPort; }
            set
            {
                if (_tcpStartPort != value)
                {
                    _tcpStartPort = value;
                    OnPropertyChanged("TcpStartPort");
                    OnPropertyChanged("TcpEndPort");
                    NotifySettingChanged();
                }
            }
        }

        public int TcpEndPort
        {
            get { return _tcpStartPort + _tcpPortSpan; }
        }

        /// <summary>
        /// The client is behind a NAT and announces a public address.
        /// </summary>
        public bool UseNatConfig
        {
            get { return _useNatConfig; }
            set
            {
                if (_useNatConfig != value)
                {
                    _useNatConfig = value;
                    OnPropertyChanged("UseNatConfig");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// The public address is detected; false means NatWanAddress is used.
        /// </summary>
        public bool AutoDetectNatAddress
        {
            get { return _autoDetectNatAddress; }
            set
            {
                if (_autoDetectNatAddress != value)
                {
                    _autoDetectNatAddress = value;
                    OnPropertyChanged("AutoDetectNatAddress");
                    OnPropertyChanged("ManualNatAddress");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// The opposite of AutoDetectNatAddress, for the "manual" choice.
        /// </summary>
        public bool ManualNatAddress
        {
            get { return !_autoDetectNatAddress; }
            set { AutoDetectNatAddress = !value; }
        }

        public string NatWanAddress
        {
            get { return _natWanAddress; }
            set
            {
                if (_natWanAddress != value)
                {
                    _natWanAddress = value;
                    OnPropertyChanged("NatWanAddress");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Why the last check failed; empty when it passed.
        /// </summary>
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set
            {
                if (_errorMsg != value)
                {
                    _errorMsg = value;
                    OnPropertyChanged("ErrorMsg");
                }
            }
        }

        #endregion
    }
}
