/*
 * Merges two setting sources, user preferences and CMA provisioning, into one store that is
 * exposed as a retriever. Init builds one merged item per PreferenceKey value from whichever
 * source is primary, then subscribes to item changes in both sources and to connection and license
 * status events. Each handler recomputes the primary source from the user's ENABLE_CMA value and
 * the license status, then copies values into the merged items, which raise their own
 * notifications. The handlers look up merged items by key and expect every key to be there, so
 * UpdateCMAItems relies on Init having filled the store first.
 */
using System;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.LicenseManage;

namespace RealPresenceDesktop.Model.Preference
{
    public class PreferenceInflux
    {
        private ISettingRetriever _cmaProvisionData; 
        private ISettingRetriever _userPreference;
        private IServerConnectionStatusIndicator _cmaConnectionStatusIndicator;
        private ILicenseManager _licenseManager;

        /// <summary>
        /// Holds the merged view: after Init it has one item for every PreferenceKey value, and its
        /// items are changed in place rather than replaced.
        /// </summary>
        private PreferenceItemStore _itemStore = new PreferenceItemStore();

        public PreferenceInflux(ISettingRetriever cmaProvision, ISettingRetriever userPreference, IServerConnectionStatusIndicator connectionStatus, ILicenseManager licenseManager)
        {
            _cmaProvisionData = cmaProvision;
            _userPreference = userPreference;
            _cmaConnectionStatusIndicator = connectionStatus;
            _licenseManager = licenseManager;
        }
        
        public ISettingRetriever PreferenceInfluxRetriever { get { return _itemStore; } }

        public bool Init() 
        {
            // Items are created before any subscription, so no handler can run against a store
            // that is still empty.
            CreateInfluxPreferenceItems();
            ObserveAllSourceItems();
            _cmaConnectionStatusIndicator.ConnectionStatusChanged += OnCmaServerConnectionStatusChanged;
            _licenseManager.ActiveStatusChanged += OnLicenseStatusChanged;

            return true;
        }

        public void UpdateCMAItems()
        {
            // Subscribes to whichever items the CMA source holds at the time of the call, so items
            // it gains after Init can also be observed.
            foreach(PreferenceKey key in Enum.GetValues(typeof(PreferenceKey)))
            {
                PreferenceItem item = _cmaProvisionData.GetPreferenceItem(key);
                if(null != item)
                {
                    item.PreferenceItemChanged += OnCmaProvisionItemChanged;
                }
            }
        }

        private void CreateInfluxPreferenceItems()
        {
            LogManager.DebugMethodEnter();

            ISettingRetriever psr = _userPreference;
            ISettingRetriever ssr = _cmaProvisionData;
            // Reads the user source and the license status once to decide which source seeds the
            // values, and the other source becomes the fallback.
            if (_cmaProvisionData == GetPrimarySettingSource())
            {
                LogManager.Debug("Set primary settings as CMA");
                psr = _cmaProvisionData;
                ssr = _userPreference;
            } 

            foreach (PreferenceKey key in Enum.GetValues(typeof(PreferenceKey)))
            {                
                PreferenceItem item = null;

                // Presence of an item, not a non-empty value, decides the source. A key the
                // primary holds with an empty value still wins over the secondary.
                if (null != psr.GetPreferenceItem(key))
                {
                    item = new PreferenceItem(key, psr.GetPreferenceValue(key));
                }
                else
                {
                    if (null != ssr.GetPreferenceItem(key))
                    {
                        item = new PreferenceItem(key, ssr.GetPreferenceValue(key));
                    }
                    else
                    {                        
                        // Every key gets a merged item even when neither source has one, so later
                        // lookups by key find an item.
                        item = new PreferenceItem(key, "");
                    }
                }

                if (null != item)
                {
                    _itemStore.AddPreferenceItem(item);
                }
            }

            LogManager.DebugMethodExit();
        }

        private void ObserveAllSourceItems()
        {
            // observe the changes of the items of user preference and CMA provision
            foreach (PreferenceKey key in Enum.GetValues(typeof(PreferenceKey)))
            {
                PreferenceItem itemUserPreference = _userPreference.GetPreferenceItem(key);
                if (null != itemUserPreference)
                {
                    itemUserPreference.PreferenceItemChanged += OnUserPreferenceItemChanged;
                }

                PreferenceItem itemCMAPreference = _cmaProvisionData.GetPreferenceItem(key);
                if (null != itemCMAPreference)
                {
                    itemCMAPreference.PreferenceItemChanged += OnCmaProvisionItemChanged;
                }
            }       
        }
        //reset preference influx by cma status!!
        //for server connection status changed , get primary setting source first and then notify changled to related influx item 
        private void OnCmaServerConnectionStatusChanged(object sender, EventArgs args)
        {
            LogManager.Debug("PreferenceInflux::OnCmaServerConnectionStatusChanged to {0}",_cmaConnectionStatusIndicator.Status.ToString());
            // Connecting is a transient state, so only a settled status such as connected or
            // disconnected causes a refresh.
            if (_cmaConnectionStatusIndicator.Status == ServerConnectionStatus.Connecting)
            {
                //do noting
            }
            else
                RefreshInfluxByCmaConfigAndStatus();
        }

