/*
 * Holds the provisioning settings received from the CMA server in a private preference store and
 * exposes that store through SettingRetriever. InitDefaultValue and RevertToDefaultValue both load
 * defaults from the same resource XML through a PreferenceValidator that is given the store for
 * both of its store arguments. ParseProvisionResult copies the fields of a ProvisionSetting into
 * the store, each under its own preference key. Every write goes through AddOrModifyItem, which
 * updates an existing item or adds a new one and logs the value with password keys masked. After
 * all fields are written, a single NotifyChanges call announces the batch.
 */
using System;
using System.Collections.Generic;

using RealPresenceDesktop.Model.Preference;
using System.Xml.Serialization;
using RealPresenceDesktop.Utilities;

using ProvisionSetting = RealPresenceDesktop.XMLAPI.schema.ProvisionSetting;

namespace RealPresenceDesktop.Model.CMAIntegration
{
    class CMAProvisionData
    {
        /// <summary>
        /// Single store shared by the validator, the retriever and every AddOrModifyItem call. It
        /// is created empty here, and within this class only the validator and AddOrModifyItem fill
        /// it.
        /// </summary>
        private PreferenceItemStore _itemStore = new PreferenceItemStore();
        /// <summary>
        /// Keys whose values AddOrModifyItem keeps out of the debug log by logging an empty string
        /// in their place; the constructor fills this list once.
        /// </summary>
        private List<PreferenceKey> _passwordPreferenceKey = new List<PreferenceKey>();

        public CMAProvisionData()
        {
            _passwordPreferenceKey.Add(PreferenceKey.CDR_PASSWORD);
            _passwordPreferenceKey.Add(PreferenceKey.CMA_PASSWORD);
            _passwordPreferenceKey.Add(PreferenceKey.RPCLOUD_CMA_PASSWORD);
            _passwordPreferenceKey.Add(PreferenceKey.SIP_PASSWORD);
            _passwordPreferenceKey.Add(PreferenceKey.CLOUD_ACCOUNT_PASSWORD);
            _passwordPreferenceKey.Add(PreferenceKey.TEST_FEATURE_PASSWORD);
        }

        /// <summary>
        /// Returns the store object itself, so a caller holding the retriever sees later writes
        /// from ParseProvisionResult and the default loaders.
        /// </summary>
        public ISettingRetriever SettingRetriever
        {
            get { return _itemStore; }
        }

