/*
 * Chooses an address and protocol for an outgoing call, checks that the call can be made, and
 * dials it through the CallManager, with one automatic redial over the other protocol. PlaceCall
 * picks an address from an AddressInfos set or takes one as given. MakeCall saves the call's type,
 * address, caller name and recall flag in fields, validates the call, resolves the call rate and
 * address type, then dials. The constructor subscribes to CallUnreached. When that event fires and
 * a recall was requested, ReCall reuses the saved fields to dial once more over the opposite
 * protocol. InitializeVariables runs before each new call so that state from an earlier call is
 * not reused.
 */
using System;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Model.Startup;
using System.Threading;
using System.Text.RegularExpressions;

namespace RealPresenceDesktop.Model.PlaceCallHelper
{
    /// <summary>
    /// Holds the state of the last call it placed, so one instance serves one call at a time; a new
    /// PlaceCall overwrites the fields that ReCall depends on.
    /// </summary>
    class PlaceCallAssistant : IPlaceCallAssistant
    {
        # region private variables
        private ISettingRetriever _settingRetriever;
        // When the destination was unreached, assistant will trigger a recall.
        private Boolean _needRecall = false;
        /// <summary>
        /// True from a MakeCall with needRecall set until ReCall dials or the next call resets it;
        /// the CallUnreached handler reads it to decide whether to redial.
        /// </summary>
        public Boolean NeedRecall
        {
            get
            {
                return _needRecall;
            }
        }
        private Boolean _inRecall = false;
        /// <summary>
        /// Set when ReCall starts, before its validation, and cleared only by the next
        /// InitializeVariables or MakeCall.
        /// </summary>
        public Boolean InRecall
        {
            get
            {
                return _inRecall;
            }
        }

        /// <summary>
        /// The General page's mutes for calls placed here (AUTO_AUDIO_MUTE_DIAL_IN,
        /// AUTO_VIDEO_MUTE_DIAL_IN), read as each call is placed and applied when it connects.
        /// </summary>
        public Boolean DialInAudioMute { get; private set; }
        public Boolean DialInVideoMute { get; private set; }

        private CallType _callType = CallType.H323;
        private String _address;
        private String _callerName;
        /// <summary>
        /// Address for the opposite protocol, filled only by the AddressInfos overload of
        /// PlaceCall; when it is empty, ReCall falls back to _address.
        /// </summary>
        private String _recallAddress;

        // IP address pattern, such as 172.24.191.123
        private Regex _ipAddressPattern1 = new Regex("^(([0-9]|([1-9]\\d)|(1\\d\\d)|(2([0-4]\\d|5[0-5])))\\.){3}([0-9]|([1-9]\\d)|(1\\d\\d)|(2([0-4]\\d|5[0-5])))$");
        // IP address pattern, such as 172.24.191.123##2231
        private Regex _ipAddressPattern2 = new Regex("^(([0-9]|([1-9]\\d)|(1\\d\\d)|(2([0-4]\\d|5[0-5])))\\.){3}([0-9]|([1-9]\\d)|(1\\d\\d)|(2([0-4]\\d|5[0-5])))(([#]{2,2})(\\d+))$");
        // IP address pattern, such as 172.24.191.123##2231##45678
        private Regex _ipAddressPattern3 = new Regex("^(([0-9]|([1-9]\\d)|(1\\d\\d)|(2([0-4]\\d|5[0-5])))\\.){3}([0-9]|([1-9]\\d)|(1\\d\\d)|(2([0-4]\\d|5[0-5])))((([#]{2,2})(\\d+)){2,2})$");

        // H323 alias pattern, such as h323@domain.example
        private Regex _h323URLPattern = new Regex("^([0-9a-zA-Z]+[-._+&:])*[0-9a-zA-Z]+@([0-9a-zA-Z-._+&])*$");

        // E.164 number pattern, digits only
        private Regex _e164NumberPattern1 = new Regex("^([0-9]*[1-9][0-9]*)$");
        // E.164 number pattern, digits followed by ##extension
        private Regex _e164NumberPattern2 = new Regex("^([0-9]*[1-9][0-9]*)(([#]{2,2})(\\d+))$");
        // E.164 number pattern, digits followed by two ##extension parts
        private Regex _e164NumberPattern3 = new Regex("^([0-9]*[1-9][0-9]*)((([#]{2,2})(\\d+)){2,2})$");

        #endregion

