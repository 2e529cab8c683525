using System;
using System.Collections.Generic;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Preference
{
    /// <summary>
    /// The user's own preferences, kept in memory and in the database table behind the given
    /// accessor. Init loads the stored pairs; afterwards every item added through
    /// PreferenceStoreManager and every value change is written back to the database.
    /// </summary>
    public class UserPreferenceManager : ISettingRetriever, IPreferenceStoreManager
    {
        private readonly IDbAccessorForPreference _dbAccessor;
        private readonly PreferenceItemStore _itemStore = new PreferenceItemStore();

        public UserPreferenceManager(IDbAccessorForPreference dbAccessor)
        {
            _dbAccessor = dbAccessor;
            _itemStore.PreferenceStoreChanged += OnItemStoreChanged;
        }

        public ISettingRetriever PreferenceRetriever
        {
            get { return this; }
        }

        public IPreferenceStoreManager PreferenceStoreManager
        {
            get { return this; }
        }

        /// <summary>
        /// Reads every stored pair into memory. Keys that name no PreferenceKey are skipped; a key
        /// stored twice keeps its first value. Returns false when the database cannot be read.
        /// </summary>
        public bool Init()
        {
            List<KeyValuePair<string, string>> settings;
            try
            {
                settings = _dbAccessor.GetAllSettings();
            }
            catch (Exception e)
            {
                LogManager.Error("UserPreferenceManager::Init failed to read preferences: {0}", e.Message);
                return false;
            }

            foreach (KeyValuePair<string, string> setting in settings)
            {
                PreferenceKey key;
                if (!Enum.TryParse<PreferenceKey>(setting.Key, false, out key) || !Enum.IsDefined(typeof(PreferenceKey), key))
                {
                    LogManager.Warn(string.Format("UserPreferenceManager::Init skips unknown preference {0}", setting.Key));
                    continue;
                }

                if (_itemStore.GetPreferenceItem(key) == null)
                {
                    PreferenceItem item = new PreferenceItem(key, setting.Value);
                    // Loaded items are already stored, so they are only watched, not written again.
                    _itemStore.AddPreferenceItem(item);
                    item.PreferenceItemChanged += OnPreferenceItemChanged;
                }
            }

            LogManager.Info("UserPreferenceManager loaded {0} preferences", _itemStore.GetItemCount());
            return true;
        }

        #region ISettingRetriever
        public PreferenceItem GetPreferenceItem(PreferenceKey key)
        {
            return _itemStore.GetPreferenceItem(key);
        }

        public string GetPreferenceValue(PreferenceKey key)
        {
            return _itemStore.GetPreferenceValue(key);
        }
        #endregion

        #region IPreferenceStoreManager
        public event EventHandler<PreferenceStoreChangeEventArgs> PreferenceStoreChanged;

        /// <summary>
        /// The new item is written to the database and its later changes are saved too. A key that
        /// is already present keeps its item and nothing is written.
        /// </summary>
        public void AddPreferenceItem(PreferenceItem item)
        {
            if (item == null || _itemStore.GetPreferenceItem(item.Key) != null)
            {
                return;
            }

            _itemStore.AddPreferenceItem(item);
            item.PreferenceItemChanged += OnPreferenceItemChanged;
            SaveItem(item);
        }

        /// <summary>
        /// The item is dropped from memory and no longer saved; its stored row stays in the database.
        /// </summary>
        public void RemovePreferenceItem(PreferenceKey key)
        {
            PreferenceItem item = _itemStore.GetPreferenceItem(key);
            if (item != null)
            {
                item.PreferenceItemChanged -= OnPreferenceItemChanged;
                _itemStore.RemovePreferenceItem(key);
            }
        }
        #endregion

        private void OnItemStoreChanged(object sender, PreferenceStoreChangeEventArgs e)
        {
            EventHandler<PreferenceStoreChangeEventArgs> handler = PreferenceStoreChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnPreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            PreferenceItem item = sender as PreferenceItem;
            if (item != null)
            {
                SaveItem(item);
            }
        }

        private void SaveItem(PreferenceItem item)
        {
            try
            {
                _dbAccessor.SaveSetting(new KeyValuePair<string, string>(item.Key.ToString(), item.Value));
            }
            catch (Exception e)
            {
                LogManager.Error("UserPreferenceManager failed to save {0}: {1}", item.Key, e.Message);
            }
        }
    }
}
