/*
 * Backs a form for entering or editing a local contact by wrapping the ContactInfo being edited
 * and a pending DeviceInfo, exposing their fields as bindable properties. Each contact field
 * setter asks for ContentChanged to become visible, which is granted only while a first or last
 * name is present. Each device field setter asks the same of DeviceChanged, which needs a resource
 * name plus an address. addDevice and deleteDevice rebuild both the contact's device array and the
 * bound LDAPDevices list. addLocalContact stores the contact through the LDAP manager and resets
 * the form to an empty contact.
 */
using System;
using System.Linq;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace RealPresenceDesktop.ViewModel
{
    internal class AddContactViewModel : ViewModelBase
    {
        #region [添加联系人页面]
        /// <summary>
        /// The contact being edited. It is never null after construction or after the Contact
        /// setter, because both replace null with a new ContactInfo.
        /// </summary>
        private ContactInfo contact;
        /// <summary>
        /// The device typed into the add-device fields. addDevice appends this instance to the
        /// contact and then replaces it with a new empty one.
        /// </summary>
        private DeviceInfo device;
        /// <summary>
        /// Backing value for ContentChanged; the setter keeps it Collapsed while the contact has no
        /// usable name.
        /// </summary>
        private Visibility contentChanged;
        private Visibility deviceChanged;
        /// <summary>
        /// A copy of contact.Devices used for binding. It is replaced wholesale, never edited in
        /// place, whenever the array changes.
        /// </summary>
        private ObservableCollection<DeviceInfo> devices;

        /// <summary>
        /// A null ci starts an empty contact. The devices collection is copied from the contact's
        /// array, and deviceChanged always starts Collapsed.
        /// </summary>
        public AddContactViewModel(ContactInfo ci)
        {
            contact = ci;
            device = new DeviceInfo();
            if (contact == null)
                contact = new ContactInfo();

            // A null first or last name is treated the same as "(null)".
            if (LDAPLastName == null || LDAPLastName.Equals("(null)"))
            {
                LDAPUserName = LDAPFirstName;
            }
            else if (LDAPFirstName == null || LDAPFirstName.Equals("(null)"))
            {
                LDAPUserName = LDAPLastName;
            }
            else
            {
                // For example, last name "Smith" and first name "Ann" give "Smith, Ann". Last name
                // null and first name "Ann" give "Ann".
                LDAPUserName = string.Format("{0}, {1}", LDAPLastName, LDAPFirstName);
            }

            // Assigning LDAPUserName above also runs the ContentChanged setter, but this block
            // overwrites contentChanged. It is Visible only if either name is non-empty and not
            // "(null)".
            if (((contact.LDAPLastName != null) && !(string.IsNullOrEmpty(contact.LDAPLastName)) && !(contact.LDAPLastName.Equals("(null)"))) || ((contact.LDAPFirstName != null) && !(string.IsNullOrEmpty(contact.LDAPFirstName)) && !(contact.LDAPFirstName.Equals("(null)"))))
                {
                    contentChanged = Visibility.Visible;       
                }
                else
                {
                    contentChanged = Visibility.Collapsed;
                }

            deviceChanged = Visibility.Collapsed;
                devices = new ObservableCollection<DeviceInfo>();
                if (contact.Devices != null)
                {
                    foreach (DeviceInfo deviceInfo in contact.Devices)
                    {
                        devices.Add(deviceInfo);
                    }
                }

         
            // The add-contact grid starts hidden and changes only through
            // AddContactGridVisibility.
            m_AddContactGridVisibility = Visibility.Hidden;

          
        }
        public ContactInfo Contact
        {
            get
            { return contact; }
            // Swapping the contact rebuilds the device list from its array and raises
            // notifications for the contact fields and LDAPDevices. ContentChanged and
            // DeviceChanged are left as they were.
            set
            {
                if (contact != value)
                {
                    contact = value;
                    device = new DeviceInfo();

                    if (contact == null)
                        contact = new ContactInfo();
                    devices = new ObservableCollection<DeviceInfo>();
                    if (contact.Devices != null)
                    {
                        foreach (DeviceInfo deviceInfo in contact.Devices)
                        {
                            devices.Add(deviceInfo);
                        }
                    }
                    Device = device;

                OnPropertyChanged("LDAPLastName");
                OnPropertyChanged("LDAPFirstName");
                OnPropertyChanged("LDAPUserName");
                OnPropertyChanged("LDAPTitle");
                OnPropertyChanged("LDAPLocation");
                OnPropertyChanged("LDAPPhoneNumber");
                OnPropertyChanged("LDAPEmail");
                OnPropertyChanged("LDAPDepartment");
                OnPropertyChanged("LDAPEmail");
                OnPropertyChanged("LDAPDevices");
                }
            }
        }

        public DeviceInfo Device
        {
            get
            { return device; }
            // Raises notifications for the five device fields, so the bound inputs show the new
            // device's values. Assigning the same instance raises nothing.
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
        public Visibility ContentChanged
        {
            get { return contentChanged; }
            // Visible is stored only when a trimmed last name or a first name is non-empty and not
            // "(null)"; otherwise Collapsed is stored. A notification is raised either way, even
            // if nothing changed.
            set
            {

                if (((LDAPLastName != null) && !(string.IsNullOrEmpty(LDAPLastName.Trim())) && !(LDAPLastName.Trim().Equals("(null)"))) || ((LDAPFirstName != null) && !(string.IsNullOrEmpty(LDAPFirstName)) && !(LDAPFirstName.Trim().Equals("(null)"))))
                {
                    contentChanged = value;
                    OnPropertyChanged("ContentChanged");

                }
                else
                {
                    contentChanged = Visibility.Collapsed;
                    OnPropertyChanged("ContentChanged");
                }
            }
        }
        public Visibility DeviceChanged
        {
            get { return deviceChanged; }
            set
            {
                // The value is kept only when ResourceName and at least one of IPAddress, E164Ext,
                // H323Alias or SIPURI are set, each ignoring surrounding spaces and "(null)". For
                // example, ResourceName "Room" with only SIPURI set keeps the value, while
                // ResourceName alone gives Collapsed.
                if (((ResourceName != null) && !(string.IsNullOrEmpty(ResourceName.Trim())) && !(ResourceName.Trim().Equals("(null)"))) && (((IPAddress != null) && !(string.IsNullOrEmpty(IPAddress.Trim())) && !(IPAddress.Trim().Equals("(null)"))) || ((E164Ext != null) && !(string.IsNullOrEmpty(E164Ext.Trim())) && !(E164Ext.Trim().Equals("(null)"))) || ((H323Alias != null) && !(string.IsNullOrEmpty(H323Alias.Trim())) && !(H323Alias.Trim().Equals("(null)"))) || ((SIPURI != null) && !(string.IsNullOrEmpty(SIPURI.Trim())) && !(SIPURI.Trim().Equals("(null)")))))
                {
                    deviceChanged = value;
                    OnPropertyChanged("DeviceChanged");

                }
                else
                {
                    deviceChanged = Visibility.Collapsed;
                    OnPropertyChanged("DeviceChanged");
                }
            }
        }


        public string LDAPLastName
        {
            get
            {
                return contact.LDAPLastName;
            }
            // Writes straight into the wrapped contact. The request for ContentChanged Visible
            // afterwards is still subject to the name test in that setter.
            set
            {
                if (contact.LDAPLastName != value)
                {
                    contact.LDAPLastName = value;
                    OnPropertyChanged("LDAPLastName");
                    // Rebuilds the display name the same way the constructor does.
                    if (LDAPLastName == null || LDAPLastName.Equals("(null)"))
                    {
                        LDAPUserName = LDAPFirstName;
                    }
                    else if (LDAPFirstName == null || LDAPFirstName.Equals("(null)"))
                    {
                        LDAPUserName = LDAPLastName;
                    }
                    else
                    {
                        LDAPUserName = string.Format("{0}, {1}", LDAPLastName, LDAPFirstName);
                    }
                    ContentChanged = Visibility.Visible;
                }
            }
        }
        public string LDAPFirstName
        {
            get
            {
                return contact.LDAPFirstName;
            }
            // Mirrors LDAPLastName, so a change to either name refreshes LDAPUserName.
            set
            {
                if (contact.LDAPFirstName != value)
                {
                    contact.LDAPFirstName = value;
                    OnPropertyChanged("LDAPFirstName");
                    if (LDAPLastName == null || LDAPLastName.Equals("(null)"))
                    {
                        LDAPUserName = LDAPFirstName;
                    }
                    else if (LDAPFirstName == null || LDAPFirstName.Equals("(null)"))
                    {
                        LDAPUserName = LDAPLastName;
                    }
                    else
                    {
                        LDAPUserName = string.Format("{0}, {1}", LDAPLastName, LDAPFirstName);
                    }
                    ContentChanged = Visibility.Visible;
                }
            }
        }
        public string LDAPUserName
        {
            get
            {
                return contact.LDAPUserName;
            }
            // Bindable directly, but a direct edit is replaced the next time either name changes.
            set
            {
                if (contact.LDAPUserName != value)
                {
                    contact.LDAPUserName = value;
                    OnPropertyChanged("LDAPUserName");
                    ContentChanged = Visibility.Visible;
                }
            }
        }
        public string LDAPTitle
        {
            get
            {
                return contact.LDAPTitle;
            }
            // Like the contact fields below, it edits the contact in place and asks for
            // ContentChanged Visible, which still needs a name to be present.
            set
            {
                if (contact.LDAPTitle != value)
                {
                    contact.LDAPTitle = value;
                    OnPropertyChanged("LDAPTitle");
                    ContentChanged = Visibility.Visible;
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
                    ContentChanged = Visibility.Visible;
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
                    ContentChanged = Visibility.Visible;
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
                    ContentChanged = Visibility.Visible;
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
                    ContentChanged = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// addDevice and deleteDevice replace this collection with a new one, so this setter's
        /// notification is what refreshes the bound list.
        /// </summary>
        public ObservableCollection<DeviceInfo> LDAPDevices
        {
            get
            {
                return devices;
            }
            set
            {
                if (devices != value)
                {
                    devices = value;
                    OnPropertyChanged("LDAPDevices");                       
                }
            }
        }

        public string ResourceName
        {
            get
            {
                return device.ResourceName;
            }
            // The device fields edit the pending device in place and ask for DeviceChanged
            // Visible. ResourceName is also the key addDevice uses to reject duplicates.
            set
            {
                if (device.ResourceName != value)
                {
                    device.ResourceName = value;
                    OnPropertyChanged("ResourceName");
                    DeviceChanged = Visibility.Visible;
                }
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
                    DeviceChanged = Visibility.Visible;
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
                    DeviceChanged = Visibility.Visible;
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
                    DeviceChanged = Visibility.Visible;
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
                    DeviceChanged = Visibility.Visible;
                }
            }
        }



       
        private Visibility m_AddContactGridVisibility;
        public Visibility AddContactGridVisibility
        {
            get
            {
                return m_AddContactGridVisibility;
            }
            set
            {
                if (m_AddContactGridVisibility != value)
                {
                    m_AddContactGridVisibility = value;
                    OnPropertyChanged("AddContactGridVisibility");
                }
            }
        }
        private String m_strAddPromption;
        public String AddPromption
        {
            get { return m_strAddPromption; }
            set
            {
                if (m_strAddPromption != value)
                {
                    m_strAddPromption = value;
                    OnPropertyChanged("AddPromption");
                }
            }
        }
        /// <summary>
        /// Returns false and changes nothing when an existing device has exactly the same resource
        /// name, compared case-sensitively. Existing devices with empty or "(null)" names never
        /// conflict.
        /// </summary>
        public bool addDevice()
        {
            LogManager.Debug("AddContactViewModel::addDevice enter.");

            if (contact.Devices != null && contact.Devices.Length > 0)
            {
                foreach (DeviceInfo deviceInfo in contact.Devices)
                {
                    if (deviceInfo.ResourceName != null
                        && !string.IsNullOrEmpty(deviceInfo.ResourceName)
                        && !deviceInfo.ResourceName.Equals("(null)")
                        && deviceInfo.ResourceName.Equals(device.ResourceName))
                    {
                        LogManager.Debug("AddContactViewModel::addDevice ResourceName conflict.");
                        return false;
                    }
                }
            }

            // Copying into a collection lets the pending device be appended. ToArray then gives
            // the contact a new, longer array instead of changing the old one.
            ObservableCollection<DeviceInfo> tmpDevices = new ObservableCollection<DeviceInfo>();
            if (contact.Devices != null)
            {
                foreach (DeviceInfo deviceInfo in contact.Devices)
                {
                    tmpDevices.Add(deviceInfo);
                }
            }
            tmpDevices.Add(device);

            contact.Devices = tmpDevices.ToArray();
            LDAPDevices = tmpDevices;

            ContentChanged = Visibility.Visible;
            // The Device setter's notifications clear the add-device inputs for the next entry.
            Device = new DeviceInfo();
            LogManager.Debug("AddContactViewModel::addDevice exit.");
            return true;
        }

        /// <summary>
        /// Removes the device at zero-based position selIndex by copying every other device; count
        /// starts at -1 so the first device has index 0. For example, devices A, B, C with selIndex
        /// 1 leave A, C. An out-of-range index removes nothing but still replaces the array and
        /// list and asks for ContentChanged.
        /// </summary>
        public void deleteDevice(int selIndex)
        {
            LogManager.Debug("AddContactViewModel::deleteDevice enter.");
            int count = -1;
            ObservableCollection<DeviceInfo> tmpDevices = new ObservableCollection<DeviceInfo>();
            if (contact.Devices != null)
            {
                foreach (DeviceInfo deviceInfo in contact.Devices)
                {
                    count++;
                    if (count == selIndex)
                        continue;
                    tmpDevices.Add(deviceInfo);
                }
            }
            contact.Devices = tmpDevices.ToArray();
            LDAPDevices = tmpDevices;
            ContentChanged = Visibility.Visible;
            LogManager.Debug("AddContactViewModel::deleteDevice exit.");
        }

        /// <summary>
        /// Checks the contact passed in, not the edited one, against the LDAP manager. The argument
        /// must be non-null because its name is logged first.
        /// </summary>
        public bool ifContactExist(ContactInfo contact)
        {
            LogManager.Debug("AddContactViewModel::addLocalContact enter.");
            LogManager.Debug("AddContactViewModel::addLocalContact contact name : " + contact.LDAPUserName);
            ILDAPManager ldapManager = ModuleContext.Instance.LDAPManager;
            bool exist = ldapManager.IfContactExist(contact);
            LogManager.Debug("AddContactViewModel::addLocalContact exit.");
            return exist;
        }

        /// <summary>
        /// Saves the edited contact through the LDAP manager and returns that same instance.
        /// </summary>
        public ContactInfo addLocalContact()
        {
            LogManager.Debug("AddContactViewModel::addLocalContact enter.");
            LogManager.Debug("AddContactViewModel::addLocalContact contact name : " + contact.LDAPUserName);
            ContactInfo addedContact = contact;
            ILDAPManager ldapManager = ModuleContext.Instance.LDAPManager;
            ldapManager.SetLocalContact(contact);
            // The Contact setter swaps in a new empty contact and notifies every field, which
            // resets the form. From here on the contact field refers to the new contact.
            Contact = new ContactInfo();
            // IsCustom is therefore set on the new empty contact, not on the returned
            // addedContact.
            contact.IsCustom = true;
            LogManager.Debug("AddContactViewModel::addLocalContact exit.");
            return addedContact;
        }
                
        #endregion
    }
}
