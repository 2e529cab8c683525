/*
 * Coordinates LDAP directory access: it turns provisioning results into an LDAP configuration,
 * binds through the engine, and runs queued queries once binding succeeds. CreateLDAPQuery builds
 * queries that share the engine, event dispatcher and contacts cache. InvokeLDAPQuery queues them,
 * and TriggerInvokeQuery starts them only while the stored bind result is Success. Register and
 * unregister notifications update that result and raise LDAPBindStatusChanged. A successful
 * register drains queries waiting for the bind, and each finished query triggers the queue again.
 * A resolved provisioning result rebinds when the configuration changes and selects the per-user
 * contacts table; an Unknown result unbinds and clears the queue.
 */
using System;
using System.Collections.Concurrent;

using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.Model.LDAP
{
    /// <summary>
    /// Local-contact changes made through this class raise LocalContactsChanged only when the cache
    /// reports success.
    /// </summary>
    internal class LDAPManager : ILDAPManager
    {
        /************************************************************************/
        /*                           Internal Data Structure                    */
        /************************************************************************/
        #region Internal Data Structure

        private ILDAPEngine _LDAPEngine;
        private ILDAPEventDispatcher _LDAPEventDispatcher;
        private ICMAProvisionEventDispatcher _CMAProvisionEventDispatcher;
        private ContactsCache _contactsCache;
        /// <summary>
        /// Incremented before each query is created, so the first query gets id "1", the second
        /// "2", and so on.
        /// </summary>
        private int _queryId = 0;
        private LdapConfig _LDAPConfig;
        /// <summary>
        /// Gates query execution: only Success lets queued queries start; every other code leaves
        /// them pending.
        /// </summary>
        private DirectoryServiceErrorCode bindedResultCode;
        private bool isQuerying;
        /// <summary>
        /// Starts empty and is replaced from provisioning results; reset to empty when provisioning
        /// becomes Unknown.
        /// </summary>
        private string defaultGroup = string.Empty;
        /// <summary>
        /// Holds queries that have not been started yet; it is swapped for a fresh queue when
        /// provisioning becomes Unknown.
        /// </summary>
        private ConcurrentQueue<ILDAPQuery> _queryQueue;

        #region Public Properties

        public DirectoryServiceErrorCode BindedResultCode
        {
            get { return bindedResultCode; }
            set { bindedResultCode = value; }
        }
       
        public LdapConfig CurrentConfig
        {
            get { return _LDAPConfig; }
        }

        public string DefaultGroup
        {
            get { return defaultGroup; }
        }
        #endregion

        #endregion


        /************************************************************************/
        /*                          Construction Function                       */
        /************************************************************************/
        #region public Function

        public LDAPManager(ILDAPEngine engine, ILDAPEventDispatcher LDAPEventDispatcher, ICMAProvisionEventDispatcher CMAProvisionEventDispatcher)
        {
            // Starting as Cancelled keeps any early queries queued until a successful register
            // notification arrives.
            bindedResultCode = DirectoryServiceErrorCode.directoryServiceErrorCodeCancelled;

            _LDAPEngine = engine;
            _LDAPEventDispatcher = LDAPEventDispatcher;
            _CMAProvisionEventDispatcher = CMAProvisionEventDispatcher;
            // These subscriptions are what drive binding state and configuration; without them no
            // query would ever leave the queue.
            _LDAPEventDispatcher.LDAPNotifyReceived += new EventHandler<LDAPNotifyEventArgs>(OnLDAPNotifyReceived);
            _CMAProvisionEventDispatcher.ProvisionResultEvent += new EventHandler<ProvisionResultEventArgs>(OnProvisionResultReceived);


            _contactsCache = new ContactsCache();
            _queryQueue = new ConcurrentQueue<ILDAPQuery>();

        }
        #endregion

        /***************************************************************************/
        /*                                 Connection Methods                      */
        /***************************************************************************/
        #region Connection Reqeust Methods

        public bool BindLDAPServer()
        {
            // Uses the config stored by the last resolved provisioning result, which is null until
            // one has arrived.
            return _LDAPEngine.BindLDAPServer(_LDAPConfig);
        }

        public bool UnbindLDAPServer()
        {
            return _LDAPEngine.UnbindLDAPServer();
        }
        #endregion

        /***************************************************************************/
        /*                                 Query Methods                           */
        /***************************************************************************/
        #region Query Operation Methods

        public ILDAPQuery CreateLDAPQuery(string pattern)
        {
            // The counter is bumped before the query is built, so ids are unique per manager
            // instance.
            _queryId++;
            LDAPQuery query = new LDAPQuery(_LDAPEngine, _LDAPEventDispatcher, _contactsCache, pattern, _queryId.ToString());
            return query;
        }

        public void InvokeLDAPQuery(ILDAPQuery query)
        {
            // Enqueue first so the query is kept even when the bind is not ready; the trigger then
            // starts it immediately if it is.
            _queryQueue.Enqueue(query);
            TriggerInvokeQuery();
        }

        public void CancelLDAPQuery(ILDAPQuery query)
        {
            query.CancelQuery();
        }

        /// <summary>
        /// Drops whatever query is at the head of the queue, which may not be the caller's; it does
        /// nothing when the queue is empty.
        /// </summary>
        public void RemoveCurrentLDAPQuery()
        {
            ILDAPQuery queryItem;
            _queryQueue.TryDequeue(out queryItem);
        }

        public bool IfContactExist(ContactInfo contact)
        {
            return _contactsCache.IfContactExist(contact);
        }

        /// <summary>
        /// The event fires only on success, so listeners refresh local contacts only when something
        /// changed.
        /// </summary>
        public bool SetLocalContact(ContactInfo contact)
        {
            bool result = _contactsCache.SetLocalContact(contact);
            if (result)
            {
                if (LocalContactsChanged != null)
                {
                    LocalContactsChanged(this, new EventArgs());
                }
            }

            return result;
        }

        public bool DeGenerationContact(ContactInfo contact)
        {
            bool result = _contactsCache.DeGenerationContact(contact);
            if (result)
            {
                if (LocalContactsChanged != null)
                {
                    LocalContactsChanged(this, new EventArgs());
                }
            }

            return result;
        }


        public bool UpdateLocalContact(ContactInfo contact)
        {
            bool result = _contactsCache.UpdateLocalContact(contact);
            if (result)
            {
                if (LocalContactsChanged != null)
                {
                    LocalContactsChanged(this, new EventArgs());
                }
            }

            return result;
        }

        public ContactInfo[] QueryLocalContacts()
        {
            return _contactsCache.QueryLocalContacts();
        }

        public ContactInfo[] QueryLocalFrequentContacts()
        {
            return _contactsCache.QueryLocalFrequentContacts();
        }

        public bool IncreaseLocalDialCount(ContactInfo contact)
        {
            return _contactsCache.IncreaseLocalDialCount(contact);
        }

        public ContactInfo SearchContactByJID(string jid)
        {
            return _contactsCache.SearchContactByJID(jid);
        }

        public ContactInfo SearchContactByDirectoryContact(DirectoryContact dc)
        {
            return _contactsCache.SearchContactByDirectoryContact(dc);
        }

        #endregion

        /************************************************************************/
        /*                      Interface Methods                               */
        /************************************************************************/
        #region Events for Consumers

        public event EventHandler<LDAPBindStatusChangeEventArgs> LDAPBindStatusChanged;
        public event EventHandler LdapUserChanged;
        public event EventHandler LocalContactsChanged;
        public event EventHandler OrganizationConfigChanged;
        #endregion

        /***************************************************************************/
        /*                                 Invoke Query Methods                    */
        /***************************************************************************/
        #region Invoke Query Methods

        private void TriggerInvokeQuery()
        {
            try
            {
                if (CanInvokeQuery())
                {
                    // The null check guards the read of the field, which the Unknown provisioning
                    // path replaces.
                    while (_queryQueue != null && _queryQueue.Count > 0)
                    {
                        ILDAPQuery query;
                        if (_queryQueue.TryDequeue(out query))
                        {
                            isQuerying = true;
                            // Subscribing before Invoke means a query that finishes during Invoke
                            // still reaches OnQueryFinished.
                            query.QueryFinished += OnQueryFinished;
                            query.Invoke();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Error("LdapManager invoke query exception: " + e.Message);
            }
        }

        /// <summary>
        /// Check if LDAP can invoke query
        /// </summary>
        /// <returns></returns>
        private bool CanInvokeQuery()
        {
            // Only the exact Success code passes; Cancelled, failures and any other value log a
            // pending message.
            if (bindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess)
            {
                return true;
            }
            else
            {
                LogManager.Debug("Invoke query pending");
            }

            return false;

        }

        #endregion
        /***************************************************************************/
        /*                             Directory Service Event Handling             */
        /***************************************************************************/
        #region Directory Service Event Handling
        private void OnLDAPNotifyReceived(object sender, LDAPNotifyEventArgs e)
        {
            LogManager.Debug("LDAP Notification Received: Type = {0}, ErrorCode = {1}", e.Notify.directoryServiceOperationType, e.Notify.directoryServiceErrorCode);
            // Operation types other than notify, register and unregister are ignored after being
            // logged.
            switch (e.Notify.directoryServiceOperationType)
            {
                case DirectoryServiceOperationType.directoryServiceOperationTypeNotify:
                    ProcessLDAPNotify(e.Notify.directoryServiceErrorCode);
                    break;
                case DirectoryServiceOperationType.directoryServiceOperationTypeRegister:
                    ProcessLDAPRegister(e.Notify.directoryServiceErrorCode);
                    break;
                case DirectoryServiceOperationType.directoryServiceOperationTypeUnregister:
                    ProcessLDAPUnregister(e.Notify.directoryServiceErrorCode);
                    break;
            }

        }

        private void ProcessLDAPNotify(DirectoryServiceErrorCode code)
        {
        }

        private void ProcessLDAPRegister(DirectoryServiceErrorCode code)
        {
            // Stored before the switch so that TriggerInvokeQuery, called in the Success case,
            // sees Success in CanInvokeQuery; a failure code stops later queries from starting.
            bindedResultCode = code;
            switch (code)
            {
                case DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess:
                    TriggerInvokeQuery();
                    break;

                case DirectoryServiceErrorCode.directoryServiceErrorCodeRegistrationFail:
                    LogManager.Error("LDAPManager::ProcessLDAPRegister register error");
                    break;

                case DirectoryServiceErrorCode.directoryServiceErrorCodeAuthenticationFail:
                    LogManager.Error("LDAPManager::ProcessLDAPRegister authenticate error");
                    break;

                case DirectoryServiceErrorCode.directoryServiceErrorCodeCommunicationFail:
                    LogManager.Error("LDAPManager::ProcessLDAPRegister connection error");
                    break;

                case DirectoryServiceErrorCode.directoryServiceErrorCodeCancelled:
                    LogManager.Error("LDAPManager::ProcessLDAPRegister undifined error");
                    break;
            }

            // Raised for every register result, success or not, with true marking it as a register
            // rather than an unregister.
            if (LDAPBindStatusChanged != null)
            {
                LDAPBindStatusChanged(this, new LDAPBindStatusChangeEventArgs(true, bindedResultCode));
            }
            
        }

        private void ProcessLDAPUnregister(DirectoryServiceErrorCode code)
        {
            LogManager.Error("LDAPManager::ProcessLDAPUnregister unregister code : {0}", code);
            // Whatever code the unregister carries, the stored result becomes Cancelled, so queued
            // queries wait until the next successful register.
            bindedResultCode = DirectoryServiceErrorCode.directoryServiceErrorCodeCancelled;

            if (LDAPBindStatusChanged != null)
            {
                LDAPBindStatusChanged(this, new LDAPBindStatusChangeEventArgs(false, bindedResultCode));
            } 
        }

        private void OnQueryFinished(object sender, EventArgs e)
        {
            // Each finished query re-runs the trigger, which starts anything queued since the last
            // drain.
            isQuerying = false;
            TriggerInvokeQuery();
        }

        private void OnProvisionResultReceived(object sender, ProvisionResultEventArgs e)
        {
            // A null result is logged and ignored, leaving the bind state and contacts table as
            // they were.
            if (e.Result == null)
            {
                LogManager.Warn("LDAPManager::OnProvisionResultReceived get null result");
                return;
            }

            // The group is updated here, and OrganizationConfigChanged raised, only when the new
            // group is non-null, differs from the current one, and the event has a subscriber. For
            // example, changing from an empty string to "Sales" with a listener attached fires the
            // event once.
            if (e.Result.LDAPSetting.defaultGroup != null && !defaultGroup.Equals(e.Result.LDAPSetting.defaultGroup) && OrganizationConfigChanged != null)
            {
                defaultGroup = e.Result.LDAPSetting.defaultGroup;
                OrganizationConfigChanged(this, null);
                LogManager.Info("LDAPManager::OrganizationConfigChanged notified!!");
            }

            // A new LDAP configuration is built only for a resolved result while the XMPP manager
            // reports it is not connected.
            if (e.Result.statusCode == ProvisionStatus.ProvisionStatus_Resolved && !ModuleContext.Instance.XMPPManager.IsConnected)
            {
                LdapConfig config = new LdapConfig();
                config.serverType = e.Result.LDAPSetting.ldapServerType;//type: String
                config.serverAddressDirectory = e.Result.LDAPSetting.serverAddress;//type:String
                if (e.Result.LDAPSetting.userName != null && e.Result.LDAPSetting.userName.IndexOf('\\') == -1 && e.Result.LDAPSetting.userName.IndexOf('/') == -1)
                {
                    config.userName = "local\\" + e.Result.LDAPSetting.userName;//type: String
                }
                else
                {
                    config.userName = e.Result.LDAPSetting.userName;  //type: String
                }

                // The provisioned password is decrypted with AESCryptoUtil and the plain result is
                // Base64-encoded before it is stored in the config.
                config.password = Base64Encoder.Encode(AESCryptoUtil.Decrypt(e.Result.LDAPSetting.password));//type: String
                config.baseDN = e.Result.LDAPSetting.baseDN;//type: String
                config.deviceDN = e.Result.LDAPSetting.deviceDN;//type: String
                config.bUsingSSL = e.Result.LDAPSetting.bUsingSSL;//type: bool
                config.ldapAuthenticationType = e.Result.LDAPSetting.authenticationType;
                config.expireTime = 5;//type: int

                // The default group is taken here whatever the earlier check decided, so a
                // resolved result always sets it, even to null.
                defaultGroup = e.Result.LDAPSetting.defaultGroup;
                // Rebinding happens only when there is no config yet or the new one is not Equal
                // to it, so repeated identical results do not rebind.
                if (_LDAPConfig == null || !_LDAPConfig.Equals(config))
                {
                    _LDAPConfig = config;
                    BindLDAPServer();
                }

                PreferenceItem checkItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.CMA_INTEGRATED_LOGIN);
                bool cmaIntegratedLogin = false;
                // bool.Parse accepts only "true" or "false" (case-insensitive) after trimming; any
                // other value throws FormatException out of this handler.
                if (checkItem != null && checkItem.Value != null)
                    cmaIntegratedLogin = bool.Parse(checkItem.Value.Trim());
                // With integrated login and no LDAP user name, the contacts table is keyed by the
                // Windows logon name from Environment.UserName.
                if (cmaIntegratedLogin && string.IsNullOrEmpty(e.Result.LDAPSetting.userName))
                {
                    string userNameUsedForContactTable = Environment.UserName; //Local login credential
                    DBManager.Instance.EnsureContactsTableForSpecificUser(userNameUsedForContactTable);
                }
                else
                {
                    // get the index number of separating character \ or /
                    int firstIndex = e.Result.LDAPSetting.userName.IndexOf('\\') != -1 ? e.Result.LDAPSetting.userName.IndexOf('\\') + 1 : e.Result.LDAPSetting.userName.IndexOf('/') + 1;
                    // calculate the length of substring of user name
                    int length = e.Result.LDAPSetting.userName.Length - firstIndex;
                    // get substring of the real user name
                    string realUserName = e.Result.LDAPSetting.userName.Substring(firstIndex, length);
                    DBManager.Instance.EnsureContactsTableForSpecificUser(realUserName);
                }

                // Both events are raised after the contacts table has been switched, so listeners
                // read the new user's data.
                if (LdapUserChanged != null)
                {
                    LdapUserChanged(this, new EventArgs());
                }

                if (LocalContactsChanged != null)
                {
                    LocalContactsChanged(this, new EventArgs());
                }
            }
            else if (e.Result.statusCode == ProvisionStatus.ProvisionStatus_Unknown)
            {
                // An Unknown status resets all state: default group, binding, the contacts table
                // keyed by an empty name, the stored result as Cancelled, and an empty queue.
                // Other statuses do nothing beyond the default-group update above.
                defaultGroup = string.Empty;
                isQuerying = false;
                UnbindLDAPServer();
                DBManager.Instance.EnsureContactsTableForSpecificUser(string.Empty);
                bindedResultCode = DirectoryServiceErrorCode.directoryServiceErrorCodeCancelled;
                // Replacing the queue discards pending queries without calling CancelQuery on
                // them.
                _queryQueue = new ConcurrentQueue<ILDAPQuery>();
                if (LdapUserChanged != null)
                {
                    LdapUserChanged(this, new EventArgs());
                }
            }
        }
        #endregion
    }
}