        /// <summary>
        /// The CallUnreached subscription made here is what drives ReCall, and each instance's
        /// handler runs on every unreached call raised by the CallManager.
        /// </summary>
        public PlaceCallAssistant(ISettingRetriever settingRetriever)
        {
            _settingRetriever = settingRetriever;
            ModuleContext.Instance.CallManager.CallUnreached += new EventHandler(CallManager_CallUnreached);
        }

        /// <summary>
        /// Check if current call info is validated
        /// </summary>
        /// <param name="callType"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        public Boolean IsValidInfoToMakeCall(CallType callType, String address)
        {
            LogManager.DebugMethodEnter();
            Boolean bValided = false;
            // Check if the network is available.
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                LogManager.Error("MakeCall.IsValidInfoToMakeCall::Invalid, no network");
                return false; 
            }

            // Check if the server is available.
            if (!CheckServerConnections(callType))
            {
                LogManager.Error("MakeCall.IsValidInfoToMakeCall::Invalid, no server connection");
                return false;
            }
            
            // A null or empty address returns false even when the protocol is enabled, but only
            // after the network and server checks above have passed.
            if (IsCallTypeEnable(callType))
            {
                if (!string.IsNullOrEmpty(address))
                {
                    bValided = true;
                }
            }
            LogManager.DebugMethodExit();
            return bValided;
        }

        /// <summary>
        /// Only a Connecting status blocks a call, and any other status passes these checks. The
        /// gatekeeper status is consulted only for H.323 and the SIP server status only for SIP,
        /// while the CMA check applies to both.
        /// </summary>
        private bool CheckServerConnections(CallType callType)
        {
            // Make sure that the post start up information has been successfully fetched.
            if (ModuleContext.Instance.PostStartupStatus != StartupStatus.Success)
            {
                LogManager.Error("CheckServerConnections::Failed! PostStartupStatus is " + ModuleContext.Instance.PostStartupStatus);
                return false;
            }

            // Note. This checking cannot make sure that all server connection status is right. 
            // There would be some gap!
            if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connecting)
            {
                LogManager.Error("CheckServerConnections::Failed! CMAServerConnectionStatus is " + ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus);
                return false;
            }

