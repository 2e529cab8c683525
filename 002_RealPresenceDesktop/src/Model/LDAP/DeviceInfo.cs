/*
 * Holds one directory device entry for the contact views: its call addresses, a display model
 * name, last-call history, presence status and the state of its H.323 and SIP call buttons. Absent
 * text values are kept as the "(null)" sentinel, which the enablement checks, the parsers and
 * GetExportXml treat as empty. DeviceModel and DeviceType are worked out when read, from the raw
 * model and from ResourceName; only DeviceType caches what it works out. Button state combines
 * global preferences, read from ModuleContext on every access, with the device's own addresses.
 * Only Status raises PropertyChanged. Instances are converted to and from LdapDevice, cloned,
 * copied over and exported as XML.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Text;
using System.Windows.Input;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.Model.ServerConnectionManage;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.LDAP
{
    public class DeviceInfo : INotifyPropertyChanged, IComparable
    {
		/// <summary>
		/// Backing value for DeviceType. DeviceType.NULL means the type has not been resolved yet,
		/// so the getter will derive it from ResourceName.
		/// </summary>
		private DeviceType _devType;
		/// <summary>
		/// Every text field starts as the "(null)" sentinel rather than a real null, so the Trim
		/// and Equals calls elsewhere have a value to work on. Setting DeviceType to NULL defers
		/// its value to the first read. With the model also "(null)", DeviceModel falls back to
		/// trimming ResourceName.
		/// </summary>
		public DeviceInfo()
        {
            this.ResourceName = "(null)";
            this.CommonUniqueID = "(null)";
            this.IPAddress = "(null)";
            this.E164Ext = "(null)";
            this.H323Alias = "(null)";
            this.H323URL = "(null)";
            this.SIPURI = "(null)";
            this.DeviceModel = "(null)";
            this.IsEditable = false;
            this.LastCallType = DeviceLastCallType.NULL;
            this.LastCallTime = DateTime.MinValue;
            this.DeviceType = DeviceType.NULL;
            this.AssociateContact = null;
        }

        /// <summary>
        /// Values are copied as given, except that a null text field other than the model becomes
        /// "(null)". Call history, type, status and contact keep their default values.
        /// </summary>
        public DeviceInfo(LdapDevice device)
        {
            this.ResourceName = device.resourceName ?? "(null)";
            this.CommonUniqueID = device.commonUniqueId ?? "(null)";
            this.IPAddress = device.ipAddr ?? "(null)";
            this.E164Ext = device.e164Ext ?? "(null)";
            this.H323Alias = device.h323Alias ?? "(null)";
            this.H323URL = device.h323URL ?? "(null)";
            this.SIPURI = device.sipURL ?? "(null)";
            // No "(null)" default is applied here; the DeviceModel getter treats a null model the
            // same as the sentinel.
            this.DeviceModel = device.deviceModel;
        }

        /// <summary>
        /// Sentinel values pass through unchanged. deviceModel receives the display value from the
        /// DeviceModel getter, not the raw stored model, so a model like "X_HDX" is written back as
        /// "X".
        /// </summary>
        public LdapDevice ToLdapDevice()
        {
            LdapDevice device = new LdapDevice()
            {
                resourceName = this.ResourceName,
                commonUniqueId = this.CommonUniqueID,
                ipAddr = this.IPAddress,
                e164Ext = this.E164Ext,
                h323Alias = this.H323Alias,
                h323URL = this.H323URL,
                sipURL = this.SIPURI,
                deviceModel = this.DeviceModel
            };

            return device;
        }

        #region Properties
        public string ResourceName { get; set; }
        public string CommonUniqueID { get; set; }
        public string IPAddress { get; set; }
        public string E164Ext { get; set; }
        public string H323Alias { get; set; }
        public string H323URL { get; set; }
        public string SIPURI { get; set; }
        public DeviceLastCallType LastCallType { get; set; }
        public DateTime LastCallTime { get; set; }

		/// <summary>
		/// Resolved lazily and then cached. A read while the value is NULL stores the result of
		/// GetDeviceTypeAccordingResourceName, which never returns NULL, so later reads skip the
		/// lookup. Assigning NULL resets it for the next read.
		/// </summary>
		public DeviceType DeviceType
		{
			get
			{
				if (_devType == DeviceType.NULL)
				{
					_devType = GetDeviceTypeAccordingResourceName();
				}
				return _devType;
			}
			set { _devType = value; }
		}

		public ContactInfo AssociateContact
		{
			get
			{
				return _associateContact;
			}
			// Only stores a new reference. No PropertyChanged is raised, unlike Status.
			set
			{
				if (_associateContact != value)
				{
					_associateContact = value;
				}
			}
		}

		/// <summary>
		/// Joins the localized call prefix and the display model with a space. For a prefix P and
		/// model "iPad" this gives "P iPad".
		/// </summary>
		public string CallResourceName
        {
            get
            {
                return string.Format("{0} {1}",
                    StringUtils.GetString("RPD_DIALPAD_CALL"),
                    DeviceModel);
            }
        }

        public string EditResourceName
        {
            get
            {
                return string.Format("{0} {1}",
                    StringUtils.GetString("RPD_CONTACT_EDIT_PRE"),
                    DeviceModel);
            }
        }

        public bool IsEditable { get; set; }

        private ContactInfo _associateContact = null;

		/// <summary>
		/// Raw model text as set. The DeviceModel getter returns a shortened display form of it,
		/// never this value directly when a known suffix or name matches.
		/// </summary>
		private string _deviceModel;

        public string DeviceModel
        {
            get
            {
                // With no usable raw model, the name comes from ResourceName with its first type
                // suffix removed. For example "Room1_HDX" gives "Room1". IndexOf finds the first
                // occurrence, so "A_HDX_HDX" gives "A". A ResourceName with none of these suffixes
                // is returned whole.
                if (string.IsNullOrEmpty(_deviceModel) || "(null)".Equals(_deviceModel))
                {
                    if (this.ResourceName.EndsWith("_Desktop"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_Desktop"));
                    }
                    else if (this.ResourceName.EndsWith("_CMADDesktop"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_CMADDesktop"));
                    }
                    else if (this.ResourceName.EndsWith("_RPDesktop"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_RPDesktop"));
                    }
                    else if (this.ResourceName.EndsWith("_RPMobile"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_RPMobile"));
                    }
                    else if (this.ResourceName.EndsWith("_GroupSeries"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_GroupSeries"));
                    }
                    else if (this.ResourceName.EndsWith("_HDX"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_HDX"));
                    }
                    else if (this.ResourceName.EndsWith("_Mobile"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_Mobile"));
                    }
                    else if (this.ResourceName.EndsWith("_VVX"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_VVX"));
                    }
                    else if (this.ResourceName.EndsWith("_UnKnown"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_UnKnown"));
                    }
                    else
                    {
                        return ResourceName;
                    }
                }
                else
                {
                    // Four full product names map to short labels. Both desktop names give
                    // "Desktop". Any other model ending in "_Desktop" loses that suffix.
                    switch (_deviceModel)
                    {
                        case "Dratavia RealPresence Desktop for Windows":
                            return "Desktop";
                        case "Dratavia RealPresence Desktop for Mac":
                            return "Desktop";
                        case "RealPresence Mobile - iPad":
                            return "iPad";
                        case "RealPresence Mobile - iPhone":
                            return "iPhone";
                        case "RealPresence Mobile - Android phone":
                            return "Android phone";
                        case "RealPresence Mobile - Android tablet":
                            return "Android tablet";
                        default:
                            if (_deviceModel.EndsWith("_Desktop"))
                            {
                                return _deviceModel.Substring(0, _deviceModel.IndexOf("_Desktop"));
                            }
                            break;
                    }

                    // The first three checks look at ResourceName, while the remaining ones trim
                    // the raw model. When nothing matches, the raw model is returned unchanged.
                    if (this.ResourceName.EndsWith("_CMADesktop"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_CMADesktop"));
                    }
                    else if (this.ResourceName.EndsWith("_RPDesktop"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_RPDesktop"));
                    }
                    else if (this.ResourceName.EndsWith("_RPMobile"))
                    {
                        return ResourceName.Substring(0, ResourceName.IndexOf("_RPMobile"));
                    }
                    else if (_deviceModel.EndsWith("_GroupSeries"))
                    {
                        return _deviceModel.Substring(0, _deviceModel.IndexOf("_GroupSeries"));
                    }
                    else if (_deviceModel.EndsWith("_HDX"))
                    {
                        return _deviceModel.Substring(0, _deviceModel.IndexOf("_HDX"));
                    }
                    else if (_deviceModel.EndsWith("_Mobile"))
                    {
                        return _deviceModel.Substring(0, _deviceModel.IndexOf("_Mobile"));
                    }
                    else if (_deviceModel.EndsWith("_VVX"))
                    {
                        return _deviceModel.Substring(0, _deviceModel.IndexOf("_VVX"));
                    }
                    else if (_deviceModel.EndsWith("_UnKnown"))
                    {
                        return _deviceModel.Substring(0, _deviceModel.IndexOf("_UnKnown"));
                    }
                    else
                    {
                        return _deviceModel;
                    }
                }
            }
            set
            {
                _deviceModel = value;
            }
        }

        /// <summary>
        /// Backing value for Status. The setter compares against it so that PropertyChanged fires
        /// only on a real change.
        /// </summary>
        private ContactStatus _status;

        public ContactStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public bool IsGlobalH323Enabled
        {
            get
            {
                PreferenceKey key = PreferenceKey.ENABLE_H323;
                PreferenceItem preferenceItem = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(key);
                // bool.Parse accepts only "True" or "False", in any case and with surrounding
                // whitespace. Any other stored value throws instead of returning false.
                return bool.Parse(preferenceItem.Value);
            }
        }

        public bool IsH323Enabled
        {
            get
            {
                bool enable = false;

                PreferenceKey key = PreferenceKey.ENABLE_H323;
                PreferenceItem preferenceItem = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(key);
                enable = bool.Parse(preferenceItem.Value);

                // if H323 for the global setting is disable, all H323 button will be disable.
                if (enable)
                {
                    // && binds tighter than ||, so each pair tests one field for being non-blank
                    // and not the sentinel. Any one of IP address, E.164 extension or H.323 alias
                    // is enough; H323URL is not considered. For example IPAddress "(null)",
                    // E164Ext "1001" and H323Alias "" gives true.
                    if (!string.IsNullOrEmpty(this.IPAddress.Trim()) && !"(null)".Equals(this.IPAddress.Trim())
                        || !string.IsNullOrEmpty(this.E164Ext.Trim()) && !"(null)".Equals(this.E164Ext.Trim())
                        || !string.IsNullOrEmpty(this.H323Alias.Trim()) && !"(null)".Equals(this.H323Alias.Trim()))
                    {
                        enable = true;
                    }
                    else
                    {
                        enable = false;
                    }
                }
                // An editable entry never offers an H.323 call, whatever its addresses.
                return enable && !IsEditable;
            }
        }

        public bool IsGlobalSIPEnabled
        {
            get
            {
                PreferenceKey key = PreferenceKey.ENABLE_SIP;
                PreferenceItem preferenceItem = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(key);
                return bool.Parse(preferenceItem.Value);
            }
        }

        public bool IsSipEnabled
        {
            get
            {
                bool enable = false;

                PreferenceKey key = PreferenceKey.ENABLE_SIP;
                PreferenceItem preferenceItem = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(key);
                enable = bool.Parse(preferenceItem.Value);

                // if SIP for the global setting is disable, all SIP button will be disable.
                if (enable)
                {
                    // SIP needs either a real IP address or a real SIP URI, using the same blank
                    // and sentinel test as the H.323 check.
                    if ((!string.IsNullOrEmpty(this.IPAddress.Trim()) && !"(null)".Equals(this.IPAddress.Trim()))
                       || (!string.IsNullOrEmpty(this.SIPURI.Trim()) && !"(null)".Equals(this.SIPURI.Trim())))
                    {
                        enable = true;
                    }
                    else
                    {
                        enable = false;
                    }
                }
                // As with H.323, an editable entry always reports SIP as disabled.
                return enable && !IsEditable;
            }
        }

        public bool IsGlobalBothEnabled
        {
            get
            {
                // Reads both preferences on every access. A malformed value in either one throws.
                return IsGlobalH323Enabled && IsGlobalSIPEnabled;
            }
        }

        public bool IsEitherEnabled
        {
            get
            {
                // True when at least one protocol button is usable for this device.
                return IsH323Enabled || IsSipEnabled;
            }
        }

        public string DeviceImageName
        {
            get
            {
                // Matching is a case-insensitive substring search, and the first match wins. So
                // "Lab_RPMobile" gets the mobile icon, while "MobileDesktop" gets the desktop icon
                // because "desktop" is checked first. HDX and group names share the room-system
                // icon.
                if (this.ResourceName.Trim().ToLower().Contains("desktop"))
                {
                    return "pack://application:,,,/Resources/Icons/Contact/desktop_16x15.png";
                }
                else if (this.ResourceName.Trim().ToLower().Contains("mobile"))
                {
                    return "pack://application:,,,/Resources/Icons/Contact/mobile_16x15.png";
                }
                else if (this.ResourceName.Trim().ToLower().Contains("hdx"))
                {
                    return "pack://application:,,,/Resources/Icons/Contact/roomsystem_16x15.png";
                }
                else if (this.ResourceName.Trim().ToLower().Contains("group"))
                {
                    return "pack://application:,,,/Resources/Icons/Contact/roomsystem_16x15.png";
                }
                else if (this.ResourceName.Trim().ToLower().Contains("vvx"))
                {
                    return "pack://application:,,,/Resources/Icons/Contact/VVX_16x15.png";
                }
                else
                {
                    return "pack://application:,,,/Resources/Icons/Contact/unknown_16x15.png";
                }
            }
        }

        public string H323ImageName
        {
            get
            {
                // Chooses between an active and a disabled button image, following IsH323Enabled.
                if (IsH323Enabled)
                {
                    return "pack://application:,,,/Resources/Icons/Contact/device_call_hover_118x32.png";
                }
                else
                {
                    return "pack://application:,,,/Resources/Icons/Contact/device_call_disable_118x32.png";
                }
            }
        }

        public string SipImageName
        {
            get
            {
                // Same image pair as H323ImageName, chosen by IsSipEnabled.
                if (IsSipEnabled)
                {
                    return "pack://application:,,,/Resources/Icons/Contact/device_call_hover_118x32.png";
                }
                else
                {
                    return "pack://application:,,,/Resources/Icons/Contact/device_call_disable_118x32.png";
                }
            }
        }

        public bool IsCompanyMode
        {
            get
            {
                // True only when the stored entrance mode, after trimming, is exactly "1" and the
                // server connection reported by CMAConnectionManager is Connected.
                return ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim() == "1" 
                    && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected;
            }
        }

		public List<object> CallParameters
		{
			get
			{
				// Builds a new list on each read. Item 0 holds the addresses in the order E.164,
				// alias, H.323 URL, SIP URI, IP. Item 1 is the associated contact, which may be
				// null. Sentinel strings are passed on as they are.
				List<object> parameters = new List<object>();
				AddressInfos wantedAddress = new AddressInfos(E164Ext,
				H323Alias,
				H323URL,
				SIPURI,
				IPAddress);
				parameters.Add(wantedAddress);
				parameters.Add(AssociateContact);
				return parameters;
			}
		}

		public ICommand MakeDualCall
		{
			get
			{
				// Returns the shared command instance from RPDCommandManager, not one owned by
				// this device.
				return RPDCommandManager.Instance.MakeDualCall;
			}
		}

		#endregion

		/// <summary>
		/// DeviceModel is copied through its getter, so the clone stores the display value, not the
		/// raw model. Reading DeviceType may first resolve and cache the type on the source.
		/// AssociateContact is copied by reference, so both objects share one contact.
		/// </summary>
		public DeviceInfo Clone()
        {
            DeviceInfo newDevice = new DeviceInfo()
            {
                ResourceName = this.ResourceName,
                CommonUniqueID = this.CommonUniqueID,
                IPAddress = this.IPAddress,
                E164Ext = this.E164Ext,
                H323Alias = this.H323Alias,
                H323URL = this.H323URL,
                SIPURI = this.SIPURI,
                DeviceModel = this.DeviceModel,
                LastCallType = this.LastCallType,
                LastCallTime = this.LastCallTime,
                DeviceType = this.DeviceType,
                IsEditable = this.IsEditable,
                Status = this.Status,
                AssociateContact = this.AssociateContact
            };

            return newDevice;
        }

        /// <summary>
        /// Overwrites this instance in place, with the same getter-based copying as Clone.
        /// Assigning Status raises PropertyChanged here when the status actually differs, so
        /// existing listeners see the change.
        /// </summary>
        public void Copy(DeviceInfo device)
        {
            this.ResourceName = device.ResourceName;
            this.CommonUniqueID = device.CommonUniqueID;
            this.IPAddress = device.IPAddress;
            this.E164Ext = device.E164Ext;
            this.H323Alias = device.H323Alias;
            this.H323URL = device.H323URL;
            this.SIPURI = device.SIPURI;
            this.DeviceModel = device.DeviceModel;
            this.LastCallType = device.LastCallType;
            this.LastCallTime = device.LastCallTime;
            this.DeviceType = device.DeviceType;
            this.IsEditable = device.IsEditable;
            this.Status = device.Status;
            this.AssociateContact = device.AssociateContact;
        }

        public string GetExportXml()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<Device>");
			builder.Append("<ResourceName>");
			// SecurityElement.Escape turns XML special characters such as < and & into entities,
			// so values cannot break the element structure.
			builder.Append(SecurityElement.Escape(this.ResourceName));
            builder.Append("</ResourceName>");
            builder.Append("<CommonUniqueID>");
            builder.Append(SecurityElement.Escape(this.CommonUniqueID));
            builder.Append("</CommonUniqueID>");
            builder.Append("<IPAddress>");
            builder.Append(SecurityElement.Escape(this.IPAddress));
            builder.Append("</IPAddress>");
            builder.Append("<E164Ext>");
            builder.Append(SecurityElement.Escape(this.E164Ext));
            builder.Append("</E164Ext>");
            builder.Append("<H323Alias>");
            builder.Append(SecurityElement.Escape(this.H323Alias));
            builder.Append("</H323Alias>");
            builder.Append("<H323URL>");
            builder.Append(SecurityElement.Escape(this.H323URL));
            builder.Append("</H323URL>");
            builder.Append("<SIPURI>");
            builder.Append(SecurityElement.Escape(this.SIPURI));
            builder.Append("</SIPURI>");
            builder.Append("<DeviceModel>");
            builder.Append(SecurityElement.Escape(this.DeviceModel));
            builder.Append("</DeviceModel>");
            builder.Append("</Device>");

            // Runs on the whole built string, so it removes the sentinel inside real values too.
            // For example a ResourceName of "Lab(null)" is exported as "Lab", and a field holding
            // only "(null)" becomes an empty element.
            builder.Replace("(null)", "");

            return builder.ToString();
        }

        public static DeviceLastCallType ParseLastCallTypeString(string callTypeString)
        {
            // Blank input and the sentinel, in any case and with surrounding spaces, count as no
            // call. Matching is otherwise case-insensitive and trimmed: " sip " gives SIP, and
            // unrecognized text gives NULL.
            if (string.IsNullOrEmpty(callTypeString) || "(null)".Equals(callTypeString.ToLower().Trim()))
            {
                return DeviceLastCallType.NULL;
            }
            else if ("H323".Equals(callTypeString.ToUpper().Trim()))
            {
                return DeviceLastCallType.H323;
            }
            else if ("SIP".Equals(callTypeString.ToUpper().Trim()))
            {
                return DeviceLastCallType.SIP;
            }
            else
            {
                return DeviceLastCallType.NULL;
            }
        }

        public static DeviceType ParseDeviceTypeString(string devType)
        {
            // Only the exact sentinel is caught here, but a variant like " (NULL) " still ends as
            // NULL through the final else. Text "unknown" gives UnKnown, while unrecognized text
            // gives NULL. A NULL result left on an instance makes DeviceType derive its value from
            // ResourceName when next read.
            if (string.IsNullOrEmpty(devType) || "(null)".Equals(devType))
            {
                return DeviceType.NULL;
            }
            else if ("UNKNOWN".Equals(devType.ToUpper().Trim()))
            {
                return DeviceType.UnKnown;
            }
            else if ("VVX".Equals(devType.ToUpper().Trim()))
            {
                return DeviceType.VVX;
            }
            else if ("CMAD".Equals(devType.ToUpper().Trim()))
            {
                return DeviceType.CMAD;
            }
            else if ("RPM".Equals(devType.ToUpper().Trim()))
            {
                return DeviceType.RPM;
            }
            else if ("GROUPSERIES".Equals(devType.ToUpper().Trim()))
            {
                return DeviceType.GroupSeries;
            }
            else if ("HDX".Equals(devType.ToUpper().Trim()))
            {
                return DeviceType.HDX;
            }
            else if ("RPD".Equals(devType.ToUpper().Trim()))
            {
                return DeviceType.RPD;
            }
            else
            {
                return DeviceType.NULL;
            }
        }

        public bool Equal(DeviceInfo device)
        {
            // string.Equals is ordinal and case-sensitive. DeviceModel, call history, status,
            // editability and the associated contact are ignored. DeviceType is compared through
            // its getter, so it is resolved on both objects first. A null argument throws.
            if (this.ResourceName.Equals(device.ResourceName)
                && this.CommonUniqueID.Equals(device.CommonUniqueID)
                && this.IPAddress.Equals(device.IPAddress)
                && this.E164Ext.Equals(device.E164Ext)
                && this.H323Alias.Equals(device.H323Alias)
                && this.H323URL.Equals(device.H323URL)
                && this.SIPURI.Equals(device.SIPURI)
                && this.DeviceType.Equals(device.DeviceType))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Event
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            DeviceInfo toCompareDevice = obj as DeviceInfo;
            int compareResult = 0;
            if (toCompareDevice != null)
            {
                // Orders by display model name, ascending. With this "iPad" and the other
                // "Desktop", string.Compare("Desktop", "iPad") is negative, and negating it places
                // this after the other. A null or non-DeviceInfo argument gives 0. The comparison
                // is culture-sensitive.
                compareResult = string.Compare(toCompareDevice.DeviceModel, this.DeviceModel);
            }
            return -compareResult;
        }

        private int CompareStatus(DeviceInfo toCompareDevice)
        {
            // Ranks Available above Away above Busy above every other status, and returns 1 when
            // this device ranks higher. For example this Away against Busy gives 1, and Busy
            // against Available gives -1.
            if (this.Status == ContactStatus.Available)
            {
                if (toCompareDevice.Status == ContactStatus.Available)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else if (this.Status == ContactStatus.Away)
            {
                if (toCompareDevice.Status == ContactStatus.Available)
                {
                    return -1;
                }
                else if (toCompareDevice.Status == ContactStatus.Away)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else if (this.Status == ContactStatus.Busy)
            {
                if (toCompareDevice.Status == ContactStatus.Available || toCompareDevice.Status == ContactStatus.Away)
                {
                    return -1;
                }
                else if (toCompareDevice.Status == ContactStatus.Busy)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (toCompareDevice.Status == ContactStatus.Available
                    || toCompareDevice.Status == ContactStatus.Away
                    || toCompareDevice.Status == ContactStatus.Busy)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        private int CompareCallInfo(DeviceInfo toCompareDevice)
        {
            // A device with no last call ranks below one that has a call type. When both have one,
            // the later LastCallTime gives the larger result.
            if (this.LastCallType == DeviceLastCallType.NULL)
            {
                if (toCompareDevice.LastCallType == DeviceLastCallType.NULL)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (toCompareDevice.LastCallType == DeviceLastCallType.NULL)
                {
                    return 1;
                }
                else
                {
                    return this.LastCallTime.CompareTo(toCompareDevice.LastCallTime);
                }
            }
        }

        private int CompareDeviceType(DeviceInfo toCompareDevice)
        {
            // Enum CompareTo orders by the underlying numeric values of DeviceType, so the ranking
            // follows how the enum's members are declared. Both values come through the lazy
            // getter.
            return this.DeviceType.CompareTo(toCompareDevice.DeviceType);
        }


		/// <summary>
		/// If get DeviceType Enum is null, use this to get DeviceType, This returns UnKnown if no format found
		/// </summary>
		private DeviceType GetDeviceTypeAccordingResourceName()
		{
			// The order of the checks decides overlapping names. "Bob_CMADDesktop" contains "cmad"
			// and becomes CMAD before "rpd" is tested. "Bob_RPDesktop" becomes RPD, and
			// "Bob_RPMobile" becomes RPD as well, because "rpd" is tested before "mobile". A name
			// like "Bob_Desktop" matches none of these and becomes UnKnown, which the DeviceType
			// getter then caches.
			if (this.ResourceName.Trim().ToLower().Contains("cmad"))
			{
				return DeviceType.CMAD;
			}
			else if (this.ResourceName.Trim().ToLower().Contains("rpd"))
			{
				return DeviceType.RPD;
			}
			else if (this.ResourceName.Trim().ToLower().Contains("mobile"))
			{
				return DeviceType.RPM;
			}
			else if (this.ResourceName.Trim().ToLower().Contains("hdx"))
			{
				return DeviceType.HDX;
			}
			else if (this.ResourceName.Trim().ToLower().Contains("group"))
			{
				return DeviceType.GroupSeries;
			}
			else if (this.ResourceName.Trim().ToLower().Contains("vvx"))
			{
				return DeviceType.VVX;
			}
			else
			{
				return DeviceType.UnKnown;
			}
		}

		#endregion
	}
}
