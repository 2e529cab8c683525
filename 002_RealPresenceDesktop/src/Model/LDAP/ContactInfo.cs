/*
 * Wraps one directory or local contact, with its fields and its list of devices, as a WPF-bindable
 * view model that raises PropertyChanged. The string "(null)" stands for an absent value
 * throughout: constructors fill fields with it, display and dial logic skip it, and the XML export
 * removes it. The contact converts to and from the DirectoryContact schema type, and can clone
 * itself, copy from another contact, or take over only status values. Computed properties read
 * shared singletons such as ModuleContext and SmartPairingManager each time they are read, so
 * their values follow current connection and preference state. Every constructor, Clone and Copy
 * subscribes to SIP/H.323 preference changes so that FunctionGridVisibility is re-raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using System.Collections.ObjectModel;
using RealPresenceDesktop.XMLAPI;
using System.Security;
using System.Windows;
using System.Diagnostics;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.SmartPairing;

namespace RealPresenceDesktop.Model.LDAP
{
    /// <summary>
    /// Holds one contact's directory fields and devices, and raises PropertyChanged for Status and
    /// IsDevicesPopupOpen when their values change. Computed properties raise nothing unless the
    /// preference handler or ManualTriggerPropertyChanged announces them.
    /// </summary>
    public class ContactInfo : System.ComponentModel.INotifyPropertyChanged
    {
        public string GabSystemName { get; set; }
        public string GabIPAddress { get; set; }
        public string GabE164Ext { get; set; }
        public string LDAPUserName { get; set; }
        public string LDAPTitle { get; set; }
        public string LDAPLocation { get; set; }
        public string LDAPPhoneNumber { get; set; }
        public string LDAPEmail { get; set; }
        public string LDAPAccount { get; set; }
        public string LDAPDomain { get; set; }
        public string LDAPFirstName { get; set; }
        public string LDAPLastName { get; set; }
        public string LDAPDepartment { get; set; }
        public string LDAPGuid { get; set; }
        public string LDAPXmppJid { get; set; }
        public string LDAPIsGroup { get; set; }
        public string LDAPGroupName { get; set; }
        public string LDAPGroupID { get; set; }
        public string LDAPDeviceURI { get; set; }
        public DeviceInfo[] Devices { get; set; }
        public int LocalDialCount { get; set; }
        public bool IsCustom { get; set; }
        public string DialSIPUri { get; set; }

        /// <summary>
        /// True only when the ENTRANCE_MODE preference, after trimming, is exactly "1" and the CMA
        /// server connection reports Connected. Both are read again on every get, and nothing here
        /// raises a change notification for this property.
        /// </summary>
        public bool IsCompanyMode
        {
            get
            {
                bool result = false;

                if (ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim() == "1"
                    && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Connected)
                {
                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// Backing field for Status; it holds the enum's default value until a constructor, Clone,
        /// Copy or CopyStatus assigns it.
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
                // Raising only on a real change keeps repeated status pushes from refreshing bound
                // views.
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Gives the localized tooltip only for a non-custom contact whose status is Available, and
        /// an empty string otherwise. The Status setter raises only "Status", so a view bound to
        /// this property must be refreshed another way, for example with
        /// ManualTriggerPropertyChanged.
        /// </summary>
        public string InviteFunctionTooltip
        {
            get
            {
                if (Status == ContactStatus.Available && !IsCustom)
                {
                    return StringUtils.GetString("RPD_CONTACT_ITEM_TOOLTIP");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Picks the first usable field in the fixed order Title, Department, Location, Domain,
        /// PhoneNumber, Email. A field is skipped when it is null, empty, or exactly "(null)". For
        /// example, Title "(null)" and Department "Sales" give "Sales"; when all six are absent the
        /// result is an empty string.
        /// </summary>
        public string DetailInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(LDAPTitle) && !"(null)".Equals(LDAPTitle))
                {
                    return LDAPTitle;
                }
                else if (!string.IsNullOrEmpty(LDAPDepartment) && !"(null)".Equals(LDAPDepartment))
                {
                    return LDAPDepartment;
                }
                else if (!string.IsNullOrEmpty(LDAPLocation) && !"(null)".Equals(LDAPLocation))
                {
                    return LDAPLocation;
                }
                else if (!string.IsNullOrEmpty(LDAPDomain) && !"(null)".Equals(LDAPDomain))
                {
                    return LDAPDomain;
                }
                else if (!string.IsNullOrEmpty(LDAPPhoneNumber) && !"(null)".Equals(LDAPPhoneNumber))
                {
                    return LDAPPhoneNumber;
                }
                else if (!string.IsNullOrEmpty(LDAPEmail) && !"(null)".Equals(LDAPEmail))
                {
                    return LDAPEmail;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool IsFrequent { get; set; }
        public bool IsEditable { get; set; }

        /// <summary>
        /// Treats a null Devices array as zero devices. ShouldMakeCallDirectely relies on this
        /// count to choose its direct-dial path.
        /// </summary>
        public int DevicesCount
        {
            get
            {
                if (Devices != null)
                {
                    return Devices.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Chat is offered only when the XMPP connection is up, room control is not both active and
        /// connected in smart pairing, the contact is not custom, and an XMPP JID is present.
        /// </summary>
        public bool IsChatable
        {
            get
            {
                if (ModuleContext.Instance.XMPPManager.IsConnected)
                {
                    if ((SmartPairingManager.SharedInstance().CurrentSmartPairingMode == SmartPairingMode.RoomControl &&
                        SmartPairingManager.SharedInstance().ConnectionStatus == RoomDeviceConnectionStatus.Connected))
                    {
                        return false;
                    }
                    else
                    {
                        if (IsCustom)
                        {
                            return false;
                        }
                        else
                        {
                            // The JID is lower-cased and trimmed before it is compared, so "
                            // (NULL) " also counts as absent. DetailInfo, by contrast, only
                            // matches "(null)" exactly.
                            if (string.IsNullOrEmpty(LDAPXmppJid) || "(null)".Equals(LDAPXmppJid.ToLower().Trim()))
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a new sorted collection on every read; it is not a live view of Devices. Each
        /// device gets this contact set as its AssociateContact, so templates bound to a device can
        /// reach its owner. Sort uses DeviceInfo's default comparer, so the order comes from
        /// DeviceInfo's own comparison.
        /// </summary>
        public ObservableCollection<DeviceInfo> LDAPDevices
        {
            get
            {
                List<DeviceInfo> LDAPDevicesList = new List<DeviceInfo>();
                if (Devices != null)
                {
                    foreach (DeviceInfo device in Devices) {
                        device.AssociateContact = this;
                        LDAPDevicesList.Add(device);
                    }
                }
                LDAPDevicesList.Sort();
                ObservableCollection<DeviceInfo> retValue = new ObservableCollection<DeviceInfo>(LDAPDevicesList);
                return retValue;
            }
        }

        /// <summary>
        /// Backing field for IsDevicesPopupOpen; the popup starts closed.
        /// </summary>
        private bool _isDevicesPopupOpen = false;

        public bool IsDevicesPopupOpen
        {
            set
            {
                if (_isDevicesPopupOpen != value)
                {
                    _isDevicesPopupOpen = value;
                    this.OnPropertyChanged("IsDevicesPopupOpen");
                }
            }
            get
            {
                return _isDevicesPopupOpen;
            }
        }

        /// <summary>
        /// Visible only when SIP is enabled and H.323 is disabled, and Collapsed in every other
        /// combination. Both values go through Boolean.Parse, so each must read "true" or "false",
        /// with any letter case and surrounding whitespace. callTypePreferenceItemChanged re-raises
        /// this property when either setting changes.
        /// </summary>
        public Visibility FunctionGridVisibility
        {
            get
            {
                PreferenceItem enableSIPItem = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_SIP);
                PreferenceItem enableH323Item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_H323);
                if (Boolean.Parse(enableSIPItem.Value) && !Boolean.Parse(enableH323Item.Value))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Reading this property also sets DialSIPUri as a side effect. It uses Devices[0]
        /// directly, so Devices must hold at least one device. A URI that is null, empty, "(null)"
        /// or exactly "sip:" counts as a placeholder.
        /// </summary>
        public bool IsAllSIPUriConsistent
        {
            get
            {
                string uniqueSipUri = Devices[0].SIPURI;
                DialSIPUri = uniqueSipUri;
                
                LogManager.Debug("DialSIPUri : " + this.DialSIPUri);
                // Walks the remaining devices. The first real URI found becomes the expected one,
                // later placeholders are ignored, and any different real URI ends the check with
                // false. For example, ["sip:", "a@x", "a@x"] adopts "a@x" at index 1 and returns
                // true. ["a@x", "", "b@x"] returns false at index 2, with DialSIPUri left as
                // "a@x".
                for (int i = 1; i < Devices.Length; i++)
                {
                    if (string.IsNullOrEmpty(uniqueSipUri) ||
                        "(null)".Equals(uniqueSipUri) ||
                        "sip:".Equals(uniqueSipUri)) //Because the first device's sip uri maybe empty sometimes.
                    {
                        uniqueSipUri = Devices[i].SIPURI;
                        DialSIPUri = uniqueSipUri;

                        LogManager.Debug("DialSIPUri : " + this.DialSIPUri);
                    }
                    else if (!string.IsNullOrEmpty(Devices[i].SIPURI) 
                        && !"(null)".Equals(Devices[i].SIPURI) 
                        && !"sip:".Equals(Devices[i].SIPURI) 
                        && !Devices[i].SIPURI.Equals(uniqueSipUri))
                    {
                        LogManager.Debug("SIP URI not consisted!! Expected sip uri is : {0}, i is : {1}, device[i]'s sip uri is : {2}, device name is : {3}", uniqueSipUri, i, Devices[i].SIPURI, Devices[i].ResourceName);
                        return false;
                    }
                }

                // If every device held a placeholder, there is no URI to dial, so the result is
                // false even though nothing conflicted.
                if (string.IsNullOrEmpty(uniqueSipUri) || "(null)".Equals(uniqueSipUri) || "sip:".Equals(uniqueSipUri))
                {
                    LogManager.Debug("SIP URI not consisted, because all sip uri is empty!!");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// A contact with exactly one device is dialed directly with that device's SIPURI, without
        /// the placeholder check. With several devices, a direct call happens only when the current
        /// call type is SIP and all real SIP URIs agree; the consistency check then leaves the URI
        /// to dial in DialSIPUri. Zero devices on a non-SIP call type return false.
        /// </summary>
        public bool ShouldMakeCallDirectely()
        {
            if (DevicesCount == 1)
            {
                DialSIPUri = Devices[0].SIPURI;
                return true;
            }
            else
            {
                CallType currentCallType = ViewUtils.GetCallType();
                if (CallType.SIP == currentCallType && Devices != null)
                {
                    return IsAllSIPUriConsistent;
                }
                return false;
            }
        }

        /// <summary>
        /// Mediator that reports changes to ENABLE_H323 and ENABLE_SIP. registerEvent replaces it
        /// each time it runs.
        /// </summary>
        private PreferenceNotificationMediator _preferenceNotificationMediator = null;

        /// <summary>
        /// Sets every string field to "(null)" instead of leaving it null. The Equals calls in
        /// Equal can then run on these fields, and DetailInfo and IsChatable treat them as absent.
        /// Devices stays null here, so DevicesCount is 0.
        /// </summary>
        public ContactInfo()
        {
            GabSystemName = "(null)";
            GabIPAddress = "(null)";
            GabE164Ext = "(null)";
            LDAPUserName = "(null)";
            LDAPTitle = "(null)";
            LDAPLocation = "(null)";
            LDAPPhoneNumber = "(null)";
            LDAPEmail = "(null)";
            LDAPAccount = "(null)";
            LDAPDomain = "(null)";
            LDAPFirstName = "(null)";
            LDAPLastName = "(null)";
            LDAPDepartment = "(null)";
            LDAPGuid = "(null)";
            LDAPXmppJid = "(null)";
            LDAPIsGroup = "(null)";
            LDAPGroupName = "(null)";
            LDAPGroupID = "(null)";
            LDAPDeviceURI = "(null)";
            IsCustom = false;
            IsFrequent = false;
            IsEditable = false;
            registerEvent();
        }

        /// <summary>
        /// Asks the mediator manager to watch the two call-type preferences and adds
        /// callTypePreferenceItemChanged to the returned mediator. Constructors, Copy and Clone all
        /// call this method on the current instance.
        /// </summary>
        private void registerEvent()
        {
            List<PreferenceKey> preferenceKeys = new List<PreferenceKey>();
            preferenceKeys.Add(PreferenceKey.ENABLE_H323);
            preferenceKeys.Add(PreferenceKey.ENABLE_SIP);
            _preferenceNotificationMediator = PreferenceNotificationMediatorManager.Instance.ObserveAmongSettings(preferenceKeys, ModuleContext.Instance.PreferenceInfluxRetriever);
            this._preferenceNotificationMediator.SomePreferenceItemChanged += new EventHandler(callTypePreferenceItemChanged);
        }

        /// <summary>
        /// Only FunctionGridVisibility depends on these two preferences, so it is the only property
        /// raised here.
        /// </summary>
        private void callTypePreferenceItemChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("FunctionGridVisibility");
        }

        /// <summary>
        /// Copies the schema fields one to one, without replacing missing values with "(null)".
        /// Device wrappers are built only when LdapDevice has at least one entry, so an empty
        /// schema array leaves Devices null, not empty.
        /// </summary>
        public ContactInfo(DirectoryContact contact)
        {
            GabSystemName = contact.gabSystemName;
            GabIPAddress = contact.gabipAddr;
            GabE164Ext = contact.gabe164Ext;
            LDAPUserName = contact.ldapUserName;
            LDAPTitle = contact.ldapTitle;
            LDAPLocation = contact.ldapLocation;
            LDAPPhoneNumber = contact.ldapPhoneNum;
            LDAPEmail = contact.ldapEmail;
            LDAPAccount = contact.ldapAccount;
            LDAPDomain = contact.ldapDomain;
            LDAPFirstName = contact.ldapFirstName;
            LDAPLastName = contact.ldapLastName;
            LDAPDepartment = contact.ldapDept;
            LDAPGuid = contact.ldapGuid;
            LDAPXmppJid = contact.ldapXmppJid;
            LDAPIsGroup = contact.ldapIsGroup;
            LDAPGroupName = contact.ldapGroupName;
            LDAPGroupID = contact.ldapGroupID;
            LDAPDeviceURI = contact.ldapDeviceURI;
            if (contact.LdapDevice != null && contact.LdapDevice.Length > 0)
            {
                this.Devices = new DeviceInfo[contact.LdapDevice.Length];
                for (int i = 0; i < this.Devices.Length; i++)
                {
                    this.Devices[i] = new DeviceInfo(contact.LdapDevice[i]);
                }
            }
            IsCustom = false;
            IsFrequent = false;
            IsEditable = false;
            registerEvent();
        }

        /// <summary>
        /// Reverse of the DirectoryContact constructor. LocalDialCount, IsCustom, IsFrequent,
        /// IsEditable and Status are not carried over. LdapDevice is left unset when Devices is
        /// null.
        /// </summary>
        public DirectoryContact ToDirectoryContact()
        {
            DirectoryContact contact = new DirectoryContact();
            contact.gabSystemName = GabSystemName;
            contact.gabipAddr = GabIPAddress;
            contact.gabe164Ext = GabE164Ext;
            contact.ldapUserName = LDAPUserName;
            contact.ldapTitle = LDAPTitle;
            contact.ldapLocation = LDAPLocation;
            contact.ldapPhoneNum = LDAPPhoneNumber;
            contact.ldapEmail = LDAPEmail;
            contact.ldapAccount = LDAPAccount;
            contact.ldapDomain = LDAPDomain;
            contact.ldapFirstName = LDAPFirstName;
            contact.ldapLastName = LDAPLastName;
            contact.ldapDept = LDAPDepartment;
            contact.ldapGuid = LDAPGuid;
            contact.ldapXmppJid = LDAPXmppJid;
            contact.ldapIsGroup = LDAPIsGroup;
            contact.ldapGroupName = LDAPGroupName;
            contact.ldapGroupID = LDAPGroupID;
            contact.ldapDeviceURI = LDAPDeviceURI;
            if (Devices != null)
            {
                contact.LdapDevice = new LdapDevice[Devices.Length];
                for (int i = 0; i < Devices.Length; i++)
                {
                    contact.LdapDevice[i] = Devices[i].ToLdapDevice();
                }
            }
            return contact;
        }

        /// <summary>
        /// Returns the first device whose ResourceName matches resourceName, ignoring letter case,
        /// or null when none matches. Only resourceName takes part in the match. Devices is
        /// enumerated directly, so it must not be null.
        /// </summary>
        public DeviceInfo GetConcreteDevice(string resourceName, string commonUniqueId)
        {
            foreach (DeviceInfo device in this.Devices)
            {
                if (device.ResourceName.ToLower().Equals(resourceName.ToLower()))
                    return device;
            }
            return null;
        }

        /// <summary>
        /// Writes a LocalContact element with one child per field in a fixed order, then a Devices
        /// element holding each device's own export XML. String values go through
        /// SecurityElement.Escape, so characters such as &amp;, &lt; and " become entities.
        /// LocalDialCount is written as a decimal number and IsCustom as "True" or "False".
        /// </summary>
        public string GetExportXml()
        {
            StringBuilder xmlNode = new StringBuilder();
            xmlNode.Append("<LocalContact>");
            xmlNode.Append("<GabSystemName>");
            xmlNode.Append(SecurityElement.Escape(GabSystemName));
            xmlNode.Append("</GabSystemName>");
            xmlNode.Append("<GabIPAddress>");
            xmlNode.Append(SecurityElement.Escape(GabIPAddress));
            xmlNode.Append("</GabIPAddress>");
            xmlNode.Append("<GabE164Ext>");
            xmlNode.Append(SecurityElement.Escape(GabE164Ext));
            xmlNode.Append("</GabE164Ext>");
            xmlNode.Append("<LDAPUserName>");
            xmlNode.Append(SecurityElement.Escape(LDAPUserName));
            xmlNode.Append("</LDAPUserName>");
            xmlNode.Append("<LDAPTitle>");
            xmlNode.Append(SecurityElement.Escape(LDAPTitle));
            xmlNode.Append("</LDAPTitle>");
            xmlNode.Append("<LDAPLocation>");
            xmlNode.Append(SecurityElement.Escape(LDAPLocation));
            xmlNode.Append("</LDAPLocation>");
            xmlNode.Append("<LDAPPhoneNumber>");
            xmlNode.Append(SecurityElement.Escape(LDAPPhoneNumber));
            xmlNode.Append("</LDAPPhoneNumber>");
            xmlNode.Append("<LDAPEmail>");
            xmlNode.Append(SecurityElement.Escape(LDAPEmail));
            xmlNode.Append("</LDAPEmail>");
            xmlNode.Append("<LDAPAccount>");
            xmlNode.Append(SecurityElement.Escape(LDAPAccount));
            xmlNode.Append("</LDAPAccount>");
            xmlNode.Append("<LDAPDomain>");
            xmlNode.Append(SecurityElement.Escape(LDAPDomain));
            xmlNode.Append("</LDAPDomain>");
            xmlNode.Append("<LDAPFirstName>");
            xmlNode.Append(SecurityElement.Escape(LDAPFirstName));
            xmlNode.Append("</LDAPFirstName>");
            xmlNode.Append("<LDAPLastName>");
            xmlNode.Append(SecurityElement.Escape(LDAPLastName));
            xmlNode.Append("</LDAPLastName>");
            xmlNode.Append("<LDAPDepartment>");
            xmlNode.Append(SecurityElement.Escape(LDAPDepartment));
            xmlNode.Append("</LDAPDepartment>");
            xmlNode.Append("<LDAPGuid>");
            xmlNode.Append(SecurityElement.Escape(LDAPGuid));
            xmlNode.Append("</LDAPGuid>");
            xmlNode.Append("<LDAPXmppJid>");
            xmlNode.Append(SecurityElement.Escape(LDAPXmppJid));
            xmlNode.Append("</LDAPXmppJid>");
            xmlNode.Append("<LDAPIsGroup>");
            xmlNode.Append(SecurityElement.Escape(LDAPIsGroup));
            xmlNode.Append("</LDAPIsGroup>");
            xmlNode.Append("<LDAPGroupName>");
            xmlNode.Append(SecurityElement.Escape(LDAPGroupName));
            xmlNode.Append("</LDAPGroupName>");
            xmlNode.Append("<LDAPGroupID>");
            xmlNode.Append(SecurityElement.Escape(LDAPGroupID));
            xmlNode.Append("</LDAPGroupID>");
            xmlNode.Append("<LDAPDeviceURI>");
            xmlNode.Append(SecurityElement.Escape(LDAPDeviceURI));
            xmlNode.Append("</LDAPDeviceURI>");
            xmlNode.Append("<LocalDialCount>");
            xmlNode.Append(LocalDialCount);
            xmlNode.Append("</LocalDialCount>");
            xmlNode.Append("<IsCustom>");
            xmlNode.Append(IsCustom);
            xmlNode.Append("</IsCustom>");
            xmlNode.Append("<Devices>");
            // Devices is enumerated without a null check, so export needs a non-null array.
            foreach (DeviceInfo device in Devices)
            {
                xmlNode.Append(device.GetExportXml());
            }
            xmlNode.Append("</Devices>");
            xmlNode.Append("</LocalContact>");

            // Removes every "(null)" in the finished text, including inside device XML and inside
            // any value that happens to contain it. For example, a title of "(null)" exports as an
            // empty LDAPTitle element.
            xmlNode.Replace("(null)", "");

            return xmlNode.ToString();
        }

        /// <summary>
        /// The new ContactInfo already subscribes to preference changes through its own
        /// constructor. Devices are deep-copied through DeviceInfo.Clone, so changing the clone's
        /// devices leaves this contact's devices untouched. DialSIPUri and IsDevicesPopupOpen are
        /// not copied.
        /// </summary>
        public ContactInfo Clone()
        {
            ContactInfo contact = new ContactInfo();
            contact.GabSystemName = GabSystemName;
            contact.GabIPAddress = GabIPAddress;
            contact.GabE164Ext = GabE164Ext;
            contact.LDAPUserName = LDAPUserName;
            contact.LDAPTitle = LDAPTitle;
            contact.LDAPLocation = LDAPLocation;
            contact.LDAPPhoneNumber = LDAPPhoneNumber;
            contact.LDAPEmail = LDAPEmail;
            contact.LDAPAccount = LDAPAccount;
            contact.LDAPDomain = LDAPDomain;
            contact.LDAPFirstName = LDAPFirstName;
            contact.LDAPLastName = LDAPLastName;
            contact.LDAPDepartment = LDAPDepartment;
            contact.LDAPGuid = LDAPGuid;
            contact.LDAPXmppJid = LDAPXmppJid;
            contact.LDAPIsGroup = LDAPIsGroup;
            contact.LDAPGroupName = LDAPGroupName;
            contact.LDAPGroupID = LDAPGroupID;
            contact.LDAPDeviceURI = LDAPDeviceURI;
            contact.LocalDialCount = LocalDialCount;
            contact.IsCustom = IsCustom;
            contact.IsFrequent = IsFrequent;
            contact.IsEditable = IsEditable;
            // Assigning Status on the new object goes through the setter, but the fresh clone has
            // no PropertyChanged subscribers yet.
            contact.Status = Status;

            if (Devices != null)
            {
                contact.Devices = new DeviceInfo[Devices.Length];
                for (int i = 0; i < contact.Devices.Length; i++)
                {
                    contact.Devices[i] = Devices[i].Clone();
                }
            }

            registerEvent();
            return contact;
        }

        /// <summary>
        /// Overwrites this instance in place, so existing bindings to it stay attached. Only the
        /// Status assignment raises PropertyChanged, and only if the value changes. The other
        /// fields update silently.
        /// </summary>
        public void Copy(ContactInfo newContact)
        {
            GabSystemName = newContact.GabSystemName;
            GabIPAddress = newContact.GabIPAddress;
            GabE164Ext = newContact.GabE164Ext;
            LDAPUserName = newContact.LDAPUserName;
            LDAPTitle = newContact.LDAPTitle;
            LDAPLocation = newContact.LDAPLocation;
            LDAPPhoneNumber = newContact.LDAPPhoneNumber;
            LDAPEmail = newContact.LDAPEmail;
            LDAPAccount = newContact.LDAPAccount;
            LDAPDomain = newContact.LDAPDomain;
            LDAPFirstName = newContact.LDAPFirstName;
            LDAPLastName = newContact.LDAPLastName;
            LDAPDepartment = newContact.LDAPDepartment;
            LDAPGuid = newContact.LDAPGuid;
            LDAPXmppJid = newContact.LDAPXmppJid;
            LDAPIsGroup = newContact.LDAPIsGroup;
            LDAPGroupName = newContact.LDAPGroupName;
            LDAPGroupID = newContact.LDAPGroupID;
            LDAPDeviceURI = newContact.LDAPDeviceURI;
            LocalDialCount = newContact.LocalDialCount;
            IsCustom = newContact.IsCustom;
            IsFrequent = newContact.IsFrequent;
            IsEditable = newContact.IsEditable;
            Status = newContact.Status;

            // Devices is replaced with fresh copies only when the source has devices. If the
            // source's Devices is null, this contact keeps its current devices.
            if (newContact.Devices != null)
            {
                Devices = new DeviceInfo[newContact.Devices.Length];
                for (int i = 0; i < newContact.Devices.Length; i++)
                {
                    Devices[i] = new DeviceInfo();
                    Devices[i].Copy(newContact.Devices[i]);
                }
            }

            registerEvent();
        }

        /// <summary>
        /// Takes over only status values: the contact's Status, and each device's status where a
        /// device in newContact has the same ResourceName. Names are compared after trimming,
        /// ignoring letter case, and the first match wins. For example, " Room1 " takes the status
        /// of "room1"; a device with no match keeps its old status.
        /// </summary>
        public void CopyStatus(ContactInfo newContact)
        {
            this.Status = newContact.Status;

            if (newContact.Devices != null && this.Devices != null)
            {
                foreach (DeviceInfo device in this.Devices)
                {
                    int i = 0;
                    for (; i < newContact.Devices.Length; i++)
                    {
                        if (newContact.Devices[i].ResourceName.Trim().ToLower().Equals(device.ResourceName.Trim().ToLower()))
                        {
                            device.Status = newContact.Devices[i].Status;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the string fields and IsCustom with exact, case-sensitive equality.
        /// LocalDialCount, IsFrequent, IsEditable, Status and DialSIPUri are not compared. Devices
        /// are compared pairwise by index with DeviceInfo.Equal, so the same devices in a different
        /// order make the contacts unequal.
        /// </summary>
        public bool Equal(ContactInfo contact)
        {
            if (this.GabSystemName.Equals(contact.GabSystemName) &&
                this.GabIPAddress.Equals(contact.GabIPAddress) &&
                this.GabE164Ext.Equals(contact.GabE164Ext) &&
                this.LDAPUserName.Equals(contact.LDAPUserName) &&
                this.LDAPTitle.Equals(contact.LDAPTitle) &&
                this.LDAPLocation.Equals(contact.LDAPLocation) &&
                this.LDAPPhoneNumber.Equals(contact.LDAPPhoneNumber) &&
                this.LDAPEmail.Equals(contact.LDAPEmail) &&
                this.LDAPAccount.Equals(contact.LDAPAccount) &&
                this.LDAPDomain.Equals(contact.LDAPDomain) &&
                this.LDAPFirstName.Equals(contact.LDAPFirstName) &&
                this.LDAPLastName.Equals(contact.LDAPLastName) &&
                this.LDAPDepartment.Equals(contact.LDAPDepartment) &&
                this.LDAPGuid.Equals(contact.LDAPGuid) &&
                this.LDAPXmppJid.Equals(contact.LDAPXmppJid) &&
                this.LDAPIsGroup.Equals(contact.LDAPIsGroup) &&
                this.LDAPGroupName.Equals(contact.LDAPGroupName) &&
                this.LDAPGroupID.Equals(contact.LDAPGroupID) &&
                this.LDAPDeviceURI.Equals(contact.LDAPDeviceURI) &&
                this.IsCustom.Equals(contact.IsCustom))
            {
                //Compare sub-device
                if (Devices == null && contact.Devices == null)
                {
                    return true;
                }
                else
                {
                    if (Devices != null && contact.Devices != null)
                    {
                        // Arrays of different lengths fail here, before any device is compared by
                        // index.
                        if (Devices.Length != contact.Devices.Length)
                        {
                            return false;
                        }

                        for (int i = 0; i < contact.Devices.Length; i++)
                        {
                            if (!Devices[i].Equal(contact.Devices[i]))
                                return false;
                        }
                    }
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check lets this run safely before any view has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Lets outside code raise PropertyChanged for computed properties such as LDAPDevices,
        /// InviteFunctionTooltip or IsChatable, which change no backing field and so raise nothing
        /// on their own.
        /// </summary>
        public void ManualTriggerPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