            if (callType == CallType.H323 && ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus.Status == ServerConnectionStatus.Connecting)
            {
                return false;
            }
            if (callType == CallType.SIP && ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.Status == ServerConnectionStatus.Connecting)
            {
                LogManager.Error("CheckServerConnections::Failed! SipServerConnectionStatus is " + ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.Status);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first usable address in a fixed priority order, treating null, "" and the
        /// literal "(null)" as absent, and returns null when none fits. For H.323 the order is
        /// E.164, alias, URL, IP. Any call type other than H323 or SIP returns null.
        /// </summary>
        private String getAvailableAddress(CallType callType, AddressInfos addresses)
        {
            String selectedAddress = null;

            switch (callType)
            {
                case CallType.H323:
                    {
                        if (addresses.H323E164 != null && addresses.H323E164 != "" && addresses.H323E164 != "(null)")
                        {
                            selectedAddress = addresses.H323E164;
                        }
                        else if (addresses.H323Alias != null && addresses.H323Alias != "" && addresses.H323Alias != "(null)")
                        {
                            selectedAddress = addresses.H323Alias;
                        }
                        else if (addresses.H323URL != null && addresses.H323URL != "" && addresses.H323URL != "(null)")
                        {
                            selectedAddress = addresses.H323URL;
                        }
                        else if (addresses.IPAddress != null && addresses.IPAddress != "" && addresses.IPAddress != "(null)")
                        {
                            selectedAddress = addresses.IPAddress;
                        }
                        break;
                    }
                case CallType.SIP:
                    {
                        // On SIP when the sip server is available and registered,
                        // we use the SIP URI, since the server does not support the E.164 number 
                        // and the H.323 alias.
                        if (ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.Status == ServerConnectionStatus.Connected)
                        {
                            if (addresses.SIPURI != null && addresses.SIPURI != "" && addresses.SIPURI != "(null)")
                            {
                                selectedAddress = addresses.SIPURI;
                            }
                            else if (addresses.H323E164 != null && addresses.H323E164 != "" && addresses.H323E164 != "(null)")
                            {
                                // With SIP registered, a contact that has no SIP URI but does have
                                // any H.323 identifier yields null. PlaceCall treats this as no
                                // SIP address and falls back to H.323 when recall is allowed.
                                // Example: SIPURI "(null)" and H323E164 "1234" give null.
                                selectedAddress = null;
                            }
                            else if (addresses.H323Alias != null && addresses.H323Alias != "" && addresses.H323Alias != "(null)")
                            {
                                selectedAddress = null;
                            }
                            else if (addresses.H323URL != null && addresses.H323URL != "" && addresses.H323URL != "(null)")
                            {
                                selectedAddress = null;
                            }
                            else
                            {
                                // Reached only when the contact has no SIP URI and no H.323
                                // identifier; IPAddress is returned without the absent-value
                                // checks, so it may be null, "" or "(null)".
                                selectedAddress = addresses.IPAddress;/* for lync IP CALL*/
                            }
                        }
                        else
                        {
                            // Without a Connected SIP server, the IP address is preferred over the
                            // SIP URI.
                            if (addresses.IPAddress != null && addresses.IPAddress != "" && addresses.IPAddress != "(null)")
                            {
                                selectedAddress = addresses.IPAddress;
                            }
                            else if (addresses.SIPURI != null && addresses.SIPURI != "" && addresses.SIPURI != "(null)")
                            {
                                selectedAddress = addresses.SIPURI;
                            }
                        }
                        break;
                    }
            }
            return selectedAddress;
        }

        /// <summary>
        /// A simple wrapper to make the function more simple.
        /// </summary>
        /// <param name="callType"></param>
        /// <param name="addresses"></param>
        /// <param name="callerName"></param>
        /// <param name="needRecall"></param>
        /// <returns></returns>
        public String PlaceCall(CallType callType, AddressInfos addresses, String callerName, Boolean needRecall = false)
        {
            InitializeVariables();

            String address = getAvailableAddress(callType, addresses);
            // With needRecall, the address for the other protocol is stored first as
            // _recallAddress, so that ReCall can switch protocols later.
            if (needRecall == true)
            {
                // get the recall address
                if (callType == CallType.H323)
                {
                    _recallAddress = getAvailableAddress(CallType.SIP, addresses);
                }
                else
                {
                    _recallAddress = getAvailableAddress(CallType.H323, addresses);
                }
            }

            // When the requested protocol has no usable address, the call goes straight out on the
            // other protocol through the string overload. That overload runs InitializeVariables
            // again and passes needRecall false, so no recall follows. Example: H323 is requested
            // and only SIPURI is present, so a SIP call is made to that URI with no redial.
            if (needRecall == true && address == null)
            {
                if (callType == CallType.H323)
                {
                    address = getAvailableAddress(CallType.SIP, addresses);
                    LogManager.Debug("h323 address is null, will only try sip.");
                    return PlaceCall(CallType.SIP, address, callerName, false);
                }
                else
                {
                    address = getAvailableAddress(CallType.H323, addresses);
                    LogManager.Debug("sip address is null, will only try h323.");
                    return PlaceCall(CallType.H323, address, callerName, false);
                }
            }

            else
            {
                if (needRecall == true && callType == CallType.SIP && (_ipAddressPattern1.IsMatch(address) || _ipAddressPattern2.IsMatch(address) || _ipAddressPattern3.IsMatch(address))
                && ((!string.IsNullOrEmpty(addresses.H323Alias) && !"(null)".Equals(addresses.H323Alias)) || (!string.IsNullOrEmpty(addresses.H323E164) && !"(null)".Equals(addresses.H323E164))))
                {
                    //if sip protocol does't support IP address then use alias or e164 number to call instead
                    address = getAvailableAddress(CallType.H323, addresses);
                    _recallAddress = getAvailableAddress(CallType.SIP, addresses);
                    return MakeCall(CallType.H323, address, callerName, needRecall);
                }
                else
                {
                    // The mirror case: H.323 picked an IPv4 address and a SIP URI exists, so the
                    // call goes out over SIP and the H.323 address becomes the recall address. The
                    // SIP address is whatever getAvailableAddress returns for SIP, which is the
                    // same IP again when the SIP server is not Connected.
                    if (needRecall == true && callType == CallType.H323 && (_ipAddressPattern1.IsMatch(address) || _ipAddressPattern2.IsMatch(address) || _ipAddressPattern3.IsMatch(address))
                && ((!string.IsNullOrEmpty(addresses.SIPURI) && !"(null)".Equals(addresses.SIPURI))))
                    {
                        //if h323 protocol does't support IP address then use SIP URI to call instead
                        address = getAvailableAddress(CallType.SIP, addresses);
                        _recallAddress = getAvailableAddress(CallType.H323, addresses);
                        return MakeCall(CallType.SIP, address, callerName, needRecall);
                    }
                    else
                        return MakeCall(callType, address, callerName, needRecall);
                }
            }
        }

        /// <summary>
        /// This method is used to accept incoming phone number, in such cases, we should always 
        /// use the gatekeeper if possible.
        /// </summary>
        /// <param name="callType"></param>
        /// <param name="address"></param>
        /// <param name="callerName"></param>
        /// <param name="needRecall"></param>
        /// <returns></returns>
        public String PlaceCall(CallType callType, String address, String callerName, Boolean needRecall = false)
        {
            InitializeVariables();
            // Dials the given address as it is on the given protocol. Because no alternative
            // address is computed, a recall reuses this same address over the other protocol.
            return MakeCall(callType, address, callerName, needRecall);
        }

        /// <summary>
        /// Inernal makecall API. 
        /// </summary>
        /// <param name="callType"></param>
        /// <param name="address"></param>
        /// <param name="callerName"></param>
        /// <param name="needRecall"></param>
        /// <returns></returns>
        private String MakeCall(CallType callType, String address, String callerName, Boolean needRecall = false)
        {
            String result = "";

            // Save the basic information.
            _callType = callType;
            _address = address;
            _callerName = callerName;

            // This flag is what makes the CallUnreached handler redial. It is stored before
            // validation, so it stays set even when this call is rejected below.
            _needRecall = needRecall;
            _inRecall = false;
            Boolean mute;
            // A missing or unparsable preference gives false, because TryParse fails and the &&
            // short-circuits. Example: "True" gives true and "yes" gives false.
            DialInAudioMute = Boolean.TryParse(_settingRetriever.GetPreferenceValue(PreferenceKey.AUTO_AUDIO_MUTE_DIAL_IN), out mute) && mute;
            DialInVideoMute = Boolean.TryParse(_settingRetriever.GetPreferenceValue(PreferenceKey.AUTO_VIDEO_MUTE_DIAL_IN), out mute) && mute;

            // Check if all the call information is right.
            if (!IsValidInfoToMakeCall(callType, address))
            {
                return DialTerminalResult.ILLEGAL_ADDRESS_INFO.ToString();
            }

            // Request default values.
            String availableCallRate = _settingRetriever.GetPreferenceValue(PreferenceKey.DEFAULT_CALL_RATE);
            PreDefinedCallRate callRate;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric strings;
            // anything it rejects falls to the mapping below. Example: "callrate192" gives
            // CALLRATE256, while "callrate256" fails the parse, matches neither special name and
            // becomes CALLRATE512.
            bool bSuccess = Enum.TryParse(availableCallRate, out callRate);
            if (!bSuccess)
            {
                if (availableCallRate.Equals("CALLRATE64", StringComparison.InvariantCultureIgnoreCase))
                {
                    callRate = PreDefinedCallRate.AUDIOONLY;
                }
                else if (availableCallRate.Equals("CALLRATE192", StringComparison.InvariantCultureIgnoreCase))
                {
                    callRate = PreDefinedCallRate.CALLRATE256;
                }
                else
                {
                    callRate = PreDefinedCallRate.CALLRATE512;
                }
            }

            // The address type is derived from the address text and the protocol, not from which
            // AddressInfos field supplied the address.
            AddressType addressType = AddressTypeCheck(callType, address);

            // The enum value cast to int is passed as the rate, and dialTerminal's string result
            // goes back to the caller unchanged.
            result = ModuleContext.Instance.CallManager.dialTerminal(callType, addressType, address, callerName, (int)callRate);
            return result;
        }

        /// <summary>
        /// Reads ENABLE_H323 for H323 and ENABLE_SIP for every other type. Boolean.Parse throws on
        /// any value other than "true" or "false", in any case.
        /// </summary>
        public Boolean IsCallTypeEnable(CallType type)
        {
            String value;
            if (type == CallType.H323)
            {
                value = _settingRetriever.GetPreferenceValue(PreferenceKey.ENABLE_H323);
            }
            else
            {
                value = _settingRetriever.GetPreferenceValue(PreferenceKey.ENABLE_SIP);
            }
            return Boolean.Parse(value);
        }

        /// <summary>
        /// Clears the per-call fields so that nothing from a previous call, in particular its
        /// recall address and recall flag, carries into the next one.
        /// </summary>
        private void InitializeVariables()
        {
            _inRecall = false;
            _callType = CallType.H323;
            _address = "";
            _callerName = "";
            _recallAddress = "";
            _needRecall = false;
        }

        /// <summary>
        /// IPv4 forms are checked first for both protocols. For SIP every other address is typed
        /// TELEPHONE_NUMBER, including a URI such as user@host. For H.323, digits containing a
        /// nonzero digit (with up to two ##digits extensions) are E_164_NUMBER, text matching the
        /// alias@domain pattern is H323_URL, and anything else is H323_ID. Example: "0000" has no
        /// nonzero digit and no @, so it becomes H323_ID, while "1234##56" becomes E_164_NUMBER.
        /// </summary>
        private AddressType AddressTypeCheck(CallType callType, String address)
        {
            AddressType addressType;

            bool bOK = _ipAddressPattern1.IsMatch(address) || _ipAddressPattern2.IsMatch(address) || _ipAddressPattern3.IsMatch(address);

            if (bOK)
            {
                addressType = AddressType.IP_ADDRESS;
            }
            else
            {
                if (callType == CallType.SIP)
                {
                    addressType = AddressType.TELEPHONE_NUMBER;
                }
                else
                {
                    if (_e164NumberPattern1.IsMatch(address) || _e164NumberPattern2.IsMatch(address) || _e164NumberPattern3.IsMatch(address))
                    {
                        addressType = AddressType.E_164_NUMBER;
                    }
                    else if (_h323URLPattern.IsMatch(address))
                    {
                        addressType = AddressType.H323_URL;
                    }
                    else
                    {
                        addressType = AddressType.H323_ID;
                    }
                }
            }
            return addressType;
        }

        #region Recall When Destination Unreachable
        private void ReCall()
        {
            // ReCall runs synchronously inside the CallUnreached handler, so this sleep blocks
            // whichever thread raised the event for one second before redialing.
            Thread.Sleep(1000);
            _inRecall = true;

            // The callType that will be used to recall.
            CallType reCallType = (_callType == CallType.H323) ? CallType.SIP : CallType.H323;
            // Uses the opposite protocol of the last call. The address is _recallAddress when
            // PlaceCall found one, otherwise the original address. Example: an H.323 call to
            // "5551" made through the string overload is recalled over SIP to "5551".
            string reCallAddress = string.IsNullOrEmpty(_recallAddress) ? _address : _recallAddress;

            // Check if the call information is valid.
            if (!IsValidInfoToMakeCall(reCallType, reCallAddress))
            {
                // Returning here leaves _needRecall true, so a further CallUnreached event runs
                // this recall again.
                LogManager.Debug("When recall, make call info is not validated. CallType: " + reCallType + " Address: " + reCallAddress);
                return;
            }

            // Request default values.
            String availableCallRate = _settingRetriever.GetPreferenceValue(PreferenceKey.DEFAULT_CALL_RATE);
            PreDefinedCallRate callRate;
            bool bSuccess = Enum.TryParse(availableCallRate, out callRate);
            if (!bSuccess)
            {
                if (availableCallRate.Equals("CALLRATE64", StringComparison.InvariantCultureIgnoreCase))
                {
                    callRate = PreDefinedCallRate.AUDIOONLY;
                }
                else if (availableCallRate.Equals("CALLRATE192", StringComparison.InvariantCultureIgnoreCase))
                {
                    callRate = PreDefinedCallRate.CALLRATE256;
                }
                else
                {
                    callRate = PreDefinedCallRate.CALLRATE512;
                }
            }

            AddressType addressType = AddressTypeCheck(reCallType, reCallAddress);

            // The dial result is discarded. _callType, _address and _recallAddress are not
            // updated, so they still describe the first attempt.
            ModuleContext.Instance.CallManager.dialTerminal(reCallType, addressType, reCallAddress, _callerName, (int)callRate);

            // Should never make a call again.
            _needRecall = false;
        }

        /// <summary>
        /// Redials only while NeedRecall is true. ReCall clears that flag after dialing, so each
        /// placed call gets at most one recall dial.
        /// </summary>
        private void CallManager_CallUnreached(object sender, EventArgs e)
        {
            if (NeedRecall)
            {
                LogManager.Debug("Will recall the target...");
                ReCall();
            }
        }
        #endregion
    }
}