        /// <summary>
        /// Uses the same defaults file and the same validator arguments as RevertToDefaultValue;
        /// the two methods differ only in calling Validate instead of RevertToDefaultValue.
        /// </summary>
        public void InitDefaultValue()
        {
            LogManager.DebugMethodEnter();
            PreferenceValidator validator = new PreferenceValidator(_itemStore, _itemStore, "./Resources/ProvisionDataDefaultValue.xml");
            validator.Validate();
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// CMAProvisionManager calls this as the last step of a completed logout, so that the
        /// stored values go back to the file's defaults.
        /// </summary>
        public void RevertToDefaultValue()
        {
            LogManager.DebugMethodEnter();
            PreferenceValidator validator = new PreferenceValidator(_itemStore, _itemStore, "./Resources/ProvisionDataDefaultValue.xml");
            validator.RevertToDefaultValue();
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Precondition: result and its H323Setting, SIPSetting, CallSetting, CDRSetting,
        /// QoSSetting, CalendarSetting and CCESetting must be non-null, as must systemName, because
        /// each is dereferenced without a check. Only NATConfig, CdrServer and emailAddress are
        /// tested for null.
        /// </summary>
        public void ParseProvisionResult(ProvisionSetting result)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug("ProvisonResult:: EnableH323 = {0}", result.H323Setting.enableCall.ToString());
            AddOrModifyItem(PreferenceKey.ENABLE_H323, result.H323Setting.enableCall.ToString());
            AddOrModifyItem(PreferenceKey.GK_SERVER_REGISTRATION, result.H323Setting.enableRegistration.ToString());
            AddOrModifyItem(PreferenceKey.GK_ADDRESS, result.H323Setting.gkAddress);
            AddOrModifyItem(PreferenceKey.H323_ALIAS, result.H323Setting.h323Name);
            AddOrModifyItem(PreferenceKey.H323_E164_NUMBER, result.H323Setting.h323Extension);
            AddOrModifyItem(PreferenceKey.H323_INBOUND_RATE, result.H323Setting.inboundCallRate.ToString());
            AddOrModifyItem(PreferenceKey.H323_OUTBOUND_RATE, result.H323Setting.outBoundCallRate.ToString());
            AddOrModifyItem(PreferenceKey.H323_ENABLE_H460, result.H323Setting.h460FireWallTraversal.ToString().ToLower()); // lower case to match enum apiH460Enabling, currently is Disabled/Enabled
            AddOrModifyItem(PreferenceKey.H323_DISPLAYNAME, result.systemName.ToString());

            LogManager.Debug("ProvisonResult:: EnableSIP = {0}", result.SIPSetting.enableCall.ToString());
            AddOrModifyItem(PreferenceKey.ENABLE_SIP, result.SIPSetting.enableCall.ToString());
            AddOrModifyItem(PreferenceKey.SIP_SERVER_REGISTRATION, result.SIPSetting.enableRegistration.ToString());
            AddOrModifyItem(PreferenceKey.SIP_REGISTAR_SERVER, result.SIPSetting.registrarServer);
            AddOrModifyItem(PreferenceKey.SIP_PROXY_SERVER, result.SIPSetting.proxyServer);
            AddOrModifyItem(PreferenceKey.SIP_TRANSPORT, result.SIPSetting.protocol.ToString());
            AddOrModifyItem(PreferenceKey.SIP_INBOUND_RATE, result.SIPSetting.inboundCallRate.ToString());
            AddOrModifyItem(PreferenceKey.SIP_OUTBOUND_RATE, result.SIPSetting.outBoundCallRate.ToString());
            AddOrModifyItem(PreferenceKey.SIP_USERNAME, result.SIPSetting.userName);
            AddOrModifyItem(PreferenceKey.SIP_DOMAIN, result.SIPSetting.domain);
            AddOrModifyItem(PreferenceKey.SIP_AUTHORIZATION_NAME, result.SIPSetting.authorizationName);
            AddOrModifyItem(PreferenceKey.SIP_PASSWORD, result.SIPSetting.password);
            AddOrModifyItem(PreferenceKey.SIP_CLIENT_LISTENING_PORT, result.SIPSetting.sipClientListeningPort.ToString());
            AddOrModifyItem(PreferenceKey.SIP_CLIENT_LISTENING_TLS_PORT, result.SIPSetting.sipClientListeningTLSPort.ToString());
            AddOrModifyItem(PreferenceKey.SIP_VERIFY_CERT, result.SIPSetting.bVerifyCert.ToString());

            AddOrModifyItem(PreferenceKey.USE_FIXED_PORTS, result.CallSetting.useFixedPorts.ToString().ToLower()); // lower case to match enum useFixedPorts, currently is false/true
            LogManager.Debug("ProvisonResult:: NATConfig = " + result.CallSetting.NATConfig);
            // NATConfig is compared case-insensitively. "auto" turns on auto-detect and clears the
            // WAN address, "on" uses the provisioned NATWANAddress, and anything else, including
            // null, turns NAT off and clears the address. For example, "ON" lowers to "on", so the
            // second branch stores auto-detect false, use-NAT true and the server's WAN address.
            if ((null != result.CallSetting.NATConfig) && (result.CallSetting.NATConfig.ToLower().Equals("auto")))
            {
                LogManager.Debug("ProvisonResult:: AUTO NAT DETECTED");
                AddOrModifyItem(PreferenceKey.AUTO_DETECT_NAT_ADDRESS, "true");
                AddOrModifyItem(PreferenceKey.USE_NAT_CONFIG, "true");
                AddOrModifyItem(PreferenceKey.NAT_WAN_ADDRESS, "");
            }
            else if ((null != result.CallSetting.NATConfig) && (result.CallSetting.NATConfig.ToLower().Equals("on")))
            {
                AddOrModifyItem(PreferenceKey.AUTO_DETECT_NAT_ADDRESS, "false");
                AddOrModifyItem(PreferenceKey.USE_NAT_CONFIG, "true");
                AddOrModifyItem(PreferenceKey.NAT_WAN_ADDRESS, result.CallSetting.NATWANAddress);
            }
            else
            {
                AddOrModifyItem(PreferenceKey.AUTO_DETECT_NAT_ADDRESS, "false");
                AddOrModifyItem(PreferenceKey.USE_NAT_CONFIG, "false");
                AddOrModifyItem(PreferenceKey.NAT_WAN_ADDRESS, "");
            }
            // Port ranges are written only when fixed ports are enabled. When they are disabled,
            // the start and end ports already in the store are left unchanged.
            if (result.CallSetting.useFixedPorts)
            {
                AddOrModifyItem(PreferenceKey.CALL_TCP_START_PORT, result.CallSetting.tcpPortStart.ToString());
                AddOrModifyItem(PreferenceKey.CALL_TCP_END_PORT, result.CallSetting.tcpPortEnd.ToString());
                AddOrModifyItem(PreferenceKey.CALL_UDP_START_PORT, result.CallSetting.udpPortStart.ToString());
                AddOrModifyItem(PreferenceKey.CALL_UDP_END_PORT, result.CallSetting.udpPortEnd.ToString());
            }
            AddOrModifyItem(PreferenceKey.CALL_AES_ENCRYTPTION, result.aesEncryption.ToString().ToLower()); // lower case to match enum AESEncrytption, currently is Off/On
            AddOrModifyItem(PreferenceKey.CMA_SOFTWARE_UPDATE_INTERVAL, result.softwareUpdateInterval);
            AddOrModifyItem(PreferenceKey.CALL_STATS_INTERVAL, result.inCallStatsPostInterval);

            AddOrModifyItem(PreferenceKey.ENABLE_CDR, result.CDRSetting.enableCDR.ToString().ToLower());// lower case to match enum callDetailRecordEnabling, currently is disabled/enabled
            // A missing CdrServer is stored as null; otherwise it is lowered.
            AddOrModifyItem(PreferenceKey.CDR_SERVER, (null != result.CDRSetting.CdrServer) ? result.CDRSetting.CdrServer.ToLower() : null);// lower case to match enum cdrServer, useCMA/external
            AddOrModifyItem(PreferenceKey.CDR_SERVER_ADDRESS, result.CDRSetting.CdrServerAddress);
            AddOrModifyItem(PreferenceKey.CDR_TRANSPORT, result.CDRSetting.transport);
            AddOrModifyItem(PreferenceKey.USE_ADLOGIN_CREDENTIALS, result.CDRSetting.useADLoginCredentials.ToString().ToLower());// lower case to match enum externalServerUseLogin, currently is False/True
            AddOrModifyItem(PreferenceKey.CDR_USER_NAME, result.CDRSetting.CdrUserName);
            AddOrModifyItem(PreferenceKey.CDR_PASSWORD, result.CDRSetting.CdrPassword);

            AddOrModifyItem(PreferenceKey.QOS_SERVICE_TYPE, result.QoSSetting.serviceType);
            AddOrModifyItem(PreferenceKey.QOS_AUDIO, result.QoSSetting.audio);
            AddOrModifyItem(PreferenceKey.QOS_VIDEO, result.QoSSetting.video);
            AddOrModifyItem(PreferenceKey.QOS_FECC, result.QoSSetting.fecc);

            AddOrModifyItem(PreferenceKey.CALENDAR_ENABLE_CALENDAR, result.CalendarSetting.enableCalendar.ToString().ToLower());// lower case to match enum enableCalendar, currently is False/True
            AddOrModifyItem(PreferenceKey.CALENDAR_EXCHANGE_SERVER, result.CalendarSetting.exchangeServer);
            AddOrModifyItem(PreferenceKey.CALENDAR_ALERT_TONE, result.CalendarSetting.alertTone.ToString().ToLower());// lower case to match enum alertTone, currently is Off/On
            AddOrModifyItem(PreferenceKey.CALENDAR_DISPLAY_PRIVATE_MEETING, result.CalendarSetting.displayPrivateMeeting.ToString().ToLower());// lower case to match enum displayPrivateMeeting, currently is False/True
            AddOrModifyItem(PreferenceKey.CALENDAR_MEETING_REMINDER_TIME, result.CalendarSetting.meetingReminderTime.ToString());
            AddOrModifyItem(PreferenceKey.CALENDAR_CHECK_FOR_NEW_MESSAGE, result.CalendarSetting.checkMsgInterval.ToString());
            // A missing emailAddress is stored as null.
            AddOrModifyItem(PreferenceKey.CALENDAR_EMAIL_ADDRESS, (null != result.CalendarSetting.emailAddress) ? result.CalendarSetting.emailAddress.ToString() : null);
            AddOrModifyItem(PreferenceKey.CCE_ENABLE_CCE, result.CCESetting.enableCCE.ToString());
            AddOrModifyItem(PreferenceKey.CCE_BYOD_URL, result.CCESetting.cceServiceUrl);

            // A single NotifyChanges call follows the whole batch, so it runs only after every
            // field above has been written.
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Looks the key up first. An existing item is changed in place through
        /// ChangeValueAndNotify, and a missing one is created by AddItem. Keys in the password list
        /// are logged with an empty value; all other values, including null, are logged as given.
        /// </summary>
        private void AddOrModifyItem(PreferenceKey key, string value)
        {
            PreferenceItem item = _itemStore.GetPreferenceItem(key);
            if (_passwordPreferenceKey.Contains(key))
            {
                LogManager.Debug("Provision data key: {0} value: {1}", key.ToString(), "");
            }
            else
            {
                LogManager.Debug("Provision data key: {0} value: {1}", key.ToString(), value);
            }
            if (item != null)
            {
                item.ChangeValueAndNotify(value, null);
            }
            else
            {
                AddItem(key, value);
            }
        }

        /// <summary>
        /// Builds a new item from the key and value and adds it to the store. It is reached only
        /// when the lookup in AddOrModifyItem found no item for the key.
        /// </summary>
        private void AddItem(PreferenceKey key, string value)
        {
            PreferenceItem item = new PreferenceItem(key, value);
            _itemStore.AddPreferenceItem(item);
        }
    }
}
