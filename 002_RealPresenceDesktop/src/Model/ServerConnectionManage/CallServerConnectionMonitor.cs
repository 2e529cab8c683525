/*
 * Keeps a provisioning XML file in step with the user's call preferences and drives a
 * CallServerConnector that reads its settings from that same file path. InitCallServerConnection
 * must run first: it fills the server addresses and writes the XML, starts the connector, and only
 * then subscribes to preference changes. After that, each watched preference change rewrites the
 * file and restarts the connector. The connector's SIP and gatekeeper monitors raise status
 * events, and the handlers copy their status and error into two indicator objects that callers
 * read through the two public properties.
 */
using System.Xml;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.Model.ServerConnectionManage
{
    /// <summary>
    /// Use CallServerConnector instance to connect all call servers
    /// This class can monitor both the preference for services and the connection state for each server
    /// </summary>
    public class CallServerConnectionMonitor
    {
        /// <summary>
        /// Snapshot of SIP connection state handed out by SipServerConnectionStatus; status and
        /// error come from the connector's SIP monitor, the address from preferences.
        /// </summary>
        private ServerConnectionStatusIndicator _sipServerConnectionStatusIndicator = new ServerConnectionStatusIndicator();
        private ServerConnectionStatusIndicator _gkServerConnectionStatusIndicator = new ServerConnectionStatusIndicator();

        /// <summary>
        /// True until the first InitCallServerConnection has written the file; while true,
        /// UpdateProvisionDataXml derives CurrentSigninMode from the ENTRANCE_MODE preference.
        /// </summary>
        private bool _isFistInit = true;

        // private members
        private PreferenceNotificationMediator _preferenceNotificationMediator;
        /// <summary>
        /// Source of every preference value written to the XML and of the server addresses; the
        /// mediator also watches changes through it.
        /// </summary>
        private ISettingRetriever _settingRetriever;
        private CallServerConnector _connector;
        /// <summary>
        /// The same path is given to the connector in the constructor, so what
        /// UpdateProvisionDataXml saves here is the file the connector is started or restarted
        /// against.
        /// </summary>
        private string _provisionDataFilePath;

        // public functions
        // Input parameters:
        // 1. SIP_Profile.xml file path including the file name
        // 2. The ISettingRetriever instance
        public CallServerConnectionMonitor(string provisionXmlFilePath, ISettingRetriever settingRetriever)
        {
            _provisionDataFilePath = provisionXmlFilePath;
            _connector = new CallServerConnector(_provisionDataFilePath);
            _settingRetriever = settingRetriever;
            // Subscribing in the constructor, before InitCallServerConnection calls Start, means
            // no status change raised during the first connect attempt is missed.
            _connector.GetGkServerConnectionMonitor().ConnectionStatusChanged += new EventHandler(OnGkServerConnectionStatusChanged);
            _connector.GetSipServerConnectionMonitor().ConnectionStatusChanged += new EventHandler(OnSipServerConnectionStatusChanged);
        }


        /// <summary>
        /// Runs on each SIP status change: pulls the current error and status from the connector's
        /// SIP monitor into the indicator, then logs by state; the error is dumped only when
        /// Disconnected and non-null.
        /// </summary>
        void OnSipServerConnectionStatusChanged(object sender, EventArgs args)
        {
            // ErrorMessage is copied before Status so a reader that reacts to the new status
            // already sees the matching error.
            _sipServerConnectionStatusIndicator.ErrorMessage = _connector.GetSipServerConnectionMonitor().ErrorMessage;
            _sipServerConnectionStatusIndicator.Status = _connector.GetSipServerConnectionMonitor().Status;
            if (_sipServerConnectionStatusIndicator.Status == ServerConnectionStatus.Disconnected)
            {
                LogManager.Info("SIP server connecting failed.");

                if (_sipServerConnectionStatusIndicator.ErrorMessage != null)
                {
                    LogManager.Info("{0}", _sipServerConnectionStatusIndicator.ErrorMessage.Dump());
                }
            }

            if (_sipServerConnectionStatusIndicator.Status == ServerConnectionStatus.Connected)
                LogManager.Info("SIP server connected.");

            if (_sipServerConnectionStatusIndicator.Status == ServerConnectionStatus.Connecting)
                LogManager.Info("SIP server connecting......");
        }

        /// <summary>
        /// Mirrors the SIP handler for the gatekeeper monitor, except that its messages go to the
        /// console rather than to LogManager.
        /// </summary>
        void OnGkServerConnectionStatusChanged(object sender, EventArgs args)
        {
            _gkServerConnectionStatusIndicator.ErrorMessage = _connector.GetGkServerConnectionMonitor().ErrorMessage;
            _gkServerConnectionStatusIndicator.Status = _connector.GetGkServerConnectionMonitor().Status;
            if (_gkServerConnectionStatusIndicator.Status == ServerConnectionStatus.Disconnected)
            {
                System.Console.WriteLine("Gatekeeper connecting failed.");
                if (_gkServerConnectionStatusIndicator.ErrorMessage != null)
                {
                    System.Console.WriteLine("{0}", _gkServerConnectionStatusIndicator.ErrorMessage.Dump());
                }
            }

            if (_gkServerConnectionStatusIndicator.Status == ServerConnectionStatus.Connected)
                System.Console.WriteLine("Gatekeeper connected.");

            if (_gkServerConnectionStatusIndicator.Status == ServerConnectionStatus.Connecting)
                System.Console.WriteLine("Gatekeeper connecting......");
        }

        /// <summary>
        /// Builds the set of preference keys whose change should rewrite the provisioning file and
        /// restart the connector; a key must be in this list for a change to it alone to trigger
        /// OnPreferenceChanged.
        /// </summary>
        private void MonitorPreferenceChange()
        {
            List<PreferenceKey> preferenceKeyList = new List<PreferenceKey>();
            preferenceKeyList.Add(PreferenceKey.ENABLE_H323);
            preferenceKeyList.Add(PreferenceKey.GK_SERVER_REGISTRATION);
            preferenceKeyList.Add(PreferenceKey.GK_ADDRESS);
            preferenceKeyList.Add(PreferenceKey.H323_DISPLAYNAME);
            preferenceKeyList.Add(PreferenceKey.H323_ALIAS);
            preferenceKeyList.Add(PreferenceKey.H323_E164_NUMBER);
            preferenceKeyList.Add(PreferenceKey.H323_INBOUND_RATE);
            preferenceKeyList.Add(PreferenceKey.H323_OUTBOUND_RATE);
            preferenceKeyList.Add(PreferenceKey.H323_ENABLE_H460);

            preferenceKeyList.Add(PreferenceKey.ENABLE_SIP);
            preferenceKeyList.Add(PreferenceKey.SIP_SERVER_REGISTRATION);
            preferenceKeyList.Add(PreferenceKey.SIP_PROXY_SERVER);
            preferenceKeyList.Add(PreferenceKey.SIP_REGISTAR_SERVER);
            preferenceKeyList.Add(PreferenceKey.SIP_TRANSPORT);
            preferenceKeyList.Add(PreferenceKey.SIP_INBOUND_RATE);
            preferenceKeyList.Add(PreferenceKey.SIP_OUTBOUND_RATE);
            preferenceKeyList.Add(PreferenceKey.SIP_USERNAME);
            preferenceKeyList.Add(PreferenceKey.SIP_DOMAIN);
            preferenceKeyList.Add(PreferenceKey.SIP_AUTHORIZATION_NAME);
            preferenceKeyList.Add(PreferenceKey.SIP_PASSWORD);
            preferenceKeyList.Add(PreferenceKey.SIP_CLIENT_LISTENING_PORT);
            preferenceKeyList.Add(PreferenceKey.SIP_CLIENT_LISTENING_TLS_PORT);

            preferenceKeyList.Add(PreferenceKey.CALL_TCP_START_PORT);
            preferenceKeyList.Add(PreferenceKey.CALL_TCP_END_PORT);
            preferenceKeyList.Add(PreferenceKey.CALL_UDP_START_PORT);
            preferenceKeyList.Add(PreferenceKey.CALL_UDP_END_PORT);
            preferenceKeyList.Add(PreferenceKey.USE_NAT_CONFIG);
            preferenceKeyList.Add(PreferenceKey.SUPPORT_SIMPLE_SDP);
            preferenceKeyList.Add(PreferenceKey.AUTO_DETECT_NAT_ADDRESS);
            preferenceKeyList.Add(PreferenceKey.NAT_WAN_ADDRESS);
            preferenceKeyList.Add(PreferenceKey.USE_FIXED_PORTS);
            preferenceKeyList.Add(PreferenceKey.DEFAULT_CALL_RATE);
            preferenceKeyList.Add(PreferenceKey.CALL_AES_ENCRYTPTION);
            preferenceKeyList.Add(PreferenceKey.ENABLE_CDR);
            preferenceKeyList.Add(PreferenceKey.CDR_SERVER);
            preferenceKeyList.Add(PreferenceKey.CDR_SERVER_ADDRESS);
            preferenceKeyList.Add(PreferenceKey.CDR_TRANSPORT);
            preferenceKeyList.Add(PreferenceKey.USE_ADLOGIN_CREDENTIALS);
            preferenceKeyList.Add(PreferenceKey.CDR_USER_NAME);
            preferenceKeyList.Add(PreferenceKey.CDR_PASSWORD);
            preferenceKeyList.Add(PreferenceKey.ENABLE_MUSIC_MODE);

            // The mediator is obtained from the shared manager and must be handed back with
            // FinishUsingMediator, as FiniCallServerConnection does.
            _preferenceNotificationMediator = PreferenceNotificationMediatorManager.Instance.ObserveAmongSettings(preferenceKeyList, _settingRetriever);
            _preferenceNotificationMediator.SomePreferenceItemChanged += new EventHandler(OnPreferenceChanged);
        }

        /// <summary>
        /// Takes the gatekeeper address from GK_ADDRESS and the SIP address from the proxy setting,
        /// falling back to the registrar.
        /// </summary>
        private void UpdateServerAddressInConnectionIndicator()
        {
            _gkServerConnectionStatusIndicator.ServerAddress = _settingRetriever.GetPreferenceValue(PreferenceKey.GK_ADDRESS);
            _sipServerConnectionStatusIndicator.ServerAddress = _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_PROXY_SERVER);
            // Both null and "" count as missing: with SIP_PROXY_SERVER "" and SIP_REGISTAR_SERVER
            // "reg.example", the SIP indicator shows "reg.example".
            if (string.IsNullOrEmpty(_sipServerConnectionStatusIndicator.ServerAddress))
            {
                _sipServerConnectionStatusIndicator.ServerAddress = _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_REGISTAR_SERVER);   
            }
        }

        /// <summary>
        /// Raised by the mediator for any watched key; the steps run in order so the indicators and
        /// the file hold the new values before the connector restarts.
        /// </summary>
        private void OnPreferenceChanged(object sender, EventArgs args)
        {
            LogManager.Debug("Enter CallServerConnectionMonitor::OnPreferenceChanged");
            UpdateServerAddressInConnectionIndicator();
            UpdateProvisionDataXml(_provisionDataFilePath);
            // The file is saved before this call, so the restarted connector is given a fully
            // written file.
            _connector.Restart();
        }

        /// <summary>
        /// Must run before preference changes are handled, because MonitorPreferenceChange only
        /// subscribes at its end; in the shown code it returns true on every path that does not
        /// throw.
        /// </summary>
        public bool InitCallServerConnection()
        {
            UpdateServerAddressInConnectionIndicator();
            UpdateProvisionDataXml(_provisionDataFilePath);
            // Cleared after the first file write, so ENTRANCE_MODE is read only here; later
            // rewrites keep whatever CurrentSigninMode holds.
            _isFistInit = false;
            _connector.Start();
            // Subscribing after Start means a preference change can only lead to Restart once the
            // connector is running.
            MonitorPreferenceChange();
            return true;
        }

        /// <summary>
        /// Stops the connector first, then releases the mediator so no further preference change
        /// can restart it.
        /// </summary>
        public void FiniCallServerConnection()
        {
            _connector.Stop();
            PreferenceNotificationMediatorManager.Instance.FinishUsingMediator(_preferenceNotificationMediator);
        }

        // Retrive SIP server connection monitor 
        public IServerConnectionStatusIndicator SipServerConnectionStatus
        {
            // Returns the live indicator object, not a copy, so callers see later updates made by
            // the status handlers.
            get
            {
                return _sipServerConnectionStatusIndicator;
            }
        }

        // Retrive GK server connection monitor 
        public IServerConnectionStatusIndicator GkServerConnectionStatus
        {
            get
            {
                return _gkServerConnectionStatusIndicator;
            }
        }

        #region for ProvisonDataFile
        /// <summary>
        /// Sets one element, addressed by a slash-separated path from the document root, creating
        /// any missing elements along the way.
        /// </summary>
        private void AddOrUpdateXmlNode(XmlDocument doc, string nodePath, string value)
        {
            // SelectSingleNode returns the first match, so if duplicate elements exist only the
            // first one is updated.
            XmlNode node = doc.SelectSingleNode(nodePath);
            if (node == null)
            {
                // "ProvisionResponseMessage/provItems/H323/enableH323" splits into 4 names, so
                // MakeSureXmlNodeExist is asked for index 3, the leaf.
                string[] pathArray = nodePath.Split('/');
                node = MakeSureXmlNodeExist(doc, pathArray, pathArray.Length - 1);
            }

            XmlElement element = node as XmlElement;
            if (element != null)
            {
                // empty xml node for null string or empty string
                if (string.IsNullOrEmpty(value))
                {
                    // IsEmpty removes all children and writes the element as a self-closing tag,
                    // so clearing a value leaves the element in place instead of deleting it.
                    element.IsEmpty = true;
                    return;
                }
                else
                {
                    element.InnerText = value.Trim();
                }
            }
            else
            {
                LogManager.Error("CallServerConnectionMonitor::AddOrUpdateXmlNode element is null.");
            }
        }

        /// <summary>
        /// Returns the element at pathArray[pos], creating it and every missing ancestor; it
        /// recurses from pos down to 0 and builds on the way back up.
        /// </summary>
        private XmlNode MakeSureXmlNodeExist(XmlDocument doc, string[] pathArray, int pos)
        {
            XmlNode node = null;
            // Index 0 is the root element, looked up directly on the document.
            if (pos == 0)
            {
                node = doc.SelectSingleNode(pathArray[0]);
                if (node == null)
                {
                    // Created with an empty namespace URI, so new elements carry no namespace.
                    XmlNode child = doc.CreateNode("element", pathArray[0], "");
                    node = doc.AppendChild(child);
                }
            }
            else
            {
                // The parent is resolved or created first; for the 4-name path the calls go
                // 3→2→1→0, then append "provItems", "H323" and "enableH323" in that order if
                // absent.
                XmlNode parentNode = MakeSureXmlNodeExist(doc, pathArray, pos - 1);
                node = parentNode.SelectSingleNode(pathArray[pos]);
                if (node == null)
                {
                    XmlNode child = doc.CreateNode("element", pathArray[pos], "");
                    node = parentNode.AppendChild(child);
                }
            }

            return node;
        }

        /// <summary>
        /// Loads the provisioning file, overwrites each setting from preferences and the current
        /// call command, then saves it back to the same path; elements not touched here keep their
        /// earlier content.
        /// </summary>
        private void UpdateProvisionDataXml(string fullPath)
        {
            XmlDocument doc = null;
            doc = new XmlDocument();
            try
            {
                // Any load failure, such as a missing file or bad XML, falls into the catch, which
                // rebuilds the file.
                doc.Load(fullPath);
            }
            catch (Exception)
            {
                // The bad file is deleted and replaced with an empty root element, so all values
                // come only from the writes below.
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }

                using (StreamWriter file = File.CreateText(fullPath))
                {
                    file.WriteLine("<ProvisionResponseMessage></ProvisionResponseMessage>");
                }

                // If this second load fails, the exception is not caught here and propagates to
                // InitCallServerConnection or OnPreferenceChanged.
                doc.Load(fullPath);
            }

            // The boolean preferences pass through bool.Parse, which accepts "true" or "false" in
            // any case and throws on anything else.
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/enableH323",
                BoolStringToEnableDisableString(_settingRetriever.GetPreferenceValue(PreferenceKey.ENABLE_H323)));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/gatekeeperType",
                BoolStringToCallServerRegistrationSetting(_settingRetriever.GetPreferenceValue(PreferenceKey.GK_SERVER_REGISTRATION)));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/gatekeeperAddress",
                _settingRetriever.GetPreferenceValue(PreferenceKey.GK_ADDRESS));

            // ENTRANCE_MODE "1", "2" or "3" sets the matching sign-in mode; any other value leaves
            // CurrentSigninMode as it was.
            if (_isFistInit)
            {
                if (ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim() == "1")
                    ModuleContext.Instance.CurrentSigninMode = 1;
                else if (ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim() == "2")
                    ModuleContext.Instance.CurrentSigninMode = 2;
                else if (ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim() == "3")
                    ModuleContext.Instance.CurrentSigninMode = 3;
            }
            // Display name priority depends on the sign-in mode; each branch tries the invitee
            // name from the call command first and falls back to the computer name last. A mode
            // outside 0 to 3 writes no displayName, so the file's earlier value stays.
            if(ModuleContext.Instance.CurrentSigninMode == 0 
                || ModuleContext.Instance.CurrentSigninMode == 2)
            {
                if(App.CallCommand != null)
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName", App.CallCommand.InviteeName);
                }
                else if (!string.IsNullOrEmpty(_settingRetriever.GetPreferenceValue(PreferenceKey.VIRTUAL_BUSINESS_CARD_NAME)))
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName",
                            _settingRetriever.GetPreferenceValue(PreferenceKey.VIRTUAL_BUSINESS_CARD_NAME));
                }
                else
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName", ModuleContext.Instance.CurrentComputerName);
                }
            }
            else if(ModuleContext.Instance.CurrentSigninMode == 1)
            {
                // In mode 1 the sign-in display name is tried before H323_DISPLAYNAME; with
                // CallCommand null, an empty display name and H323_DISPLAYNAME "Room A", "Room A"
                // is written.
                string microsoftName = ModuleContext.Instance.CurrentDisplayName;
                string preferenceName = _settingRetriever.GetPreferenceValue(PreferenceKey.H323_DISPLAYNAME);
                if(App.CallCommand != null)
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName", App.CallCommand.InviteeName);
                }
                else if(!string.IsNullOrEmpty(microsoftName))
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName", microsoftName);
                }
                else if(!string.IsNullOrEmpty(preferenceName))
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName",
                        _settingRetriever.GetPreferenceValue(PreferenceKey.H323_DISPLAYNAME));
                }
                else
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName", ModuleContext.Instance.CurrentComputerName);
                }
            }
            else if(ModuleContext.Instance.CurrentSigninMode == 3)
            {
                // Mode 3 skips the sign-in display name and the business card name and uses only
                // the H.323 display name preference.
                if(App.CallCommand != null)
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName", App.CallCommand.InviteeName);
                }
                else if (!string.IsNullOrEmpty(_settingRetriever.GetPreferenceValue(PreferenceKey.H323_DISPLAYNAME)))
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName",
                            _settingRetriever.GetPreferenceValue(PreferenceKey.H323_DISPLAYNAME));
                }
                else
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/displayName", ModuleContext.Instance.CurrentComputerName);
                }
            }

            // These values are written as stored; a null or empty preference empties the element
            // through AddOrUpdateXmlNode.
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/h323alias",
                        _settingRetriever.GetPreferenceValue(PreferenceKey.H323_ALIAS));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/e164number",
                _settingRetriever.GetPreferenceValue(PreferenceKey.H323_E164_NUMBER));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/inboundCallRate",
                _settingRetriever.GetPreferenceValue(PreferenceKey.H323_INBOUND_RATE));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/outboundCallRate",
                _settingRetriever.GetPreferenceValue(PreferenceKey.H323_OUTBOUND_RATE));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/H323/h460FireWallTraversal",
                _settingRetriever.GetPreferenceValue(PreferenceKey.H323_ENABLE_H460));

            // ENABLE_SIP becomes "enable"/"disable" and SIP_SERVER_REGISTRATION becomes
            // "specify"/"off".
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/enableSIP",
                BoolStringToEnableDisableString(_settingRetriever.GetPreferenceValue(PreferenceKey.ENABLE_SIP)));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/sipServerType",
                BoolStringToCallServerRegistrationSetting(_settingRetriever.GetPreferenceValue(PreferenceKey.SIP_SERVER_REGISTRATION)));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/sipProxyServer",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_PROXY_SERVER));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/sipRegistarServer",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_REGISTAR_SERVER));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/transport",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_TRANSPORT));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/inboundCallRate",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_INBOUND_RATE));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/outboundCallRate",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_OUTBOUND_RATE));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/userName",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_USERNAME));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/domain",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_DOMAIN));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/authorizationName",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_AUTHORIZATION_NAME));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/password",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_PASSWORD));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/sipClientListeningPort",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_CLIENT_LISTENING_PORT));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/SIP/sipClientListeningTLSPort",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SIP_CLIENT_LISTENING_TLS_PORT));

            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/tcpStartPort",
                _settingRetriever.GetPreferenceValue(PreferenceKey.CALL_TCP_START_PORT));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/tcpEndPort",
                _settingRetriever.GetPreferenceValue(PreferenceKey.CALL_TCP_END_PORT));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/udpStartPort",
                _settingRetriever.GetPreferenceValue(PreferenceKey.CALL_UDP_START_PORT));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/udpEndPort",
                _settingRetriever.GetPreferenceValue(PreferenceKey.CALL_UDP_END_PORT));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/useFixedPorts",
                _settingRetriever.GetPreferenceValue(PreferenceKey.USE_FIXED_PORTS));
            // natConfig and autoDetectNATAddr are "on"/"off", while supportSimpleSDP is only
            // lowercased, so "True" is written as "true".
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/natConfig",
                BoolStringToOnOFFString(_settingRetriever.GetPreferenceValue(PreferenceKey.USE_NAT_CONFIG)));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/supportSimpleSDP",
                _settingRetriever.GetPreferenceValue(PreferenceKey.SUPPORT_SIMPLE_SDP).ToLower());
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/autoDetectNATAddr",
                BoolStringToOnOFFString(_settingRetriever.GetPreferenceValue(PreferenceKey.AUTO_DETECT_NAT_ADDRESS)));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/natWANAddress",
                _settingRetriever.GetPreferenceValue(PreferenceKey.NAT_WAN_ADDRESS));
            // These writes override the ones just made: with USE_NAT_CONFIG "False",
            // autoDetectNATAddr becomes "off" and natWANAddress is emptied whatever their
            // preferences say.
            if ("false".Equals(_settingRetriever.GetPreferenceValue(PreferenceKey.USE_NAT_CONFIG).ToLower()))
            {
                AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/autoDetectNATAddr",
                    "off");
                AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/natWANAddress",
                    "");
            }
            else
            {
                // With NAT config on and auto-detect "true", the typed WAN address is emptied so
                // only the detected one can apply; with auto-detect off, the preference value
                // written above stays.
                if ("true".Equals(_settingRetriever.GetPreferenceValue(PreferenceKey.AUTO_DETECT_NAT_ADDRESS).ToLower()))
                {
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/natWANAddress",
                        "");
                }
            }

            string callRate = _settingRetriever.GetPreferenceValue(PreferenceKey.DEFAULT_CALL_RATE);
            PreDefinedCallRate defaultCallRateNumber;
            // The generic TryParse used here is case-sensitive and also accepts numeric strings,
            // so "callrate256" fails and takes the fallback below.
            bool parsed = Enum.TryParse<PreDefinedCallRate>(callRate, out defaultCallRateNumber);
            if (!parsed)
            {
                // Names that do not parse are mapped by hand: "CALLRATE64" becomes AUDIOONLY and
                // "CALLRATE192" becomes CALLRATE256, both ignoring case.
                if (callRate.Equals("CALLRATE64", StringComparison.InvariantCultureIgnoreCase))
                {
                    defaultCallRateNumber = PreDefinedCallRate.AUDIOONLY;
                }
                else if (callRate.Equals("CALLRATE192", StringComparison.InvariantCultureIgnoreCase))
                {
                    defaultCallRateNumber = PreDefinedCallRate.CALLRATE256;
                }
                else
                {
                    // Any other unparsed value, including "" or "callrate256", falls back to
                    // CALLRATE1920.
                    defaultCallRateNumber = PreDefinedCallRate.CALLRATE1920;
                }
            }

            // The enum's numeric value is written, not its name.
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/networkCallRate",
                ((int)defaultCallRateNumber).ToString());
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/h264HighSupport",
                    _settingRetriever.GetPreferenceValue(PreferenceKey.H264_HIGH_SUPPORT));

            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/aesEcription",
                _settingRetriever.GetPreferenceValue(PreferenceKey.CALL_AES_ENCRYTPTION));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/enableMusicMode",
                _settingRetriever.GetPreferenceValue(PreferenceKey.ENABLE_MUSIC_MODE));

            // Content is disabled only when a call command exists and supports HTML5 content; with
            // no call command it is "true".
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/contentEnable",
                (App.CallCommand != null && App.CallCommand.SupportHTML5Content) ? "false" : "true");
            // Version comes from the running application's product version, so it follows the
            // built assembly.
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/General/Version", Application.ProductVersion);
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/General/Model", "Dratavia RealPresence Desktop for Windows");

            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CDR/enableCDR",
                 _settingRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CDR));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CDR/CDRServer",
                 _settingRetriever.GetPreferenceValue(PreferenceKey.CDR_SERVER));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CDR/CDRServerAddress",
                 _settingRetriever.GetPreferenceValue(PreferenceKey.CDR_SERVER_ADDRESS));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CDR/CDRTransport",
                 _settingRetriever.GetPreferenceValue(PreferenceKey.CDR_TRANSPORT));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CDR/useADLoginCredentials",
                 _settingRetriever.GetPreferenceValue(PreferenceKey.USE_ADLOGIN_CREDENTIALS));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CDR/CDRUserName",
                 _settingRetriever.GetPreferenceValue(PreferenceKey.CDR_USER_NAME));
            AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CDR/CDRPassword",
                 _settingRetriever.GetPreferenceValue(PreferenceKey.CDR_PASSWORD));
            
            // The tunnel and SVC settings are written only when a call command exists; without
            // one, whatever these elements held in the file stays unchanged.
            if(App.CallCommand != null)
            {
                if(App.CallCommand.TunnelEnable)
                {
                    // With tunnelling on, the same proxy and port serve both SIP and media, BFCP
                    // is forced onto TCP, RTP runs over TCP, and SVC is turned off.
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/HttpTunnelEnable",
                        "true");

                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/SipHttpTunnelProxy",
                        App.CallCommand.TunnelProxy);

                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/SipHttpTunnelPort",
                        App.CallCommand.TunnelPort);

                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/MediaHttpTunnelProxy",
                        App.CallCommand.TunnelProxy);

                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/MediaHttpTunnelPort",
                        App.CallCommand.TunnelPort);
                    
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/TCPBFCPForced",
                        "true");

                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/RTPMode",
                        "TCP/RTP/AVP");

                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/enableSVC",
                        "false");
                }
                else
                {
                    // Turning tunnelling off resets the flags and RTP mode but leaves any earlier
                    // proxy and port elements in the file.
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/HttpTunnelEnable",
                        "false");
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/TCPBFCPForced",
                        "false");
                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/HTTPProxyTunnel/RTPMode",
                        "RTP/AVP");

                    AddOrUpdateXmlNode(doc, "ProvisionResponseMessage/provItems/CallSettings/enableSVC",
                        "true");
                }
            }

            // Saving overwrites the file in place; the connector sees the new values only after
            // its next Start or Restart.
            doc.Save(fullPath);
        }

        /// <summary>
        /// "true"/"True" gives "enable" and "false" gives "disable"; bool.Parse throws
        /// FormatException on other text and ArgumentNullException on null, which aborts the whole
        /// file update.
        /// </summary>
        private string BoolStringToEnableDisableString(string val)
        {
            if (bool.Parse(val))
                return "enable";
            else
                return "disable";
        }

        /// <summary>
        /// Maps true to "specify" and false to "off" for the gatekeeper and SIP server type
        /// elements, with the same bool.Parse rules.
        /// </summary>
        private string BoolStringToCallServerRegistrationSetting(string val)
        {
            if (bool.Parse(val))
                return "specify";
            else
                return "off";
        }

        /// <summary>
        /// Maps true to "on" and false to "off" for the NAT elements, with the same bool.Parse
        /// rules.
        /// </summary>
        private string BoolStringToOnOFFString(string val)
        {
            if (bool.Parse(val))
                return "on";
            else
                return "off";
        }

        #endregion

    }
}
