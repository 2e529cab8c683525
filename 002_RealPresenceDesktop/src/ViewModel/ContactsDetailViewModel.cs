/*
 * Backs a contact detail view for one LDAP ContactInfo. It passes the contact's fields through and
 * computes button visibility from CMA, XMPP, smart-pairing and local dial-count state. A clone
 * taken at construction serves as a snapshot that resumeContact rolls back to. A call is placed
 * either straight from a device's addresses, or after a bind check and an LDAP query by JID. When
 * that query finishes, the contact and the snapshot are refreshed with their presence statuses
 * kept, the call is placed, and UpdateCallAddressFinished is raised. The class also adds and
 * removes roster buddies and raises the local dial count, which refreshes the frequent-contacts
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Model.PlaceCallHelper;
using System.Collections.ObjectModel;
using RealPresenceDesktop.View;
using RealPresenceDesktop.ServiceEngine;
using ServerConnectionManage = RealPresenceDesktop.Model.ServerConnectionManage;

namespace RealPresenceDesktop.ViewModel
{
    class ContactsDetailViewModel : ViewModelBase
    {
        #region Events
        /// <summary>
        /// Raised when the MakeCallByLdapInfo flow ends, either from the query-finished handler or
        /// after a failed bind, with this as sender and null arguments.
        /// </summary>
        public event EventHandler UpdateCallAddressFinished;
        #endregion

        #region Members

        //View resources
        private ILDAPManager ldapManager = ModuleContext.Instance.LDAPManager;
        /// <summary>
        /// Both managers are read from ModuleContext once, when the view model is constructed.
        /// </summary>
        private IXMPPManager xmppManager = ModuleContext.Instance.XMPPManager;
        private RealPresenceDesktop.Model.LDAP.ContactInfo contact;
        /// <summary>
        /// A copy to roll back to, taken at construction and refreshed after each successful LDAP
        /// query by JID.
        /// </summary>
        private RealPresenceDesktop.Model.LDAP.ContactInfo oldContact;
        /// <summary>
        /// Holds the JID of the most recent AddBuddy request; it is only read through the
        /// AddBuddyRequestingJid property.
        /// </summary>
        private string addBuddyRequestingJid = string.Empty;
        private string m_strDeletePromption;
        private Visibility m_DeleteGridVisibility;
        /// <summary>
        /// The most recent query created by MakeCallByLdapInfo. Each call replaces it with a new
        /// query object.
        /// </summary>
        private RealPresenceDesktop.Model.LDAP.ILDAPQuery query = null;
        /// <summary>
        /// The device chosen for the pending call, kept across the asynchronous bind and query so
        /// the handlers can dial it later.
        /// </summary>
        private DeviceInfo toCallDevice = null;
        #endregion

        #region Constructors
        public ContactsDetailViewModel(RealPresenceDesktop.Model.LDAP.ContactInfo ci)
        {
            contact = ci;
            // A null contact is replaced with an empty one, so the pass-through getters never
            // dereference null.
            if (contact == null) 
                contact = new RealPresenceDesktop.Model.LDAP.ContactInfo();
            // The snapshot is cloned before subscribing, so it holds the contact as it was at
            // construction.
            oldContact = contact.Clone();
            contact.PropertyChanged += new PropertyChangedEventHandler(contact_PropertyChanged);

            m_DeleteGridVisibility = Visibility.Hidden;

        }

        #endregion

        #region Properties
        void contact_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The contact's change is re-raised under the same property name, so a binding to the
            // same-named pass-through property below re-reads it.
            OnPropertyChanged(e.PropertyName);
        }

        

        public string LDAPUserName
        {
            get
            {
                return contact.LDAPUserName;
            }
        }

        public ContactStatus Status
        {
            get
            {
                return contact.Status;
            }
        }

        public string LDAPTitle
        {
            get
            {
                return contact.LDAPTitle;
            }
        }

        public string LDAPLocation
        {
            get
            {
                return contact.LDAPLocation;
            }
        }
        public string LDAPPhoneNumber
        {
            get
            {
                return contact.LDAPPhoneNumber;
            }
        }
        public string LDAPEmail
        {
            get
            {
                return contact.LDAPEmail;
            }
        }
        public string LDAPDepartment
        {
            get
            {
                return contact.LDAPDepartment;
            }
        }
        public int LocalDialCount
        {
            get
            {
                // A negative count is treated as "not a local contact". The delete button and the
                // invitable check need it to be 0 or more, and the add-to-local button needs it to
                // be below 0.
                return contact.LocalDialCount;
            }
        }


        public bool IsDeleteContactButtonVisible
        {
            get
            {
                // Hidden while the organization directory button is checked. Otherwise it shows
                // for counts of 0 or more and hides for -1. This expects the main window and its
                // side bar to exist.
                if (ViewUtils.WPFWindow().siderBar.MainPanel.ldapView.organizationButton.IsChecked == true)
                    return false;
                return LocalDialCount >= 0;
            }
        }

        public bool IsCustom
        {
            get
            {
                return contact.IsCustom;
            }
            set
            {
                // The value is written straight into the contact and IsCustom is raised every
                // time, with no check for a change.
                contact.IsCustom = value;
                OnPropertyChanged("IsCustom");
            }
        }

        public bool IsFrequent
        {
            get
            {
                return contact.IsFrequent;
            }
        }

        public bool IsSelf
        {
            get
            {
                // This is true only while the CMA server is connected and the own JID matches the
                // contact's JID. The own JID is lowercased and cut at the first "/", so
                // "Alice@host/desk" becomes "alice@host", which matches a contact JID of
                // "ALICE@HOST".
                if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionManage.ServerConnectionStatus.Connected)
                {
                    string str = xmppManager.JID.ToLower();
                    if (str.Contains("/"))
                        str = str.Substring(0, str.IndexOf("/"));
                    if (xmppManager != null && str.Equals(contact.LDAPXmppJid.ToLower()))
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
                    return false;
                }
            }
        }

        public bool IsAddToLocalVisible
        {
            get
            {
                // Hidden for yourself and for contacts with no devices. Otherwise it shows only
                // when the contact is not yet local, i.e. the dial count is below 0.
                if (IsSelf || LDAPDevices.Count <= 0)
                    return false;
                else
                {
                    if (LocalDialCount < 0)
                        return true;
                    else
                        return false;
                }
            }
        }

        public bool IsSendMessageVisible
        {
            get
            {
                if (IsSelf)
                {
                    return false;
                }
                else
                {
                    // The checks run in order: XMPP disconnected, custom contact, a blank or
                    // literal "(null)" JID, and a connected paired room device. Any one of them
                    // hides the button.
                    if (!ModuleContext.Instance.XMPPManager.IsConnected)
                        return false;
                    else if (IsCustom)
                        return false;
                    else if (string.IsNullOrEmpty(contact.LDAPXmppJid.Trim()) || "(null)".Equals(contact.LDAPXmppJid.Trim()))
                        return false;
                    else if(ViewModel.PPCIP.SmartPairingUIManager.SharedInstance().SmartPairingManager.ConnectionStatus 
                        == RealPresenceDesktop.Model.SmartPairing.RoomDeviceConnectionStatus.Connected)
                        return false;
                    else
                        return true;
                }
            }
        }

        public bool IsInvitable
        {
            get
            {
                // Invitable only when IM is allowed, CMA is not disconnected, and the contact is
                // available, not custom, local and not yourself.
                if (!ModuleContext.Instance.XMPPManager.AllowIM)
                    return false;
                else if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionManage.ServerConnectionStatus.Disconnected)
                    return false;
                else
                    return contact.Status == ContactStatus.Available && !contact.IsCustom && contact.LocalDialCount >= 0 && !IsSelf;
            }
            set
            {
                // The assigned value is ignored. Setting the property only raises a notification
                // so bindings re-read the computed getter.
                OnPropertyChanged("IsInvitable");
            }
        }

        public ObservableCollection<DeviceInfo> LDAPDevices
        {
            get
            {
                return contact.LDAPDevices;
            }
        }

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

        public Visibility DeleteGridVisibility
        {
            get
            {
                return m_DeleteGridVisibility;
            }
            set
            {
                if (m_DeleteGridVisibility != value)
                {
                    m_DeleteGridVisibility = value;
                    OnPropertyChanged("DeleteGridVisibility");
                }
            }
        }

        public string AddBuddyRequestingJid
        {
            get { return addBuddyRequestingJid; }
            // A plain setter that raises no change notification.
            set { addBuddyRequestingJid = value; }
        }
        #endregion

        #region Public Methods

        public void resumeContact()
        {
            LogManager.Debug("ContactsDetailViewModel::resumeContact enter");
            // Rolls the live contact back to the snapshot. CopyStatus on the snapshot runs first,
            // so whatever it takes from the live contact is carried back by the Copy that follows.
            oldContact.CopyStatus(contact);
            contact.Copy(oldContact);
            LogManager.Debug("ContactsDetailViewModel::resumeContact exit");
        }

        public bool DeGenerationContact()
        {
            return ldapManager.DeGenerationContact(contact);
        }

        /// <summary>
        /// Remove buddy from Roster list
        /// </summary>
        public void RemoveBuddy(ContactInfo contact)
        {
            LogManager.DebugMethodEnter();
            if (xmppManager != null)
            {
                // The parameter shadows the field, so the buddy removed is the one passed in,
                // which need not be this view's contact.
                XMPPBuddy b = new XMPPBuddy();
                b.JID = contact.LDAPXmppJid;
                b.Name = contact.LDAPUserName;
                b.Status = BuddyStatus.UnKnown;
                xmppManager.DeleteBuddy(b);
                //remove the observer event bandle associated with the deleted buddy
                string eventName = "XMPPRosterPresenceEvent_" + contact.LDAPXmppJid;
                // Presence keys are matched by prefix, so every cached key that starts with this
                // JID's presence event name is removed. The loaded-event key is removed only on an
                // exact match.
                string eventLoaded = "XMPPBuddyLoadedEvent_" + contact.LDAPXmppJid;
                // The keys are gathered first and removed in a second loop, so the cache is not
                // changed while its Keys are being enumerated.
                List<string> ldapEventIDToBeRemove = new List<string>();
                foreach (string key in xmppManager.LdapObserveEventCache.Keys)
                {
                    if (key.StartsWith(eventName))
                    {
                        ldapEventIDToBeRemove.Add(key);
                    }
                }
                foreach (string key in ldapEventIDToBeRemove)
                {
                    xmppManager.LdapObserveEventCache.Remove(key);
                }
                if (xmppManager.LdapObserveEventCache.Contains(eventLoaded))
                {
                    xmppManager.LdapObserveEventCache.Remove(eventLoaded);
                }
            }
            LogManager.DebugMethodExit();
        }

        public bool CheckLdapBinded()
        {
            // Returns true only while CMA is connected and the last bind either succeeded or
            // failed with a communication error. In the communication-error case a rebind is
            // started but not waited for. Any other code, or CMA not connected, returns false.
            if (ldapManager.BindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeCommunicationFail && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                //rebind
                ldapManager.BindLDAPServer();
                LogManager.Debug("Rebinded to ldap server");
                return true;
            }
            else if (ldapManager.BindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                return true;
            }
            else
            {
                //ignore this time
                return false;
            }
        }

        //Directly get the address info and make a call
        public void MakeCallDirectly(DeviceInfo currDevice)
        {
            LogManager.DebugMethodEnter();
            if (currDevice != null)
            {
                // The device's addresses, the call type and recall flag from ViewUtils, and the
                // contact's name go to PlaceCall. The dial count is raised only after the call is
                // placed.
                AddressInfos dialResult = new AddressInfos(currDevice.E164Ext, currDevice.H323Alias, currDevice.H323URL, currDevice.SIPURI, currDevice.IPAddress);
                RealPresenceDesktop.XMLAPI.schema.CallType callType = ViewUtils.GetCallType();
                bool recall = ViewUtils.GetIfNeedRecall();
                ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, dialResult, contact.LDAPUserName, recall);
                IncreaseLocalDialCount();
            }
            else
            {
                // A null device places no call and only logs.
                LogManager.Error("After update contact info, device is not mapped!");
            }
            LogManager.DebugMethodExit();
        }
        //Bind and query to get device list,then make a call
        public void MakeCallByLdapInfo(DeviceInfo currDevice)
        {
            LogManager.DebugMethodEnter();
            // Kept for ldapManager_LDAPBindStatusChanged and QueryByJIDInMakeCall_QueryFinished,
            // which run later.
            toCallDevice = currDevice;
            // Removing the handler before adding it keeps repeated calls from attaching it twice.
            ldapManager.LDAPBindStatusChanged -= new EventHandler<RealPresenceDesktop.Model.LDAP.LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);
            ldapManager.LDAPBindStatusChanged += new EventHandler<RealPresenceDesktop.Model.LDAP.LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);
            // The result is ignored, so the query below is started whatever the bind state.
            this.CheckLdapBinded();

            query = ldapManager.CreateLDAPQuery(contact.LDAPXmppJid);
            // The same remove-then-add pattern applies to the new query object, so each query gets
            // exactly one handler.
            query.QueryFinished -= new EventHandler(QueryByJIDInMakeCall_QueryFinished);
            query.QueryFinished += new EventHandler(QueryByJIDInMakeCall_QueryFinished);

            query.IsQueryByJID = true;
            // The result arrives asynchronously through QueryFinished.
            ldapManager.InvokeLDAPQuery(query);
            LogManager.DebugMethodExit();
        }

        /// <summary>
        ///     Monitor LDAP connection binded changed request from query info before makecall.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ldapManager_LDAPBindStatusChanged(object sender, RealPresenceDesktop.Model.LDAP.LDAPBindStatusChangeEventArgs e)
        {
            LogManager.DebugMethodEnter();
            // Only binds triggered by registration count here. A successful bind does nothing and
            // leaves the query to finish. A failed one drops the query, dials the remembered
            // device with its cached addresses, and ends the flow.
            if (e.TriggerByRegister)
            {
                if (e.ErrorCode == DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess)
                {
                    //Do nothing.
                }
                else
                {
                    LogManager.Debug("When update call address, ldapManager_LDAPBindStatusChanged, bind error code: " + e.ErrorCode);
                    ldapManager.RemoveCurrentLDAPQuery();
                    this.MakeCallDirectly(toCallDevice);

                    if (UpdateCallAddressFinished != null)
                        UpdateCallAddressFinished(this, null);
                }
            }
            // The handler removes itself after any bind event, so only the first event after
            // MakeCallByLdapInfo is handled.
            ldapManager.LDAPBindStatusChanged -= new EventHandler<RealPresenceDesktop.Model.LDAP.LDAPBindStatusChangeEventArgs>(ldapManager_LDAPBindStatusChanged);
            LogManager.DebugMethodExit();
        }

        private void RecoverDeviceStatus(Hashtable deviceStatus, ContactInfo contact)
        {
            // Each device gets back the status saved under its ResourceName. A device with no
            // saved entry keeps the status that came with the fresh LDAP data.
            foreach (DeviceInfo currDevice in contact.Devices)
            {
                if (deviceStatus.Contains(currDevice.ResourceName))
                {
                    currDevice.Status = (ContactStatus)deviceStatus[currDevice.ResourceName];
                }
                else
                {
                    LogManager.Debug("_____________________did not recover device status. device name : " + currDevice.ResourceName);
                }
            }
        }
        /// <summary>
        ///     LDAP query finishe handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryByJIDInMakeCall_QueryFinished(object sender, EventArgs e)
        {
            LogManager.DebugMethodEnter();
            // The contact's and each device's presence status are saved before Copy overwrites
            // them with LDAP data. For duplicate resource names, the first device's status wins.
            ContactStatus oldstatus = contact.Status;
            Hashtable deviceStatus = new Hashtable();
            foreach( DeviceInfo device in contact.Devices)
            {
                if (!deviceStatus.Contains(device.ResourceName))
                {
                    deviceStatus.Add(device.ResourceName, device.Status);
                }
            }
            ContactInfo updateInfo = ldapManager.SearchContactByJID(contact.LDAPXmppJid);
            if (updateInfo != null)
            {
                contact.Copy(updateInfo);
                contact.Status = oldstatus;
                RecoverDeviceStatus(deviceStatus, contact);
                // The snapshot is refreshed from a second search by JID, so a later resumeContact
                // rolls back to the updated data rather than to the original.
                oldContact.Copy(ldapManager.SearchContactByJID(contact.LDAPXmppJid));
                oldContact.Status = oldstatus;
                RecoverDeviceStatus(deviceStatus, oldContact);
                // The remembered device is looked up by resource name and common unique ID in the
                // refreshed list, so the call uses the current addresses.
                DeviceInfo theDevice = contact.GetConcreteDevice(toCallDevice.ResourceName, toCallDevice.CommonUniqueID);
                if (theDevice != null)
                {
                    AddressInfos callAddr = new AddressInfos(
                        theDevice.E164Ext, theDevice.H323Alias, theDevice.H323URL, theDevice.SIPURI, theDevice.IPAddress);
                    //Make a call
                    RealPresenceDesktop.XMLAPI.schema.CallType callType = ViewUtils.GetCallType();
                    bool recall = ViewUtils.GetIfNeedRecall();
                    ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, callAddr, contact.LDAPUserName, recall);
                    IncreaseLocalDialCount();

                    LogManager.Debug("ContactsDetailViewModel::queryByNickName_QueryFinished exit.");
                }
                else
                {
                    LogManager.Error("After update contact info, device is not mapped!");
                }
            }
            else
            {
                LogManager.Error("After update contact info, JID is not found!");
            }
            // The changed fields are announced and the finished event is raised on every path,
            // including a missing JID or an unmatched device.
            NotifyContactChanged();
            if (UpdateCallAddressFinished != null)
                UpdateCallAddressFinished(this, null);
            LogManager.DebugMethodExit();
        }

       

        private void NotifyContactChanged()
        {
            // These are the directory fields that Copy may change. Status and LDAPUserName are not
            // re-raised here.
            OnPropertyChanged("LDAPTitle");
            OnPropertyChanged("LDAPDepartment");
            OnPropertyChanged("LDAPLocation");
            OnPropertyChanged("LDAPPhoneNumber");
            OnPropertyChanged("LDAPEmail");
            OnPropertyChanged("LDAPDevices");
        }
        /// <summary>
        ///     Set local contact info to local XML.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool SetLocalContact(RealPresenceDesktop.Model.LDAP.ContactInfo contact)
        {
            LogManager.Debug("LDAPViewModel::SetLocalContact enter.");

            // The parameter shadows the field, so this stores whichever contact is passed in.
            bool result = ldapManager.SetLocalContact(contact);

            LogManager.Debug("LDAPViewModel::SetLocalContact exit.");
            return result;
        }

        /// <summary>
        ///     Add a buddy to roster list, if is pending add , then update the status after authorization.
        /// </summary>
        /// <param name="contact"></param>
        public void AddBuddy(ContactInfo contact)
        {
            LogManager.DebugMethodEnter();
            // The JID is recorded before the null check, so it is set even when no add request is
            // sent.
            addBuddyRequestingJid = contact.LDAPXmppJid;
            if (xmppManager != null)
            {
                XMPPBuddy b = new XMPPBuddy();
                b.JID = contact.LDAPXmppJid;
                b.Name = contact.LDAPUserName;
                b.Status = BuddyStatus.UnKnown;
                xmppManager.AddBuddy(b);
            }
            LogManager.DebugMethodExit();
        }
        #endregion

        public void IncreaseLocalDialCount()
        {
            LogManager.Debug("ContactsDetailViewModel::IncreaseLocalDialCount enter");
            // After the manager raises the count, the main window's frequent-contacts list is
            // refreshed. This expects the main window to exist.
            ldapManager.IncreaseLocalDialCount(contact);
            //need update ui, dv must not be null
            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            DialPadView dv = wpfWindow.siderBar.MainPanel;
            dv.ldapView.updateLocalFrequentContacts();
            LogManager.Debug("ContactsDetailViewModel::IncreaseLocalDialCount exit");
        }
    }
}
