/*
 * Tracks which local network connection the application uses and reports when it changes. The
 * constructor picks a preferred active IPv4 interface (VPN, then wired, then whatever was found
 * first). Init then subscribes to NIC-change and re-login events from the call-control dispatcher,
 * and each NIC change looks the connection up again by its new IP address. Assigning a different
 * value to NetworkConnectionInfo turns a 3-second Wi-Fi signal poll on or off, asks the CMA
 * connection manager to log in again, and raises NetworkStatusChanged. Init must run after
 * construction, or no events or timer ticks are handled.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using NativeWifi;
using System.Timers;
using RealPresenceDesktop.ServiceEngine;
using System;
using static System.Environment;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Preference;
using System.Windows.Threading;

namespace RealPresenceDesktop.Model.Network
{
    class NetworkMonitor : INetworkMonitor
    {
        /// <summary>
        /// Raised with null event args when the tracked connection changes, when its polled Wi-Fi
        /// signal quality changes, or on demand.
        /// </summary>
        public event System.EventHandler NetworkStatusChanged;

        public string CurrentIPAddress
        {
            get
            {
                // Set only by OnNicChanged, so this stays null until the first NIC change event
                // arrives.
                return _ipAddress;
            }
        }

        public NetworkInfo NetworkConnectionInfo
        {
            get
            {
                bool cmaEnabled = Convert.ToBoolean(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_CMA).Value);
                bool natEnabled = Convert.ToBoolean(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.USE_NAT_CONFIG));                                                                                                    
                bool autodetect = Convert.ToBoolean(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.AUTO_DETECT_NAT_ADDRESS));                                                                                           
                // The manual NAT address overrides the tracked connection only when CMA is
                // disabled, NAT is enabled and auto-detect is off. The entry is rebuilt on every
                // read, so changes made to the returned object are not kept. The signal timer
                // reads the backing field and ignores this override.
                if (!cmaEnabled && natEnabled && !autodetect) 
                { 
                    string natAddress = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.NAT_WAN_ADDRESS);
                    NetworkInfo info = new NetworkInfo();
                    info.InterfaceName = "NAT Manually Input Address";
                    info.IpAddress = natAddress;
                    info.SignalStregth = 0;
                    info.Type = NetWorkType.NAT;
                    LogManager.Debug("Get network connection info from manul input of NAT.");
                    return info;
                }

                return _networkConnectionInfo;
            }
            set
            {
                // When both the old and new values are null, nothing happens. Otherwise the
                // short-circuit order reaches Equals only when both are non-null. The comparison
                // uses the stored field, not the NAT override the getter may return.
                if (_networkConnectionInfo != null || value != null)
                {
                    if ((_networkConnectionInfo == null && value != null) || (_networkConnectionInfo != null && value == null) || !_networkConnectionInfo.Equals(value))
                    {
                        _networkConnectionInfo = value;
                        // Signal polling runs only while the stored connection is wireless; null
                        // or any other type stops it.
                        if (_networkConnectionInfo == null || _networkConnectionInfo.Type != NetWorkType.Wireless)
                        {
                            _wirelessSignalStregthTimer.Enabled = false;
                        }
                        else
                        {
                            _wirelessSignalStregthTimer.Enabled = true;
                        }                      
                      
                        // Every real change, including a change to null, triggers a CMA re-login
                        // before listeners are notified.
                        ModuleContext.Instance.CMAConnectionManager.ReloginCMA();

                        if (NetworkStatusChanged != null)
                        {
                            NetworkStatusChanged(this, null);
                        }                       
                    }
                }
            }
        }

        private NetworkInfo _networkConnectionInfo = null;

        /// <summary>
        /// Polls every 3000 ms; System.Timers.Timer raises Elapsed on a thread-pool thread, not the
        /// UI thread.
        /// </summary>
        private Timer _wirelessSignalStregthTimer = new Timer(3000);
        private ICallControlManagerEventDispatcher _eventDispatcher;
        private WlanClient _wlanClient;
        private string _ipAddress;

        public NetworkMonitor(ICallControlManagerEventDispatcher dispatcher)
        {
            try
            {
                _wlanClient = new WlanClient();
            }
            catch(Exception)
            {
                // If the Wi-Fi client cannot be created, every wireless signal lookup returns 0
                // instead of failing.
                _wlanClient = null;
            }

            // Assigned to the field directly, so the initial choice neither re-logs CMA nor raises
            // NetworkStatusChanged.
            _networkConnectionInfo = GetPerferNetworkConnection();
            
            if (_networkConnectionInfo != null && _networkConnectionInfo.Type == NetWorkType.Wireless)
            {
                _wirelessSignalStregthTimer.Enabled = true;
            }

            _eventDispatcher = dispatcher;
        }

        /// <summary>
        /// Calling this more than once attaches every handler again, which duplicates callbacks. It
        /// always returns true.
        /// </summary>
        public bool Init()
        {           
            _wirelessSignalStregthTimer.Elapsed += OnTimerEvent;
            _eventDispatcher.NicChanged += OnNicChanged;
            _eventDispatcher.ReLoginReqReceived += OnReLoginReqReceived;
            
            return true;
        }

        /// <summary>
        /// Builds one entry per interface that is up, is not loopback, and has a non-loopback IPv4
        /// address.
        /// </summary>
        private NetworkInfo[] GetAllActiveNetworkInfos()
        {
            List<NetworkInfo> netInfos = new List<NetworkInfo>();

            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface network in networks)
            {
                if ((network.OperationalStatus == OperationalStatus.Up)
                    && (network.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    String ipAddress = GetIPv4AddressFromNetInterface(network);
                    
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        NetworkInfo info = new NetworkInfo();
                        info.ID = network.Id;
                        info.InterfaceName = network.Name;
                        info.Type = NetworkTypeConverter(network.NetworkInterfaceType);
                        info.IpAddress = ipAddress;
                        // Non-wireless interfaces get a signal strength of 0.
                        info.SignalStregth = GetSignalStrengthForWirelessInterface(network);
                        netInfos.Add(info);
                    }
                }
            }

            // VPN types are assigned only after the full list exists, because the check depends on
            // how many interfaces were found.
            CheckVPNConnection(netInfos);

            return netInfos.ToArray();
        }

        private UInt32 GetSignalStrengthForWirelessInterface(NetworkInterface nic)
        {
            UInt32 percentage = 0;
            
            try
            {
                // Any failure in the Wi-Fi lookup, such as a malformed ID or no current
                // connection, is logged and yields 0.
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    percentage = GetSignalStrengthByNetworkInterfaceID(nic.Id);
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            return percentage;
        }

        private UInt32 GetSignalStrengthByNetworkInterfaceID(string id)
        {
            WlanClient.WlanInterface wlanIface = GetWlanInterfaceByID(id);
            if (wlanIface != null)
            {
                // Can throw when the interface has no current connection; the callers catch this.
                return (UInt32)wlanIface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality;
            }

            return 0;
        }

        private NetWorkType NetworkTypeConverter(NetworkInterfaceType type)
        {
            // Every type other than Wireless80211 maps to Wire, so VPN can only come from
            // CheckVPNConnection.
            if (type == NetworkInterfaceType.Wireless80211)
            {
                return NetWorkType.Wireless;
            }
            else
            {
                return NetWorkType.Wire;
            }
        }

        private string GetIPv4AddressFromNetInterface(NetworkInterface network)
        {
            string ipaddress = "";
            IPInterfaceProperties ipProperties = network.GetIPProperties();

            foreach (IPAddressInformation ip  in ipProperties.UnicastAddresses)
            {
                if (ip.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    continue;
                }

                if (IPAddress.IsLoopback(ip.Address))
                {
                    continue;
                }

                ipaddress = (ip.Address).ToString();
            }

            return ipaddress;
        }

        private void CheckVPNConnection(List<NetworkInfo> netInfos)
        {
            // Relabels only when more than one interface is active, so a lone VPN interface stays
            // Wire. The name match is case-sensitive.
            if (netInfos.Count > 1)
            {
                foreach (NetworkInfo netInfo in netInfos)
                {
                    if (netInfo.InterfaceName.Contains("VPN"))
                    {
                        netInfo.Type = NetWorkType.VPN;
                    }
                }
            }
        }

        /// <summary>
        /// Examples: [Wireless, Wire, VPN] gives VPN; [Wireless, Wire] gives Wire; [Wireless] gives
        /// Wireless; an empty list gives null. Within each type, the first interface listed wins.
        /// </summary>
        private NetworkInfo GetPerferNetworkConnection()
        {
            NetworkInfo[] netInfos = GetAllActiveNetworkInfos();

            NetworkInfo vpnInfo = null;
            NetworkInfo wireInfo = null;

            foreach (NetworkInfo info in netInfos)
            {
                if (info.Type == NetWorkType.VPN)
                {
                    if (vpnInfo == null)
                    {
                        vpnInfo = info;
                    }
                }
                else if (info.Type == NetWorkType.Wire)
                {
                    if (wireInfo == null)
                    {
                        wireInfo = info;
                    }
                }
            }

            if (vpnInfo != null)
            {
                return vpnInfo;
            }
            else if (wireInfo != null)
            {
                return wireInfo;
            }
            else if (netInfos.Length > 0)
            {
                return netInfos[0];
            }

            return null;
        }

        private NetworkInfo GetNetworkInfoFromIPAddress(string ip)
        {
            NetworkInfo foundInfo = null;

            NetworkInfo[] netInfos = GetAllActiveNetworkInfos();
            foreach (NetworkInfo info in netInfos)
            {
                // Exact string match against the freshly enumerated interfaces; the first hit is
                // returned.
                if (info.IpAddress.Equals(ip))
                {
                    foundInfo = info;
                    break;
                }
            }

            // log debug info
            if (foundInfo == null)
            {
                // On a miss, logs the searched IP and every active interface to help trace why the
                // new address was not found.
                LogManager.Debug("NOT FOUND NETWORKINFO ---------- to search new ip: " + ip);

                if (netInfos != null)
                {
                    LogManager.Debug("NOT FOUND NETWORKINFO ---------- all network card info:");
                    foreach (NetworkInfo info in netInfos)
                    {
                        LogManager.Debug("----------network card info--------- type :" + info.Type + " name: " + info.InterfaceName + " IP : " + info.IpAddress);
                    }
                }
            }
            // end log

            return foundInfo;
        }

        private WlanClient.WlanInterface GetWlanInterfaceByID(string id)
        {
            if (_wlanClient != null)
            {
                // Throws if the ID is not in GUID format; the callers catch this.
                Guid guid = new Guid(id);
                WlanClient.WlanInterface[] wlanIfaces = _wlanClient.Interfaces;
                foreach (WlanClient.WlanInterface wlanIface in wlanIfaces)
                {
                    if (wlanIface.InterfaceGuid.Equals(guid))
                    {
                        return wlanIface;
                    }
                }
            }

            return null;
        }

        private void OnNicChanged(object sender, NicChangedEventArgs args)
        {
            _ipAddress = args.NewIPAddressStr;
            // Goes through the property setter, so a change re-logs CMA, toggles polling and
            // raises the event. If the lookup fails, this stores null.
            NetworkConnectionInfo = GetNetworkInfoFromIPAddress(args.NewIPAddressStr);

            // Read through the getter, so when the NAT override applies this is never null and no
            // retry is scheduled.
            if (NetworkConnectionInfo == null)
            {
                LogManager.Info("New network connectiong is null, try again 3s later");
                // One-shot retry after 3 s for an address not yet visible on any interface.
                // DispatcherTimer runs on the dispatcher of the creating thread, and it reads
                // _ipAddress at tick time, so it uses the newest address if another event arrived
                // meanwhile.
                DispatcherTimer t = new DispatcherTimer();
                t.Interval = TimeSpan.FromSeconds(3);
                t.Tick += (s, e) =>
                {
                    NetworkConnectionInfo = GetNetworkInfoFromIPAddress(_ipAddress);
                    LogManager.Info("Change to new network connection: {0}", NetworkConnectionInfo != null ? NetworkConnectionInfo.InterfaceName : "");
                    t.Stop();
                };
                t.Start();
            }

            // Logs right away even when a retry is pending, in which case the name is empty.
            LogManager.Info("Change to new network connection: {0}", NetworkConnectionInfo != null ? NetworkConnectionInfo.InterfaceName : "");
        }

        private void OnReLoginReqReceived(object sender, ReLoginReqEventArgs e)
        {
            ModuleContext.Instance.CMAConnectionManager.ReloginCMA();
        }

        private void OnTimerEvent(Object sender, ElapsedEventArgs args)
        {
            // if network connection is changed, the signal regth callback function should be called.
            // so we only check the current connetion.
            if (_networkConnectionInfo != null)
            {
                try
                {
                    // Exceptions here, for example from a non-GUID ID or a disconnected interface,
                    // are swallowed so the timer keeps running.
                    UInt32 signalRegth = GetSignalStrengthByNetworkInterfaceID(_networkConnectionInfo.ID);
                    if (signalRegth != _networkConnectionInfo.SignalStregth)
                    {
                        // Updates the stored object in place rather than through the setter, so a
                        // signal change raises the event without a CMA re-login.
                        _networkConnectionInfo.SignalStregth = signalRegth;
                        if (NetworkStatusChanged != null)
                        {
                            NetworkStatusChanged(this, null);
                        }       
                    }
                }
                catch (Exception)
                {
                }       
            }
        }

        /// <summary>
        /// Notifies listeners without any state change, for callers that need them to refresh.
        /// </summary>
        public void TriggerNetworkStatusChanged()
        {
            if (NetworkStatusChanged != null)
            {
                NetworkStatusChanged(this, null);
            }
        }
    }
}
