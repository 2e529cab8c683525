/*
 * Keeps the contact lists that the UI binds to and fills them from LDAP directory searches, while
 * laying XMPP presence on top of them. GetInstance hands out one shared instance, and the
 * constructor subscribes it to network, LDAP-bind, XMPP and smart-pairing events. Each presence
 * event goes into a status table keyed by full JID, and the same status is written onto matching
 * contacts and their devices in the local, frequent, group-child and search-result lists. Any list
 * rebuilt from the manager later goes through MapContactStatus, which reapplies that table. UI
 * searches report through ResultChanged and QueryFinished handlers: these replace Contacts, then
 * reload the local and frequent lists from the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using RealPresenceDesktop.View;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ViewModel.PPCIP;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// The LDAP view model. LDAPViewModel will call both LDAPManager and XMPPManager.
    /// </summary>
    internal class LDAPViewModel : ViewModelBase
    {
        #region singleton
        /// <summary>
        /// Stays null until the first GetInstance call creates the shared instance.
        /// </summary>
        private static LDAPViewModel _instance = null;
        /// <summary>
        /// Creates the instance on the first call and returns that same one afterwards. The
        /// constructor is public and subscribes to manager events, so every instance built some
        /// other way adds its own set of handlers.
        /// </summary>
        public static LDAPViewModel GetInstance()
        {
            if (_instance == null)
                _instance = new LDAPViewModel();
            return _instance;
        }
        #endregion

        #region Variables
        /// <summary>
        /// The objet that implement LDAP protocol.
        /// </summary>
        private ILDAPManager ldapManager = ModuleContext.Instance.LDAPManager;
        /// <summary>
        /// query used for in ViewModel. Used to update contact info.
        /// </summary>
        private ILDAPQuery query = null;
        /// <summary>
        /// To query via UI. Search box and QueryingGUI.
        /// </summary>
        private ILDAPQuery queryViaUI = null;
        /// <summary>
        /// The objet that implement XMPP protocol.
        /// </summary>
        private IXMPPManager xmppManager = ModuleContext.Instance.XMPPManager;

        /// <summary>
        /// Source of the room device connect and disconnect events that make every listed contact
        /// re-raise IsChatable.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();
        #endregion

        #region Public Member Variables
        /// <summary>
        /// Occurs when query finished.
        /// </summary>
        public event EventHandler QueryFinished;
        /// <summary>
        /// Occurs when query child groups finished.
        /// </summary>
        public event EventHandler QueryByGroupChildGroupsReceived;
        /// <summary>
        /// Occurs when query child contacts finished.
        /// </summary>
        public event EventHandler QureyByGroupChildUsersReceived;
        /// <summary>
        /// Occurs when update contact info finished.
        /// </summary>
        public event EventHandler UpdateContactInfoFinished;
        #endregion

        #region Membert Variables
        /// <summary>
        /// True from the start of a UI or group query until its finish handler runs. It is also
        /// cleared by CancelQuery and by a bind communication-failure prompt.
        /// </summary>
        private bool isLdapQuerying = false;
        /// <summary>
        /// Starts true. The shown code changes it only through the IsFrequentNeedExpand property.
        /// </summary>
        private bool isFrequentNeedExpand = true;
        private bool hasSearchingText = false;

        /// <summary>
        /// Result of the latest UI search. Each new result replaces the whole collection instead of
        /// editing it, so bindings see the change through the Contacts property notification.
        /// </summary>
        private ObservableCollection<ContactInfo> contacts = new ObservableCollection<ContactInfo>();
        /// <summary>
        /// Rebuilt from contacts on every read of ContactsWithoutCustomContact, so this field only
        /// holds the most recent snapshot.
        /// </summary>
        private ObservableCollection<ContactInfo> contactsWithoutCustomContact = new ObservableCollection<ContactInfo>();
        private ObservableCollection<ContactInfo> localFreqContacts = new ObservableCollection<ContactInfo>();
        /// <summary>
        /// Either the full list read from the manager or a filtered subset produced by
        /// FilterLocalContacts.
        /// </summary>
        private ObservableCollection<ContactInfo> localContacts = new ObservableCollection<ContactInfo>();
        private ObservableCollection<ContactInfo> localContactsWithoutCustomContact = new ObservableCollection<ContactInfo>();
        /// <summary>
        /// Unfiltered local contacts from the last read of the manager. FilterLocalContacts always
        /// filters from here, so typing a shorter filter widens the list again instead of searching
        /// an already narrowed one.
        /// </summary>
        private ObservableCollection<ContactInfo> localContactsInDb = new ObservableCollection<ContactInfo>();
        /// <summary>
        /// Browse results of the current group query. DoQueryByGroup replaces this list, and each
        /// batch of child groups re-sorts it into a new list.
        /// </summary>
        private List<DirectoryGroup> childGroups = new List<DirectoryGroup>();
        /// <summary>
        /// Contacts found under the current group. DoQueryByGroup starts a fresh collection, and
        /// its finish handler appends sorted contacts to it.
        /// </summary>
        private ObservableCollection<ContactInfo> childContacts = new ObservableCollection<ContactInfo>();
        /// <summary>
        /// Presence table keyed by lowercased full JID as received, resource part included, such as
        /// "bob@host/pc". Status events store their BuddyStatus, and buddy-loaded events store
        /// ContactStatus.Offline. MapContactStatus reads it back.
        /// </summary>
        private Hashtable contactStatusTable = new Hashtable();

        private Visibility addLocalContactBtnVisibility = Visibility.Visible;

        /// <summary>
        /// Hidden until a search returns nothing or the LDAP bind fails with a communication error.
        /// Each new query hides it again.
        /// </summary>
        private Visibility _promptionVisibility = Visibility.Hidden;
        private string _promption;
        /// <summary>
        /// Contact chosen for a call. UpdateContactInfo sets it, and when the JID query finishes it
        /// is replaced by the contact the manager finds for the same JID.
        /// </summary>
        private ContactInfo toCallContact = null;
        #endregion

        #region Get and Set
        /// <summary>
        /// Gets or sets a value indicating whether this instance is LDAP querying.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is LDAP querying; otherwise, <c>false</c>.
        /// </value>
        public bool IsLdapQuerying
        {
            get
            {
                return isLdapQuerying;
            }
            set
            {
                isLdapQuerying = value;
                // Raises the notification on every set, even when the value is unchanged, unlike
                // the other setters here.
                OnPropertyChanged("IsLdapQuerying");
            }
        }

        public bool IsFrequentNeedExpand
        {
            get
            {
                return isFrequentNeedExpand;
            }
            set
            {
                isFrequentNeedExpand = value;
                OnPropertyChanged("IsFrequentNeedExpand");
            }
        }

        public bool HasSearchingText
        {
            get
            {
                return hasSearchingText;
            }
            set
            {
                // Notifies only on an actual change, so setting the same value again is silent.
                if (hasSearchingText != value)
                {
                    hasSearchingText = value;
                    OnPropertyChanged("HasSearchingText");
                }
            }
        }

        public Visibility AddLocalContactBtnVisibility
        {
            get
            {
                return addLocalContactBtnVisibility;
            }
            set
            {
                if (addLocalContactBtnVisibility != value)
                {
                    addLocalContactBtnVisibility = value;
                    OnPropertyChanged("AddLocalContactBtnVisibility");
                }
            }
        }

        /// <summary>
        /// Gets or sets the contacts.
        /// </summary>
        /// <value>The contacts.</value>
        public ObservableCollection<ContactInfo> Contacts
        {
            get
            {
                return contacts;
            }
            set
            {
                // Compares by reference, so assigning a new collection with the same items still
                // notifies.
                if (contacts != value)
                {
                    contacts = value;
                    OnPropertyChanged("Contacts");
                    // Also notifies the derived list, since ContactsWithoutCustomContact is
                    // computed from contacts each time it is read.
                    OnPropertyChanged("ContactsWithoutCustomContact");
                }
            }
        }

        public ObservableCollection<ContactInfo> ContactsWithoutCustomContact
        {
            get
            {
                // A new collection is built on each read. A binding therefore sees later changes
                // to the membership of contacts only after it reads the property again.
                contactsWithoutCustomContact = new ObservableCollection<ContactInfo>();
                if (contacts != null)
                {
                    foreach (ContactInfo info in contacts)
                    {
                        // Keeps contacts that are not custom and have a usable JID. A JID of "" or
                        // of only spaces is dropped, and so is one that trims to the text
                        // "(null)", such as " (null) ".
                        if (!info.IsCustom && !string.IsNullOrEmpty(info.LDAPXmppJid.Trim()) && !"(null)".Equals(info.LDAPXmppJid.Trim()))
                        {
                            contactsWithoutCustomContact.Add(info);
                        }
                    }
                }
                return contactsWithoutCustomContact;
            }
        }

        /// <summary>
        /// Gets or sets the frequent contacts.
        /// </summary>
        /// <value>The frequent contacts.</value>
        public ObservableCollection<ContactInfo> LocalFrequentContacts
        {
            get
            {
                return localFreqContacts;
            }
            set
            {
                if (localFreqContacts != value)
                {
                    localFreqContacts = value;
                    OnPropertyChanged("LocalFrequentContacts");
                }
            }
        }

        /// <summary>
        /// Gets or sets the local contacts.
        /// </summary>
        /// <value>The local contacts.</value>
        public ObservableCollection<ContactInfo> LocalContacts
        {
            get
            {
                return localContacts;
            }
            set
            {
                if (localContacts != value)
                {
                    localContacts = value;
                    OnPropertyChanged("LocalContacts");
                    // Also notifies LocalContactsWithoutCustomContact because that list is rebuilt
                    // from localContacts on each read.
                    OnPropertyChanged("LocalContactsWithoutCustomContact");
                }
            }
        }

        public ObservableCollection<ContactInfo> LocalContactsWithoutCustomContact
        {
            get
            {
                // Same rebuild-on-read filter as ContactsWithoutCustomContact, applied to the
                // local contacts, which may be filtered.
                localContactsWithoutCustomContact = new ObservableCollection<ContactInfo>();
                if (localContacts != null)
                {
                    foreach (ContactInfo info in localContacts)
                    {
                        if (!info.IsCustom && !string.IsNullOrEmpty(info.LDAPXmppJid.Trim()) && !"(null)".Equals(info.LDAPXmppJid.Trim()))
                        {
                            localContactsWithoutCustomContact.Add(info);
                        }
                    }
                }
                return localContactsWithoutCustomContact;
            }
        }

        /// <summary>
        /// Gets the child groups.
        /// </summary>
        /// <value>The child groups.</value>
        public List<DirectoryGroup> ChildGroups
        {
            get
            {
                return childGroups;
            }
        }

        /// <summary>
        /// Gets the child contacts.
        /// </summary>
        /// <value>The child contacts.</value>
        public ObservableCollection<ContactInfo> ChildContacts
        {
            get
            {
                return childContacts;
            }
        }

        public Visibility PromptionVisibility
        {
            get
            {
                return _promptionVisibility;
            }
            set
            {
                if (_promptionVisibility != value)
                {
                    _promptionVisibility = value;
                    OnPropertyChanged("PromptionVisibility");
                }
            }
        }

        public string Promption
        {
            get
            {
                return _promption;
            }
            set
            {
                if (_promption != value)
                {
                    _promption = value;
                    OnPropertyChanged("Promption");
                }
            }
        }

        /// <summary>
        /// Gets the default group.
        /// </summary>
        /// <value>The default group.</value>
        public string DefaultGroup
        {
            get
            {
                // Read from the LDAP manager on every access, with no change notification from
                // this class.
                return ldapManager.DefaultGroup;
            }
        }

        public ContactInfo ToCallContact
        {
            get
            {
                // Null until UpdateContactInfo runs.
                return toCallContact;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LDAPViewModel"/> class.
        /// Finish all event registar.
        /// </summary>
        public LDAPViewModel()
        {
            // Subscriptions made here last for the life of the instance. The constructor removes
            // none of them, so each event source keeps a reference to this object.
            ModuleContext.Instance.NetworkMonitor.NetworkStatusChanged += new EventHandler(onNetworkConnectionStatusChanged);
            ldapManager.LdapUserChanged += new EventHandler(OnLdapUserChanged);
            xmppManager.XMPPBuddyAdded += new EventHandler<XMPPBuddyAddedEventArgs>(xmppManager_XMPPBuddyAdded);
            xmppManager.XMPPBuddyDeleted += new EventHandler<XMPPBuddyDeletedEventArgs>(xmppManager_XMPPBuddyDeleted);
            xmppManager.XMPPBuddyListReady += new EventHandler<XMPPBuddyListReadyEventArgs>(xmppManager_XMPPBuddyListReady);
            xmppManager.XMPPBuddyLoaded += new EventHandler<XMPPBuddyLoadedEventArgs>(xmppManager_XMPPBuddyLoaded);
            xmppManager.XMPPBuddyStatusChanged += new EventHandler<XMPPBuddyStatusChangedEventArgs>(xmppManager_XMPPBuddyStatusChanged);
            xmppManager.XMPPConnectStatusChanged += new EventHandler<XMPPConnectStatusChangedEventArgs>(xmppManager_XMPPConnectStatusChanged);
            smartPairingUIMgr.RoomDeviceConnected += new EventHandler(smartPairingUIMgr_RoomDeviceConnected);
            smartPairingUIMgr.RoomDeviceDisconnected += new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);
            // This handler stays subscribed permanently. UpdateContactInfo adds a second, one-shot
            // handler to the same event on the LDAP manager.
            ModuleContext.Instance.LDAPManager.LDAPBindStatusChanged += new EventHandler<LDAPBindStatusChangeEventArgs>(OnLDAPBindStatusChange);
        }

        /// <summary>
        /// Makes every contact in the frequent, local and search-result lists re-raise IsChatable
        /// so bindings read it again. Group child contacts are not refreshed.
        /// </summary>
        void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            if (LocalFrequentContacts != null)
            {
                foreach (ContactInfo ci in LocalFrequentContacts)
                {
                    ci.ManualTriggerPropertyChanged("IsChatable");
                }
            }
            if (LocalContacts != null)
            {
                foreach (ContactInfo ci in LocalContacts)
                {
                    ci.ManualTriggerPropertyChanged("IsChatable");
                }
            }
            if (Contacts != null)
            {
                foreach (ContactInfo ci in Contacts)
                {
                    ci.ManualTriggerPropertyChanged("IsChatable");
                }
            }
        }

        /// <summary>
        /// Same refresh as the disconnect handler. Both events only make the bindings re-read
        /// IsChatable.
        /// </summary>
        void smartPairingUIMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            if (LocalFrequentContacts != null)
            {
                foreach (ContactInfo ci in LocalFrequentContacts)
                {
                    ci.ManualTriggerPropertyChanged("IsChatable");
                }
            }
            if (LocalContacts != null)
            {
                foreach (ContactInfo ci in LocalContacts)
                {
                    ci.ManualTriggerPropertyChanged("IsChatable");
                }
            }
            if (Contacts != null)
            {
                foreach (ContactInfo ci in Contacts)
                {
                    ci.ManualTriggerPropertyChanged("IsChatable");
                }
            }
        }

        private void onNetworkConnectionStatusChanged(object sender, EventArgs e)
        {
            if ("0.0.0.0".Equals(NetworkUtil.GetIPAddress()))
            {
                contactStatusTable.Clear();
                ContactInfo ci;
                DeviceInfo dInfo;
                if (localContacts != null)
                {
                    foreach (ContactInfo lci in localContacts)
                    {
                        ci = lci;
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.UnKnown;
                        }
                    }
                }

                if (localFreqContacts != null)
                {
                    foreach (ContactInfo lci in localFreqContacts)
                    {
                        ci = lci;
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.UnKnown;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On XMPP disconnect, the presence table and the local and frequent lists are reset in the
        /// same way as for a lost network address. A connect event changes nothing here.
        /// </summary>
        private void xmppManager_XMPPConnectStatusChanged(object sender, XMPPConnectStatusChangedEventArgs e)
        {
            if (!e.Connected)
            {
                contactStatusTable.Clear();
                ContactInfo ci;
                DeviceInfo dInfo;
                if (localContacts != null)
                {
                    foreach (ContactInfo lci in localContacts)
                    {
                        ci = lci;
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.UnKnown;
                        }
                    }
                }

                if (localFreqContacts != null)
                {
                    foreach (ContactInfo lci in localFreqContacts)
                    {
                        ci = lci;
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.UnKnown;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles one presence update for a full JID. It records the status in the table, updates
        /// the matching device and the overall status of the first matching contact in each list,
        /// and starts an LDAP query by bare JID when the user has no device to show it on.
        /// </summary>
        private void xmppManager_XMPPBuddyStatusChanged(object sender, XMPPBuddyStatusChangedEventArgs e)
        {
            // Lowercased so table keys and every contact comparison below ignore case.
            string jid = e.JID.ToLower();
            // The jid is expected to contain "/". With "user@host/pc", resourceName is "pc" and
            // bareJid is "user@host". If there is no "/", resourceName is "" and bareJid is the
            // whole jid.
            string resourceName = jid.Contains("/") ? jid.Substring(jid.IndexOf("/") + 1, jid.Length - jid.IndexOf("/") - 1) : "";
            string bareJid = jid.Contains("/") ? jid.Substring(0, jid.IndexOf("/")) : jid;
            string nickName = e.NickName;
            BuddyStatus status = e.Status;
            // Insert or overwrite by full JID. Each resource of a user keeps its own entry, so
            // "bob@host/pc" and "bob@host/phone" are tracked separately.
            if (contactStatusTable.Contains(jid))
            {
                contactStatusTable[jid] = status;
            }
            else
            {
                contactStatusTable.Add(jid, status);
            }
            bool existBuddyInContacts = false;
            ContactInfo ci;
            bool isNeedToHide;
            DeviceInfo dInfo;
            #region Local contacts
            if (LocalContacts != null)
            {
                foreach (ContactInfo lci in LocalContacts)
                {
                    ci = lci;
                    // Matches when the event JID contains the contact's JID. For example, contact
                    // "bob@host" matches event "bob@host/pc". Contacts with empty or blank JIDs
                    // are skipped, and the break stops at the first match in the list.
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()))
                    {
                        existBuddyInContacts = true;
                        // Stays true only when none of this contact's devices has the event's
                        // resource name.
                        isNeedToHide = true;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            // The device whose resource name matches after trimming and
                            // lowercasing gets the new status. Other devices still at Unknown
                            // become Offline, so a user who is present somewhere shows the other
                            // devices as Offline.
                            if (dInfo.ResourceName.Trim().ToLower().Equals(resourceName.Trim().ToLower()))
                            {
                                isNeedToHide = false;
                                dInfo.Status = (ContactStatus)status;
                            }
                            else
                            {
                                if (dInfo.Status == ContactStatus.UnKnown)
                                    dInfo.Status = ContactStatus.Offline;
                            }
                        }
                        // A presence update for a resource this contact has no device for starts a
                        // JID query. The query stores its result locally, and when it finishes,
                        // local contacts are reloaded through queryByJID_QueryFinished.
                        if (isNeedToHide)
                        {
                            //Query buddy avatar and alias information.
                            query = ldapManager.CreateLDAPQuery(bareJid);
                            // Removing the handler before adding it leaves exactly one
                            // subscription, even if the manager returns a query object that was
                            // already subscribed.
                            query.QueryFinished -= queryByJID_QueryFinished;
                            query.QueryFinished += queryByJID_QueryFinished;
                            query.IsQueryByJID = true;
                            query.NeedSetResultToLocal = true;
                            // Called for its rebind side effect. The result is ignored, and the
                            // query is sent either way.
                            CheckLdapBinded();
                            ldapManager.InvokeLDAPQuery(query);
                        }
                        // The contact status is recomputed as the highest device status in enum
                        // order, starting from Unknown. A contact with no devices stays Unknown.
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            if (dInfo.Status > ci.Status)
                                ci.Status = dInfo.Status;
                        }
                        break;
                    }
                }
            }
            // A user with no local contact gets a lookup by bare JID, such as "bob@host" for
            // "bob@host/pc". The shared query field is overwritten, so it refers only to the most
            // recent query.
            if (!existBuddyInContacts)
            {
                query = ldapManager.CreateLDAPQuery(bareJid);
                LogManager.Debug("********-----------*********** query by jid temp log **********-----------**********:"+bareJid);
                query.QueryFinished -= queryByJID_QueryFinished;
                query.QueryFinished += queryByJID_QueryFinished;
                query.IsQueryByJID = true;
                query.NeedSetResultToLocal = true;
                CheckLdapBinded();
                ldapManager.InvokeLDAPQuery(query);
            }
            #endregion
            #region local frequent contacts
            // Frequent contacts get the same per-device update and status recompute, but never
            // trigger a query.
            if (LocalFrequentContacts != null)
            {
                foreach (ContactInfo lci in LocalFrequentContacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()))
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            if (dInfo.ResourceName.Trim().ToLower().Equals(resourceName.Trim().ToLower()))
                            {
                                dInfo.Status = (ContactStatus)status;
                            }
                            else
                            {
                                if (dInfo.Status == ContactStatus.UnKnown)
                                    dInfo.Status = ContactStatus.Offline;
                            }
                        }
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            if (dInfo.Status > ci.Status)
                                ci.Status = dInfo.Status;
                        }
                        break;
                    }
                }
            }
            #endregion
            // Group browse results get the same update, so a group view being shown reflects
            // presence as it arrives.
            if (ChildContacts != null)
            {
                foreach (ContactInfo lci in ChildContacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()))
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            if (dInfo.ResourceName.Trim().ToLower().Equals(resourceName.Trim().ToLower()))
                            {
                                dInfo.Status = (ContactStatus)status;
                            }
                            else
                            {
                                if (dInfo.Status == ContactStatus.UnKnown)
                                    dInfo.Status = ContactStatus.Offline;
                            }
                        }
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            if (dInfo.Status > ci.Status)
                                ci.Status = dInfo.Status;
                        }
                        break;
                    }
                }
            }
            // Search results get the same update. This is the last list the handler touches.
            if (Contacts != null)
            {
                foreach (ContactInfo lci in Contacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()))
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            if (dInfo.ResourceName.Trim().ToLower().Equals(resourceName.Trim().ToLower()))
                            {
                                dInfo.Status = (ContactStatus)status;
                            }
                            else
                            {
                                if (dInfo.Status == ContactStatus.UnKnown)
                                    dInfo.Status = ContactStatus.Offline;
                            }
                        }
                        ci.Status = ContactStatus.UnKnown;
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            if (dInfo.Status > ci.Status)
                                ci.Status = dInfo.Status;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Records a newly loaded roster buddy as Offline, overwriting any status already stored
        /// under that exact JID key.
        /// </summary>
        private void xmppManager_XMPPBuddyLoaded(object sender, XMPPBuddyLoadedEventArgs e)
        {
            string jid = e.JID.ToLower();
            string nickName = e.NickName;
            if (contactStatusTable.Contains(jid))
            {
                contactStatusTable[jid] = ContactStatus.Offline;
            }
            else
            {
                contactStatusTable.Add(jid, ContactStatus.Offline);
            }
            bool existBuddyInContacts = false;
            ContactInfo ci;
            DeviceInfo dInfo;
            #region Local Contacts
            if (LocalContacts != null)
            {
                foreach (ContactInfo lci in LocalContacts)
                {
                    ci = lci;
                    // Only a contact whose status sorts below Offline is moved to Offline,
                    // together with all its devices. A contact that already shows a higher status
                    // keeps it.
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()) && ci.Status < ContactStatus.Offline)
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.Offline;
                        }
                        ci.Status = ContactStatus.Offline;
                        existBuddyInContacts = true;
                        break;
                    }
                }
            }
            // With no local match, the lookup uses the lowercased JID as received. Unlike the
            // status handler, the resource part is not removed first.
            if (!existBuddyInContacts)
            {
                query = ldapManager.CreateLDAPQuery(jid);
                LogManager.Debug("********-----------*********** query by jid temp log **********-----------**********:"+jid);
                query.QueryFinished -= queryByJID_QueryFinished;
                query.QueryFinished += queryByJID_QueryFinished;
                query.IsQueryByJID = true;
                query.NeedSetResultToLocal = true;
                CheckLdapBinded();
                ldapManager.InvokeLDAPQuery(query);
            }
            #endregion
            #region Local frequent contacts
            if (LocalFrequentContacts != null)
            {
                foreach (ContactInfo lci in LocalFrequentContacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()) && ci.Status < ContactStatus.Offline)
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.Offline;
                        }
                        ci.Status = ContactStatus.Offline;
                        break;
                    }
                }
            }
            #endregion
            #region Contacts in all contacts page
            // Search results get the same Offline raise. Group child contacts are not updated by
            // this handler.
            if (Contacts != null)
            {
                foreach (ContactInfo lci in Contacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()) && ci.Status < ContactStatus.Offline)
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.Offline;
                        }
                        ci.Status = ContactStatus.Offline;
                        break;
                    }
                }
            }
            #endregion
        }

        private void xmppManager_XMPPBuddyListReady(object sender, XMPPBuddyListReadyEventArgs e)
        {

        }

        /// <summary>
        /// Clears a deleted buddy from view and from the caches. The first matching contact in the
        /// local, frequent and search-result lists is reset, with its devices, to Unknown. The
        /// event JID is used as given, without lowercasing, while each contact JID is lowercased
        /// before the substring test.
        /// </summary>
        private void xmppManager_XMPPBuddyDeleted(object sender, XMPPBuddyDeletedEventArgs e)
        {
            string jid = e.BuddyJID;
            ContactInfo ci;
            DeviceInfo dInfo;
            #region hide this buddy if it is in the LocalContacts attribute
            if (LocalContacts != null)
            {
                foreach (ContactInfo lci in LocalContacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()))
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.UnKnown;
                        }
                        ci.Status = ContactStatus.UnKnown;
                        break;
                    }
                }
            }
            #endregion
            #region hide this buddy if it is in the FrequentContacts
            if (LocalFrequentContacts != null)
            {
                foreach (ContactInfo lci in LocalFrequentContacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()))
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.UnKnown;
                        }
                        ci.Status = ContactStatus.UnKnown;
                        break;
                    }
                }
            }
            #endregion
            #region hide this buddy if it is in the all contacts page
            if (Contacts != null)
            {
                foreach (ContactInfo lci in Contacts)
                {
                    ci = lci;
                    if (!string.IsNullOrEmpty(ci.LDAPXmppJid.Trim().ToLower()) && jid.Contains(ci.LDAPXmppJid.ToLower()))
                    {
                        foreach (DeviceInfo di in ci.Devices)
                        {
                            dInfo = di;
                            dInfo.Status = ContactStatus.UnKnown;
                        }
                        ci.Status = ContactStatus.UnKnown;
                        break;
                    }
                }
            }
            #endregion
            #region remove this buddy from LdapObserveEventCache
            // The roster key is a prefix, so entries for any resource suffix of this buddy are
            // removed. The buddy-loaded key is removed only on an exact match.
            string rosterPresenceKey = "XMPPRosterPresenceEvent_" + jid;
            string buddyLoadedKey = "XMPPBuddyLoadedEvent_" + jid;
            //remove item in LdapObserveEventCache
            List<string> keyList = new List<string>();
            // Keys are first collected into a separate list because standard .NET collections
            // reject removal while their keys are being enumerated.
            foreach (string key in xmppManager.LdapObserveEventCache.Keys)
            {
                if (key.StartsWith(rosterPresenceKey))
                {
                    keyList.Add(key);
                }
            }
            foreach (string key in keyList)
            {
                xmppManager.LdapObserveEventCache.Remove(key);
            }
            if (xmppManager.LdapObserveEventCache.Contains(buddyLoadedKey))
            {
                xmppManager.LdapObserveEventCache.Remove(buddyLoadedKey);
            }
            #endregion
            #region remove this buddy from contactStatusTable
            // Removes every presence entry whose key contains the buddy JID, ignoring case. This
            // covers all its resources, such as "bob@host/pc" and "bob@host/phone". The same
            // two-pass collect-then-remove pattern is used.
            List<string> removeList = new List<string>();
            string key2;
            foreach (Object key in contactStatusTable.Keys)
            {
                key2 = (string)key;
                if (key2.ToLower().Contains(jid.ToLower())) removeList.Add(key2);
            }
            foreach (string k in removeList)
            {
                key2 = k;
                contactStatusTable.Remove(key2);
            }
            #endregion
        }

        private void xmppManager_XMPPBuddyAdded(object sender, XMPPBuddyAddedEventArgs e)
        {
        }
        #endregion
        #region Special Query Mothod
        /// <summary>
        /// Checks the LDAP binded status. If binded status is Fail, select the first server and re-bind.
        /// </summary>
        /// <returns>true is binded status is OK now; otherwise false</returns>
        public bool CheckLdapBinded()
        {
            // A CommunicationFail bind result is treated as a failed bind. A rebind is only tried
            // while the server connection is up, and true is returned before the bind result is
            // known.
            if (ldapManager.BindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeCommunicationFail)
            {
                if(ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status 
                    == ServerConnectionStatus.Connected)
                {
                    ldapManager.BindLDAPServer();
                    LogManager.Debug("Rebinded to ldap server");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (ldapManager.BindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Queries in DB.
        /// This method maybe called when password is wrong but pattern is empty.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        public void QueryInDB(string pattern)
        {
            // Searches the local cache synchronously and calls the finish handler directly, with
            // no subscription. By the time this returns, Contacts and the local and frequent lists
            // have been rebuilt and QueryFinished has been raised.
            LogManager.DebugMethodEnter();

            // Replaces the UI query, so a later CancelQuery acts on this cache search object.
            queryViaUI = ldapManager.CreateLDAPQuery(pattern);
            IsLdapQuerying = true;
            PromptionVisibility = Visibility.Hidden;

            queryViaUI.SearchInCache();
            query_QueryFinished(queryViaUI, new EventArgs());

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Does the query. This method must be called to start query.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        public void DoQuery(string pattern)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug("LDAPViewModel::DoQuery query pattern is :" + pattern);

            // Each call creates a new UI query and stores it, so CancelQuery always targets the
            // most recent search.
            queryViaUI = ldapManager.CreateLDAPQuery(pattern);
            // Removing each handler before adding it keeps a single subscription per handler on
            // this query object.
            queryViaUI.ResultChanged -= query_ResultChanged;
            queryViaUI.ResultChanged += query_ResultChanged;
            queryViaUI.QueryFinished -= query_QueryFinished;
            queryViaUI.QueryFinished += query_QueryFinished;
            // Set before the query starts: a query that ends at once has run its finish handler
            // by the time InvokeLDAPQuery returns.
            IsLdapQuerying = true;
            PromptionVisibility = Visibility.Hidden;
            ldapManager.InvokeLDAPQuery(queryViaUI);

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Cancels the query. When value in Search Box change, this method must be called to cancel current query.
        /// </summary>
        public void CancelQuery()
        {
            // Does nothing unless a query is running and one exists. The flag is cleared before
            // cancelling, and detaching both handlers stops late results from the cancelled query
            // from replacing Contacts.
            if (IsLdapQuerying && queryViaUI != null)
            {
                IsLdapQuerying = false;
                ldapManager.CancelLDAPQuery(queryViaUI);
                // fix query issue when clicking too fast.
                queryViaUI.ResultChanged -= query_ResultChanged;
                queryViaUI.QueryFinished -= query_QueryFinished;
            }
        }

        /// <summary>
        /// Does the query by group.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        public void DoQueryByGroup(string pattern)
        {
            LogManager.DebugMethodEnter();
            LogManager.Debug("LDAPViewModel::DoQueryByGroup query pattern is :" + pattern);

            // New lists are created for each group query, without any property notification.
            // Callers learn of new data through the two group events and should read ChildGroups
            // and ChildContacts again after those events.
            childGroups = new List<DirectoryGroup>();
            childContacts = new ObservableCollection<ContactInfo>();
            query = ldapManager.CreateLDAPQuery(pattern);
            query.IsQueryByGroupID = true;
            // Removing a new delegate works because delegate equality compares target and method,
            // so this still leaves one subscription per handler.
            query.QueryByGroupResultChanged -= new EventHandler<LDAPGroupSearchEventArgs>(query_QueryByGroupResultChanged);
            query.QueryByGroupResultChanged += new EventHandler<LDAPGroupSearchEventArgs>(query_QueryByGroupResultChanged);
            query.QueryByGroupQueryFinished -= new EventHandler<LDAPSearchEventArgs>(query_QueryByGroupQueryFinished);
            query.QueryByGroupQueryFinished += new EventHandler<LDAPSearchEventArgs>(query_QueryByGroupQueryFinished);
            IsLdapQuerying = true;
            PromptionVisibility = Visibility.Hidden;
            ldapManager.InvokeLDAPQuery(query);

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Occurs when query by group child group has been received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RealPresenceDesktop.ServiceEngine.LDAPGroupSearchEventArgs"/> instance containing the event data.</param>
        private void query_QueryByGroupResultChanged(object sender, LDAPGroupSearchEventArgs e)
        {
            // Each batch of child groups is appended, and the whole list is re-sorted by groupName
            // into a new List. The event is raised even when a batch brings no groups.
            if (e.Result.DirectoryGroup != null && e.Result.DirectoryGroup.Length > 0)
            {
                childGroups.AddRange(e.Result.DirectoryGroup);
                childGroups = (childGroups.OrderBy(o => o.groupName)).ToList();
            }
            if (QueryByGroupChildGroupsReceived != null)
            {
                QueryByGroupChildGroupsReceived(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when query by group query finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RealPresenceDesktop.ServiceEngine.LDAPSearchEventArgs"/> instance containing the event data.</param>
        private void query_QueryByGroupQueryFinished(object sender, LDAPSearchEventArgs e)
        {
            // Clears the busy flag first. Each DirectoryContact is resolved to a stored
            // ContactInfo, unresolved ones are dropped, and the rest are sorted by LDAPUserName
            // and appended.
            IsLdapQuerying = false;
            if (e.Result.DirectoryContact != null && e.Result.DirectoryContact.Length > 0)
            {
                List<ContactInfo> tmp = new List<ContactInfo>();
                ContactInfo ci;
                foreach (DirectoryContact dc in e.Result.DirectoryContact)
                {
                    ci = ldapManager.SearchContactByDirectoryContact(dc);
                    if (ci != null)
                    {
                        tmp.Add(ci);
                    }
                }
                tmp = (tmp.OrderBy(o => o.LDAPUserName)).ToList();
                foreach (ContactInfo contact in tmp)
                {
                    childContacts.Add(contact);
                }
            }
            // Presence is mapped over the whole child list, including contacts appended earlier,
            // and then listeners are told the users are ready, even when there were none.
            MapContactStatus(childContacts);
            if (QureyByGroupChildUsersReceived != null)
            {
                QureyByGroupChildUsersReceived(this, new EventArgs());
            }
        }

        /// <summary>
        /// Delegates to the LDAP manager, so callers outside this class resolve directory entries
        /// the same way group results do.
        /// </summary>
        public ContactInfo SearchContactByDirectoryContact(DirectoryContact dc)
        {
            return ldapManager.SearchContactByDirectoryContact(dc);
        }

        /// <summary>
        /// Occurs when LDAP search result changed.
        /// LDAP protocol says that result may fire many times.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void query_ResultChanged(object sender, EventArgs e)
        {
            LogManager.Debug("LDAPViewModel::query_ResultChanged enter.");
            // This local variable is the sending query. It shadows the query field, so the field
            // is left untouched.
            ILDAPQuery query = sender as ILDAPQuery;
            if (query == null)
            {
                LogManager.Error("LDAPViewModel::query_ResultChanged query is null.");
                return;
            }
            // Unsubscribes on the first call, so only the first interim result is shown. Any later
            // results reach Contacts only through the finish handler.
            query.ResultChanged -= query_ResultChanged;
            // Nulls are dropped and presence is mapped before Contacts is replaced in one
            // assignment, so bindings never see a half-built list.
            ObservableCollection<ContactInfo> o = new ObservableCollection<ContactInfo>();
            foreach (ContactInfo ci in query.Result)
            {
                if (ci != null)
                {
                    o.Add(ci);
                }
            }
            MapContactStatus(o);
            Contacts = o;
            LogManager.Debug("LDAPViewModel::query_ResultChanged exit.");
        }

        /// <summary>
        /// Occurs when LDAP query finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void query_QueryFinished(object sender, EventArgs e)
        {
            LogManager.Debug("LDAPViewModel::query_QueryFinished enter.");
            ILDAPQuery query = sender as ILDAPQuery;
            if (query == null)
            {
                LogManager.Error("LDAPViewModel::query_QueryFinished query is null.");
                return;
            }
            // Unsubscribing ensures a query runs this handler once. QueryInDB calls it directly
            // with nothing subscribed, which is harmless.
            query.QueryFinished -= query_QueryFinished;
            ObservableCollection<ContactInfo> o = new ObservableCollection<ContactInfo>();
            foreach (ContactInfo ci in query.Result)
            {
                if (ci != null)
                {
                    o.Add(ci);
                }
            }
            MapContactStatus(o);
            Contacts = o;
            IsLdapQuerying = false;
            // An empty result shows the no-result prompt, which DoQuery, QueryInDB and
            // DoQueryByGroup hide again when the next query starts.
            if (o.Count <= 0)
            {
                Promption = StringUtils.GetString("RPD_LDAP_SEARCHINGNORESULTPROMPTION");
                PromptionVisibility = Visibility.Visible;
            }
            // Raised with null event data after Contacts is set but before the local and frequent
            // lists are reloaded.
            if (QueryFinished != null)
                QueryFinished(this, null);
            o = new ObservableCollection<ContactInfo>();
            // Reloading local contacts also resets localContactsInDb to the same collection, so
            // any filter applied earlier is lost.
            foreach (ContactInfo ci in ldapManager.QueryLocalContacts())
            {
                o.Add(ci);
            }
            MapContactStatus(o);
            LocalContacts = o;
            localContactsInDb = o;
            o = new ObservableCollection<ContactInfo>();
            foreach (ContactInfo ci in ldapManager.QueryLocalFrequentContacts())
            {
                o.Add(ci);
            }
            MapContactStatus(o);
            LocalFrequentContacts = o;
            LogManager.Debug("LDAPViewModel::query_QueryFinished exit.");
        }

        /// <summary>
        /// A finished JID lookup only reloads local contacts. Frequent contacts and search results
        /// are left as they are.
        /// </summary>
        private void queryByJID_QueryFinished(object sender, EventArgs e)
        {

            LogManager.Debug("LDAPViewModel::queryByNickName_QueryFinished enter.");
            QueryLocalContacts();
            LogManager.Debug("LDAPViewModel::queryByNickName_QueryFinished exit.");
        }
        /// <summary>
        /// A change of LDAP user clears all recorded presence and reloads local contacts. The XMPP
        /// manager's event cache is triggered only while connected, and the frequent list is
        /// reloaded last.
        /// </summary>
        private void OnLdapUserChanged(object sender, EventArgs e)
        {
            if (contactStatusTable != null)
            {
                contactStatusTable.Clear();
            }

            QueryLocalContacts();
            if (this.xmppManager.IsConnected)
                this.TriggerLdapObserveEventCache();
            QueryLocalFrequentContacts();
        }
        #endregion
        #region Common Query Method
        /// <summary>
        /// Queries the local contacts.
        /// </summary>
        public void QueryLocalContacts()
        {
            // Rebuilds the local list from the manager and maps presence. Setting both fields to
            // the same collection clears any filter in effect.
            LogManager.Debug("LDAPViewModel::QueryLocalContacts enter.");
            ObservableCollection<ContactInfo> o = new ObservableCollection<ContactInfo>();
            foreach (ContactInfo ci in ldapManager.QueryLocalContacts())
            {
                o.Add(ci);
            }
            MapContactStatus(o);
            LocalContacts = o;
            localContactsInDb = o;
            LogManager.Debug("LDAPViewModel::QueryLocalContacts exit.");
        }

        public void TriggerLdapObserveEventCache()
        {
            // Forwards to the XMPP manager. If the manager is null, the call does nothing.
            if (xmppManager != null)
            {
                xmppManager.TriggerLdapObserveEventCache();
            }
        }

        /// <summary>
        /// Lays the presence table onto a list. Every table key containing a contact's lowercased
        /// JID is applied in turn, in the table's enumeration order. Contacts with blank JIDs are
        /// skipped.
        /// </summary>
        public void MapContactStatus(ObservableCollection<ContactInfo> contactsList)
        {
            if (contactsList != null)
            {
                string dbJid;
                DeviceInfo dInfo;
                foreach (ContactInfo ci in contactsList)
                {
                    dbJid = ci.LDAPXmppJid.ToLower();
                    foreach (string key in contactStatusTable.Keys) // key is online jid
                    {
                        if (!string.IsNullOrEmpty(dbJid.Trim().ToLower()) && key.ToLower().Contains(dbJid))
                        {
                            string resourceName = "";
                            // The resource is the text after the first "/". For example, the key
                            // "bob@host/pc" gives "pc", and "bob@host" gives "".
                            if (key.Contains("/"))
                                resourceName = key.Substring(key.IndexOf("/") + 1, key.Length - key.IndexOf("/") - 1);

                            // With a resource, the matching device takes the stored status and
                            // other Unknown devices become Offline. The contact status is then
                            // recomputed as its highest device status, as in the status handler.
                            if (!string.IsNullOrEmpty(resourceName))
                            {
                                //Jid online with resource
                                foreach (DeviceInfo di in ci.Devices)
                                {
                                    dInfo = di;
                                    if (dInfo.ResourceName.Trim().ToLower().Equals(resourceName.Trim().ToLower()))
                                    {
                                        dInfo.Status = (ContactStatus)contactStatusTable[key];
                                    }
                                    else
                                    {
                                        if (dInfo.Status == ContactStatus.UnKnown)
                                            dInfo.Status = ContactStatus.Offline;
                                    }
                                }
                                ci.Status = ContactStatus.UnKnown;
                                foreach (DeviceInfo di in ci.Devices)
                                {
                                    dInfo = di;
                                    if (dInfo.Status > ci.Status)
                                        ci.Status = dInfo.Status;
                                }
                            }
                            else
                            {
                                //Jid online without resource
                                if (ci.Status < (ContactStatus)contactStatusTable[key])
                                {
                                    ci.Status = (ContactStatus)contactStatusTable[key];
                                    foreach (DeviceInfo di in ci.Devices)
                                    {
                                        dInfo = di;
                                        if (dInfo.Status < ci.Status)
                                            dInfo.Status = ci.Status;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters the unfiltered DB list by LDAPUserName, ignoring case and matching substrings.
        /// An empty filter keeps every contact, because every string contains "". Presence is not
        /// remapped, so contacts keep the statuses they already have.
        /// </summary>
        public void FilterLocalContacts(string filter)
        {
            LogManager.Debug("LDAPViewModel::FilterLocalContacts enter.");
            ObservableCollection<ContactInfo> o = new ObservableCollection<ContactInfo>();
            var query = localContactsInDb.Where(contactInfo => contactInfo.LDAPUserName.ToLower().Contains(filter.ToLower()));
            foreach (ContactInfo ci in query)
            {
                o.Add(ci);
            }
            LocalContacts = o;
            LogManager.Debug("LDAPViewModel::FilterLocalContacts exit.");
        }

        /// <summary>
        /// Queries the local frequent contacts.
        /// </summary>
        public void QueryLocalFrequentContacts()
        {
            // Rebuilds the frequent list from the manager and reapplies recorded presence before
            // assigning it.
            LogManager.Debug("LDAPViewModel::QueryLocalFrequentContacts enter.");
            ObservableCollection<ContactInfo> o = new ObservableCollection<ContactInfo>();
            foreach (ContactInfo ci in ldapManager.QueryLocalFrequentContacts())
            {
                o.Add(ci);
            }
            MapContactStatus(o);
            LocalFrequentContacts = o;
            LogManager.Debug("LDAPViewModel::QueryLocalFrequentContacts exit.");
        }
        #endregion
        #region Change Presence
        /// <summary>
        /// Changes the presence.
        /// </summary>
        /// <param name="status">The status.</param>
        public void ChangePresence(string status)
        {
            // The text must name a BuddyStatus member with exact casing, or be a numeric string.
            // Otherwise Enum.Parse throws and no presence is sent.
            BuddyStatus newStatus = (BuddyStatus)Enum.Parse(typeof(BuddyStatus), status);
            xmppManager.ChangePresence(newStatus);
        }
        #endregion

        #region Increase DialCount
        /// <summary>
        /// Increases the local dial count.
        /// </summary>
        /// <param name="contact">The contact.</param>
        public void IncreaseLocalDialCount(ContactInfo contact)
        {
            LogManager.DebugMethodEnter();
            // The count is increased in the manager first, so the frequent list refresh that
            // follows reads the new count.
            ldapManager.IncreaseLocalDialCount(contact);
            // Reaches into the main window's dial pad view to refresh its frequent list. This
            // requires that window and its panels to exist.
            WPFWindow wpfwindow = ViewUtils.WPFWindow();
            DialPadView dpvMainView = wpfwindow.siderBar.MainPanel;
            dpvMainView.ldapView.updateLocalFrequentContacts();
            LogManager.DebugMethodExit();
        }
        #endregion

        #region Update Contact Info
        /// <summary>
        /// Updates the contact info.
        /// </summary>
        /// <param name="ci">The ci.</param>
        public void UpdateContactInfo(ContactInfo ci)
        {
            // Stores the contact for the query result and adds a one-shot bind-status handler. It
            // then tries a rebind if needed and looks up the contact by its JID. Callers wait for
            // UpdateContactInfoFinished, which is raised on success or on a bind failure.
            toCallContact = ci;
            // Removing the handler before adding it keeps a single copy when this is called
            // several times before a bind event arrives.
            ldapManager.LDAPBindStatusChanged -= new EventHandler<LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);
            ldapManager.LDAPBindStatusChanged += new EventHandler<LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);
            CheckLdapBinded();

            query = ldapManager.CreateLDAPQuery(ci.LDAPXmppJid);
            query.QueryFinished -= new EventHandler(QueryByJIDUpdateContactInfo_QueryFinished);
            query.QueryFinished += new EventHandler(QueryByJIDUpdateContactInfo_QueryFinished);
            // Unlike the presence-driven lookups, this query does not set NeedSetResultToLocal.
            query.IsQueryByJID = true;

            ldapManager.InvokeLDAPQuery(query);
        }

        private void ldapManager_LDAPBindStatusChanged(object sender, LDAPBindStatusChangeEventArgs e)
        {
            LogManager.DebugMethodEnter();
            // Only register-triggered bind failures abandon the update. The pending query is
            // removed, and the finished event, with null data, lets the waiting caller continue
            // without a refreshed contact. On success, the JID query is left to finish.
            if (e.TriggerByRegister)
            {
                if (e.ErrorCode == DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess)
                {
                }
                else
                {
                    LogManager.Debug("When update call address, ldapManager_LDAPBindStatusChanged, bind error code: " + e.ErrorCode);
                    ldapManager.RemoveCurrentLDAPQuery();
                    if (UpdateContactInfoFinished != null)
                        UpdateContactInfoFinished(this, null);
                }
            }
            ldapManager.LDAPBindStatusChanged -= new EventHandler<LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);// avoid loop until bind succeed
            LogManager.DebugMethodExit();
        }

        private void QueryByJIDUpdateContactInfo_QueryFinished(object sender, EventArgs e)
        {
            LogManager.DebugMethodEnter();
            // Replaces the contact with the one the manager holds for the same JID after the
            // query, then tells listeners that ToCallContact is ready.
            toCallContact = ldapManager.SearchContactByJID(toCallContact.LDAPXmppJid);
            if (UpdateContactInfoFinished != null)
                UpdateContactInfoFinished(this, null);

            LogManager.DebugMethodExit();
        }

        #endregion
        #region LDAP Bind Status
        /// <summary>
        /// Shows a prompt when binding to the LDAP server fails while the server connection is up.
        /// </summary>
        public void OnLDAPBindStatusChange(object sender, LDAPBindStatusChangeEventArgs e)
        {
            // Only a communication failure triggered by register, while the server connection is
            // up, shows the CANNOT_CONNECT_LDAP prompt. Other error codes are ignored. Clearing
            // IsLdapQuerying ends the busy state of any query that was waiting.
            if (e.TriggerByRegister && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected)
            {
                if (e.ErrorCode == DirectoryServiceErrorCode.directoryServiceErrorCodeCommunicationFail)
                {
                    Promption = StringUtils.GetString("CANNOT_CONNECT_LDAP");
                    PromptionVisibility = Visibility.Visible;
                    IsLdapQuerying = false;
                }
            }
        }
        #endregion
    }
}
