/*
 * Backs a contact edit screen by wrapping one ContactInfo and one selected DeviceInfo and writing
 * each edit straight into them. It compares the contact against a clone taken at construction to
 * drive the ContentChanged visibility. DeviceIndex picks the mode (-1 for contact fields, -2 for a
 * new device, 0 or more for an existing device) and loads the matching device through
 * setSelectedDevice. The save-button and separator visibilities derive from that mode, from
 * ContentChanged and from whether the device has a name plus an address. Saving appends a new
 * device through AddNewDevice when adding, then optionally persists through the LDAP manager;
 * resumeContact rolls the edits back from the clone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.LDAP;
using System.Collections.ObjectModel;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.View;
using RealPresenceDesktop.Model;

namespace RealPresenceDesktop.ViewModel
{
    class EditContactViewModel : ViewModelBase
    {
        /// <summary>
        /// The caller's object itself, not a copy: every setter below mutates it in place, so a
        /// caller holding it sees each edit at once, and resumeContact is the way back.
        /// </summary>
        private ContactInfo contact;
        /// <summary>
        /// Snapshot cloned in the constructor; each field setter compares contact with it through
        /// Equal to choose Hidden or Visible for ContentChanged, and resumeContact restores from
        /// it.
        /// </summary>
        private ContactInfo oldContact;
        /// <summary>
        /// The device that the device-field properties read and write: either an element of
        /// contact.Devices, so edits land in the contact directly, or a detached DeviceInfo that
        /// only joins the contact when AddNewDevice appends it.
        /// </summary>
        private DeviceInfo  device;
        /// <summary>
        /// Holds the last value given to DeviceIndex; -1 and -2 are mode markers, not array
        /// positions.
        /// </summary>
        private int         deviceIndex;
        private bool        isEditContactInfo;
        private bool        isEditDeviceInfo;
        private bool        isAddDevice;
        private bool        isEditForCallHistory;
        private string      m_strDeletePromption;
        /// <summary>
        /// Type suffix that AddNewDevice appends to the typed name; starts as "Desktop" and is
        /// reset to it whenever a negative index selects a fresh device.
        /// </summary>
        private string m_strDeviceType;
        /// <summary>
        /// Backing value of ContentChanged; it starts Hidden because nothing has been edited yet.
        /// </summary>
        private Visibility  contentChanged;
        private Visibility m_DeleteContactGridVisibility;
        private Visibility m_DeleteDeviceGridVisibility;
        /// <summary>
        /// Fetched once when the view model is created; DeGenerationContact goes through this
        /// instance.
        /// </summary>
        private ILDAPManager ldapManager = ModuleContext.Instance.LDAPManager;

        public EditContactViewModel(ContactInfo ci)
        {
            contact = ci;
            oldContact = ci.Clone();
            contentChanged = Visibility.Hidden;
            // A contact whose device array is null or empty gets a detached DeviceInfo, so the
            // device getters have an object to read instead of throwing.
            if (ci.Devices == null || ci.Devices.Length <= 0)
            {
                device = new DeviceInfo();
            }
            else
            {
                // The first device is preselected, so the device properties show index 0 until
                // DeviceIndex says otherwise.
                device = contact.Devices[0];
            }
            m_strDeviceType = "Desktop";
            m_DeleteContactGridVisibility = Visibility.Hidden;
            m_DeleteDeviceGridVisibility = Visibility.Hidden;
        }


        /// <summary>
        /// Switches the edit mode and loads the device in one step. For example, 1 sets
        /// IsEditContactInfo false, IsEditDeviceInfo true and IsAddDevice false, then selects
        /// contact.Devices[1]; such an index must lie inside that array or the indexer throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int DeviceIndex
        {
            get
            {
                return deviceIndex;
            }
            set
            {
                deviceIndex = value;
                if (deviceIndex == -1)
                {
                    IsEditContactInfo = true;
                    IsEditDeviceInfo = false;
                    IsAddDevice = false;
                }
                else if (deviceIndex == -2)
                {
                    IsEditContactInfo = false;
                    IsEditDeviceInfo = true;
                    IsAddDevice = true;
                }
                else
                {
                    IsEditContactInfo = false;
                    IsEditDeviceInfo = true;
                    IsAddDevice = false;
                }
                setSelectedDevice(deviceIndex);
            }
        }

        public bool IsEditContactInfo
        {
            get
            {
                return isEditContactInfo;
            }
            set
            {
                if (isEditContactInfo != value)
                {
                    isEditContactInfo = value;
                    OnPropertyChanged("IsEditContactInfo");
                }
            }
        }

        public bool IsEditDeviceInfo
        {
            get
            {
                return isEditDeviceInfo;
            }
            set
            {
                if (isEditDeviceInfo != value)
                {
                    isEditDeviceInfo = value;
                    OnPropertyChanged("IsEditDeviceInfo");
                    // The two derived visibilities read this flag and have no setters of their
                    // own, so they are re-announced here.
                    OnPropertyChanged("IsStandaloneSaveButtonVisiable");
                    OnPropertyChanged("SeperateLineVisibility");
                }
            }
        }

        public bool IsAddDevice
        {
            get
            {
                return isAddDevice;
            }
            set
            {
                // Unlike the other flags, this setter raises its notifications even when the value
                // is unchanged.
                isAddDevice = value;
                OnPropertyChanged("IsAddDevice");
                OnPropertyChanged("IsStandaloneSaveButtonVisiable");
                OnPropertyChanged("SeperateLineVisibility");
            }
        }

        public bool IsEditForCallHistory
        {
            get
            {
                return isEditForCallHistory;
            }
            set
            {
                // Setting this true also forces add-device mode, while setting it false leaves
                // IsAddDevice as it was. With both flags set, ContentChanged does not force
                // Visible and saveEditedContact skips AddNewDevice.
                isEditForCallHistory = value;
                if (isEditForCallHistory)
                    IsAddDevice = true;
                OnPropertyChanged("IsAddDevice");
                OnPropertyChanged("IsEditForCallHistory");
            }
        }

        /// <summary>
        /// True in every mode except editing an existing device: contact mode gives true, index -2
        /// gives true, and an index of 0 or more gives false.
        /// </summary>
        public bool IsStandaloneSaveButtonVisiable
        {
            get
            {
                if (IsEditDeviceInfo)
                {
                    if (IsAddDevice)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// While the standalone save button is in use the separator follows ContentChanged; while
        /// editing an existing device it is always Visible.
        /// </summary>
        public Visibility SeperateLineVisibility
        {
            get
            {
                if (IsStandaloneSaveButtonVisiable)
                {
                    return ContentChanged;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// In add-device mode the button appears only once the device is usable: a name plus at
        /// least one of IP address, E.164 extension, H.323 alias or SIP URI. Each counts only if it
        /// is non-null, non-blank after Trim and not the literal "(null)". For example, name
        /// "Room1" with IP "  " and SIP URI "(null)" stays Hidden, and adding H.323 alias "r1"
        /// makes it Visible. Editing an existing device hides it; contact mode follows
        /// ContentChanged.
        /// </summary>
        public Visibility StandaloneSaveButtonVisibility
        {
            get
            {
                if (IsEditDeviceInfo)
                {
                    if (IsAddDevice)
                    {
                        if ((this.ResourceName != null && !string.IsNullOrEmpty(this.ResourceName.Trim()) && !"(null)".Equals(this.ResourceName.Trim()))
                            && ((this.IPAddress != null && !string.IsNullOrEmpty(this.IPAddress.Trim()) && !"(null)".Equals(this.IPAddress.Trim()))
                            || (this.E164Ext != null && !string.IsNullOrEmpty(this.E164Ext.Trim()) && !"(null)".Equals(this.E164Ext.Trim()))
                            || (this.H323Alias != null && !string.IsNullOrEmpty(this.H323Alias.Trim()) && !"(null)".Equals(this.H323Alias.Trim()))
                            || (this.SIPURI != null && !string.IsNullOrEmpty(this.SIPURI.Trim()) && !"(null)".Equals(this.SIPURI.Trim()))))
                        {
                            return Visibility.Visible;
                        }
                        return Visibility.Hidden;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                else
                {
                    return ContentChanged;
                }
            }
        }

        public bool IsFrequent
        {
            get
            {
                return contact.IsFrequent;
            }
        }

        //-----------------------Delete Contact or Device------------------------//
        public string DeletePromption
        {
            get
            {
                return m_strDeletePromption;
            }
            set
            {
                if (m_strDeletePromption != value)
                {
                    m_strDeletePromption = value;
                    OnPropertyChanged("DeletePromption");
                }
            }
        }

        /// <summary>
        /// The value passed in is only a request. In contact mode it is stored as given. In device
        /// modes an unusable device (same test as StandaloneSaveButtonVisibility) forces Collapsed,
        /// and a usable one being added outside call-history editing forces Visible. Otherwise the
        /// value is stored. Every path re-raises this property and the two visibilities derived
        /// from it.
        /// </summary>
        public Visibility ContentChanged
        {
            get
            {
                return contentChanged;
            }
            set
            {
                if (isEditContactInfo)
                {
                    contentChanged = value;
                    OnPropertyChanged("ContentChanged");
                    OnPropertyChanged("SeperateLineVisibility");
                    OnPropertyChanged("StandaloneSaveButtonVisibility");
                }
                else
                {
                    if ((this.ResourceName != null && !string.IsNullOrEmpty(this.ResourceName.Trim()) && !"(null)".Equals(this.ResourceName.Trim()))
                            && ((this.IPAddress != null && !string.IsNullOrEmpty(this.IPAddress.Trim()) && !"(null)".Equals(this.IPAddress.Trim()))
                            || (this.E164Ext != null && !string.IsNullOrEmpty(this.E164Ext.Trim()) && !"(null)".Equals(this.E164Ext.Trim()))
                            || (this.H323Alias != null && !string.IsNullOrEmpty(this.H323Alias.Trim()) && !"(null)".Equals(this.H323Alias.Trim()))
                            || (this.SIPURI != null && !string.IsNullOrEmpty(this.SIPURI.Trim()) && !"(null)".Equals(this.SIPURI.Trim()))))
                    {
                        if (isAddDevice && !IsEditForCallHistory)
                        {
                            contentChanged = Visibility.Visible;
                            OnPropertyChanged("ContentChanged");
                            OnPropertyChanged("SeperateLineVisibility");
                            OnPropertyChanged("StandaloneSaveButtonVisibility");
                        }
                        else
                        {
                            contentChanged = value;
                            OnPropertyChanged("ContentChanged");
                            OnPropertyChanged("SeperateLineVisibility");
                            OnPropertyChanged("StandaloneSaveButtonVisibility");
                        }
                        
                    }
                    else
                    {
                        contentChanged = Visibility.Collapsed;
                        OnPropertyChanged("ContentChanged");
                        OnPropertyChanged("SeperateLineVisibility");
                        OnPropertyChanged("StandaloneSaveButtonVisibility");
                    }
                }
            }
        }

        public ContactInfo Contact
        {
            get
            {
                return contact;
            }
        }

        /// <summary>
        /// Compared by reference; swapping the device re-announces the field properties that read
        /// from it, so bound inputs reload.
        /// </summary>
        public DeviceInfo Device
        {
            get
            {
                return device;
            }
            set
            {
                if (device != value)
                {
                    device = value;
                    OnPropertyChanged("ResourceName");
                    OnPropertyChanged("IPAddress");
                    OnPropertyChanged("E164Ext");
                    OnPropertyChanged("H323Alias");
                    OnPropertyChanged("SIPURI");
                }
            }
        }

        public string LDAPLastName
        {
            get
            {
                return contact.LDAPLastName;
            }
            set
            {
                if (contact.LDAPLastName != value)
                {
                    contact.LDAPLastName = value;
                    OnPropertyChanged("LDAPLastName");
                    // Rebuilds the display name as "last, first": last name "B" and first name "A"
                    // give "B, A". That setter runs its own snapshot comparison, and the
                    // comparison below then sets ContentChanged again with the same value.
                    LDAPUserName = string.Format("{0}, {1}", LDAPLastName, LDAPFirstName);
                    // When Equal reports the contact matching its snapshot the marker is hidden;
                    // any other result shows it, subject to the ContentChanged rules.
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string LDAPFirstName
        {
            get
            {
                return contact.LDAPFirstName;
            }
            set
            {
                if (contact.LDAPFirstName != value)
                {
                    contact.LDAPFirstName = value;
                    OnPropertyChanged("LDAPFirstName");
                    // Same rebuild as in LDAPLastName, so either name edit keeps LDAPUserName in
                    // step.
                    LDAPUserName = string.Format("{0}, {1}", LDAPLastName, LDAPFirstName);
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string LDAPUserName
        {
            get
            {
                return contact.LDAPUserName;
            }
            set
            {
                if (contact.LDAPUserName != value)
                {
                    contact.LDAPUserName = value;
                    OnPropertyChanged("LDAPUserName");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string LDAPTitle
        {
            get
            {
                return contact.LDAPTitle;
            }
            set
            {
                if (contact.LDAPTitle != value)
                {
                    contact.LDAPTitle = value;
                    OnPropertyChanged("LDAPTitle");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string LDAPLocation
        {
            get
            {
                return contact.LDAPLocation;
            }
            set
            {
                if (contact.LDAPLocation != value)
                {
                    contact.LDAPLocation = value;
                    OnPropertyChanged("LDAPLocation");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string LDAPPhoneNumber
        {
            get
            {
                return contact.LDAPPhoneNumber;
            }
            set
            {
                if (contact.LDAPPhoneNumber != value)
                {
                    contact.LDAPPhoneNumber = value;
                    OnPropertyChanged("LDAPPhoneNumber");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string LDAPEmail
        {
            get
            {
                return contact.LDAPEmail;
            }
            set
            {
                if (contact.LDAPEmail != value)
                {
                    contact.LDAPEmail = value;
                    OnPropertyChanged("LDAPEmail");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string LDAPDepartment
        {
            get
            {
                return contact.LDAPDepartment;
            }
            set
            {
                if (contact.LDAPDepartment != value)
                {
                    contact.LDAPDepartment = value;
                    OnPropertyChanged("LDAPDepartment");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new collection from contact.Devices on every read, empty when that array is
        /// null. Views refresh only when "LDAPDevices" is raised, which the device setters,
        /// AddNewDevice and deleteDevice do.
        /// </summary>
        public ObservableCollection<DeviceInfo> LDAPDevices
        {
            get
            {
                ObservableCollection<DeviceInfo> ret = new ObservableCollection<DeviceInfo>();
                if (contact.Devices != null)
                {
                    foreach (DeviceInfo device in contact.Devices)
                    {
                        ret.Add(device);
                    }
                }
                return ret;
            }
        }

        public string ResourceName
        {
            get
            {
                return device.ResourceName;
            }
            set
            {
                if (device.ResourceName != value)
                {
                    device.ResourceName = value;
                    OnPropertyChanged("ResourceName");
                    OnPropertyChanged("LDAPDevices");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string DeviceModel
        {
            get
            {
                return device.DeviceModel;
            }
            set
            {
                if (device.DeviceModel != value)
                {
                    device.DeviceModel = value;
                    OnPropertyChanged("DeviceModel");
                    OnPropertyChanged("LDAPDevices");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Has no change notification; its value is only read when AddNewDevice builds the stored
        /// name.
        /// </summary>
        public string ResourceTypeString
        {
            get
            {
                return m_strDeviceType;
            }
            set
            {
                m_strDeviceType = value;
            }
        }

        public string IPAddress
        {
            get
            {
                return device.IPAddress;
            }
            set
            {
                if (device.IPAddress != value)
                {
                    device.IPAddress = value;
                    OnPropertyChanged("IPAddress");
                    OnPropertyChanged("LDAPDevices");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string E164Ext
        {
            get
            {
                return device.E164Ext;
            }
            set
            {
                if (device.E164Ext != value)
                {
                    device.E164Ext = value;
                    OnPropertyChanged("E164Ext");
                    OnPropertyChanged("LDAPDevices");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string H323Alias
        {
            get
            {
                return device.H323Alias;
            }
            set
            {
                if (device.H323Alias != value)
                {
                    device.H323Alias = value;
                    OnPropertyChanged("H323Alias");
                    OnPropertyChanged("LDAPDevices");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        public string SIPURI
        {
            get
            {
                return device.SIPURI;
            }
            set
            {
                if (device.SIPURI != value)
                {
                    device.SIPURI = value;
                    OnPropertyChanged("SIPURI");
                    OnPropertyChanged("LDAPDevices");
                    if (oldContact.Equal(contact))
                    {
                        ContentChanged = Visibility.Hidden;
                    }
                    else
                    {
                        ContentChanged = Visibility.Visible;
                    }
                }
            }
        }

        //-----------------------Delete Contact or Device------------------------//
        public Visibility DeleteContactGridVisibility
        {
            get
            {
                return m_DeleteContactGridVisibility;
            }
            set
            {
                if (this.m_DeleteContactGridVisibility != value)
                {
                    m_DeleteContactGridVisibility = value;
                    OnPropertyChanged("DeleteContactGridVisibility");
                }
            }
        }
        //-----------------------Delete Contact or Device------------------------//
        public Visibility DeleteDeviceGridVisibility
        {
            get
            {
                return m_DeleteDeviceGridVisibility;
            }
            set
            {
                if (this.m_DeleteDeviceGridVisibility != value)
                {
                    m_DeleteDeviceGridVisibility = value;
                    OnPropertyChanged("DeleteDeviceGridVisibility");
                }
            }
        }

        /// <summary>
        /// Restores the same contact object callers hold from the constructor snapshot through
        /// contact.Copy(oldContact). CopyStatus is called on the snapshot first, while contact
        /// still holds its edited state, and oldContact is not replaced, so later comparisons still
        /// use it.
        /// </summary>
        public void resumeContact()
        {
            LogManager.Debug("EditContactViewModel::resumeContact enter");
            oldContact.CopyStatus(contact);
            contact.Copy(oldContact);
            LogManager.Debug("EditContactViewModel::resumeContact exit");
        }

        /// <summary>
        /// Hands the edited contact to the LDAP manager and returns its result unchanged.
        /// </summary>
        public bool DeGenerationContact()
        {
            return ldapManager.DeGenerationContact(contact);
        }

        /// <summary>
        /// Appends the selected device to the contact under the combined name, or returns false
        /// without changing anything when that name already exists.
        /// </summary>
        public bool AddNewDevice()
        {
            LogManager.Debug("EditContactViewModel::AddNewDevice enter");
            // The type is appended to whatever was typed. For example, "Room1" with "Desktop"
            // becomes "Room1_Desktop"; the device keeps the typed name until the check passes.
            string newName = string.Format("{0}_{1}", ResourceName, ResourceTypeString);

            // Check the device name
            if (contact.Devices != null && contact.Devices.Length > 0)
            {
                foreach (DeviceInfo dif in contact.Devices)
                {
                    // The comparison ignores case and outer spaces: with an existing device
                    // "room1_desktop ", typing "Room1" gives "Room1_Desktop" and is rejected.
                    if (newName.ToLower().Trim().Equals(dif.ResourceName.ToLower().Trim()))
                    {
                        LogManager.Debug("EditContactViewModel::AddNewDevice device name duplicate.");
                        LogManager.Debug("EditContactViewModel::AddNewDevice exit");
                        return false;
                    }
                }
            }
            
            // Arrays cannot grow, so the devices are copied into a list and a new array that also
            // holds the device replaces the old one.
            ObservableCollection<DeviceInfo> deviceList = new ObservableCollection<DeviceInfo>();
            if (contact.Devices != null)
            {
                foreach (DeviceInfo dif in contact.Devices)
                {
                    deviceList.Add(dif);
                }
            }
            // The name is changed only after the duplicate check has passed, and the model is set
            // to the same string.
            device.ResourceName = newName;
            device.DeviceModel = device.ResourceName;
            deviceList.Add(device);
            contact.Devices = deviceList.ToArray<DeviceInfo>();

            OnPropertyChanged("LDAPDevices");
            // Passes through the ContentChanged rules, so in device modes an unusable device still
            // ends up Collapsed.
            ContentChanged = Visibility.Visible;
            LogManager.Debug("EditContactViewModel::AddNewDevice exit");
            return true;
        }

        /// <summary>
        /// Removes the selected device from the contact, then saves through saveEditedContact;
        /// needUpdateDb decides whether the LDAP store is updated too.
        /// </summary>
        public void deleteDevice(bool needUpdateDb)
        {
            LogManager.Debug("EditContactViewModel::deleteDevice enter.");
            ObservableCollection<DeviceInfo> deviceList = new ObservableCollection<DeviceInfo>();
            if (contact.Devices != null)
            {
                foreach (DeviceInfo dif in contact.Devices)
                {
                    // Matches by exact, case-sensitive name, unlike the duplicate check in
                    // AddNewDevice, and drops every device carrying that name.
                    if (!dif.ResourceName.Equals(device.ResourceName))
                        deviceList.Add(dif);
                }
            }
            // The array is replaced before saving, so the store receives the list without the
            // device.
            contact.Devices = deviceList.ToArray<DeviceInfo>();

            saveEditedContact(needUpdateDb);

            OnPropertyChanged("LDAPDevices");
            ContentChanged = Visibility.Visible;
            LogManager.Debug("EditContactViewModel::deleteDevice exit.");
        }

        /// <summary>
        /// A non-negative index selects that element of contact.Devices, which must exist. Any
        /// negative index starts a fresh detached device and resets the type to "Desktop" without
        /// notifying ResourceTypeString.
        /// </summary>
        public void setSelectedDevice(int selIndex)
        {
            LogManager.Debug("EditContactViewModel::setSelectedDevice enter");
            LogManager.Debug("EditContactViewModel::setSelectedDevice selIndex : " + selIndex);
            if (selIndex >= 0)
            {
                Device = contact.Devices[selIndex];
            }
            else
            {
                Device = new DeviceInfo();
                m_strDeviceType = "Desktop";
            }
            LogManager.Debug("EditContactViewModel::setSelectedDevice exit");
        }

        /// <summary>
        /// In add-device mode, unless editing for call history, the device is first appended
        /// through AddNewDevice, and a duplicate name returns false with nothing stored. With
        /// needUpdateDb false the edits stay in memory only and the method returns true.
        /// </summary>
        public bool saveEditedContact(bool needUpdateDb)
        {
            LogManager.Debug("EditContactViewModel::saveEditedContact enter");
            LogManager.Debug("EditContactViewModel::saveEditedContact contact name : " + contact.LDAPUserName);
            if (IsAddDevice && !IsEditForCallHistory)
                if (!AddNewDevice())
                {
                    LogManager.Debug("EditContactViewModel::saveEditedContact exit");
                    return false;
                }
            if (needUpdateDb)
            {
                ILDAPManager ldapManager = ModuleContext.Instance.LDAPManager;
                ldapManager.UpdateLocalContact(contact);
            }
            LogManager.Debug("EditContactViewModel::saveEditedContact exit");
            return true;
        }
    }
}