        private void OnLicenseStatusChanged(object sender, EventArgs args)
        {
            LogManager.Debug("PreferenceInflux::OnLicenseStatusChanged to {0}", _licenseManager.Status.ToString());            
            RefreshInfluxByCmaConfigAndStatus();            
        }


        private void RefreshInfluxByCmaConfigAndStatus()
        {
            LogManager.DebugMethodEnter();

            ISettingRetriever sr = GetPrimarySettingSource();
            foreach (PreferenceKey key in Enum.GetValues(typeof(PreferenceKey)))
            {
                // Keys the primary source lacks keep their current merged value, which may come
                // from the other source.
                if (null != sr.GetPreferenceItem(key))
                {
                    PreferenceItem itemInflux = _itemStore.GetPreferenceItem(key);
                    itemInflux.ChangeValueAndNotify(sr.GetPreferenceValue(key), null);
                }
            }

            // Runs once after all items are updated, so the mediator sees one batch rather than
            // one call per key.
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();

            LogManager.DebugMethodExit();           
        }

        //for user preference item changed, only update the influx preference
        //no need to deal with changing of primary setting source
        private void OnUserPreferenceItemChanged(object sender, EventArgs args)
        {
            PreferenceItem item = sender as PreferenceItem;
            if (null == item)
            {
                LogManager.Error("PreferenceInflux::OnUserPreferenceItemChanged itme is null.");
                return;
            }
                      
            UpdateInfluxItemByPreferenceItemChanage(item, _userPreference);

            // ENABLE_CMA can switch the primary source, so every key is re-read from the source
            // that is now primary, not just this one.
            if (item.Key == PreferenceKey.ENABLE_CMA)
            {
                RefreshInfluxByCmaConfigAndStatus();
            }
        }
        // for CMA item's value changed, first check whether it is primary setting source, if Yes, then notify the value changed,otherwise do nothing        
        private void OnCmaProvisionItemChanged(object sender, EventArgs args)
        {
            PreferenceItem item = sender as PreferenceItem;
            if (null == item)
            {
                LogManager.Error("PreferenceInflux::OnCmaProvisionItemChanged item is null.");
                return;
            }

            UpdateInfluxItemByPreferenceItemChanage(item, _cmaProvisionData);           
        }

        private ISettingRetriever GetPrimarySettingSource()
        {            
            bool enableCMA = false;
            // A missing or unparsable value leaves enableCMA false. With an activated or trial
            // license that gives the user source, and with any other license status it gives CMA.
            bool.TryParse(_userPreference.GetPreferenceValue(PreferenceKey.ENABLE_CMA), out enableCMA);
            
            // Reduces to enableCMA OR license neither activated nor in trial. For example,
            // ENABLE_CMA "false" with an activated license gives the user source, and "false" with
            // an expired or unactivated license gives CMA.
            if (enableCMA || (!enableCMA && (_licenseManager.Status != ActiveStatus.LICENSE_ACTIVATED && _licenseManager.Status != ActiveStatus.LICENSE_INTRIAL)))
            {
                LogManager.Debug("GetPrimarySettingSource:: PrimarySetting is CMA");
                return _cmaProvisionData;
            }
            else
            {
                LogManager.Debug("GetPrimarySettingSource:: PrimarySetting is USER");
                return _userPreference;
            }
        }

        /// <summary>
        /// Determin whether to change the value of influx item according to what has changed 
        /// 1. if it is primary setting source, then change the value unconditionally!
        /// 2. if it is not primary setting source, then change the value whose coresponding item in primary setting source is NULL.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceRetriever"></param>        
        private void UpdateInfluxItemByPreferenceItemChanage(PreferenceItem item, ISettingRetriever sourceRetriever)
        {
            ISettingRetriever psr = GetPrimarySettingSource();            
            
            if (sourceRetriever == psr)
            {
                _itemStore.GetPreferenceItem(item.Key).ChangeValueAndNotify(item.Value, null);
            }
            else
            {
                // For example, if CMA is primary and the user changes key K, the merged item
                // follows only if CMA has no item for K. If CMA has one, its value keeps priority.
                PreferenceItem itemOfPrimarySetting = psr.GetPreferenceItem(item.Key);
                if(null == itemOfPrimarySetting)
                {
                    _itemStore.GetPreferenceItem(item.Key).ChangeValueAndNotify(item.Value, null);
                }
            }
        }
    }
}
