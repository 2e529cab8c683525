/*
 * Keeps preference items in a dictionary keyed by PreferenceKey, answers value and item lookups,
 * and raises PreferenceStoreChanged when an item is added or removed. It serves as the merged
 * store that the influx fills, and it also defines the event args type that carries the object
 * responsible for a value change.
 */
using System;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.Preference
{
    public class PreferenceValueChangedEventArgs : EventArgs
    {
        public PreferenceValueChangedEventArgs(Object modificator)
        {
            Modificator = modificator;
        }
        public Object Modificator { get; private set; }
    }

    //Provide preference query, raise preference store changed notification
    public class PreferenceItemStore : ISettingRetriever, IPreferenceStoreManager
    {
        /// <summary>
        /// Holds at most one item per key, because additions with an existing key are ignored.
        /// </summary>
        private Dictionary<PreferenceKey, PreferenceItem> _items = new Dictionary<PreferenceKey, PreferenceItem>();

        #region IPreferenceStoreRetriever
        public event EventHandler<PreferenceStoreChangeEventArgs> PreferenceStoreChanged;

        /// <summary>
        /// Returns null for an absent key instead of throwing. Callers test for null to tell
        /// whether a source defines a key.
        /// </summary>
        public PreferenceItem GetPreferenceItem(PreferenceKey key)
        {
            PreferenceItem item = null;
            _items.TryGetValue(key, out item);
            return item;
        }

        /// <summary>
        /// Null means the key is absent, which is different from an item whose value is an empty
        /// string.
        /// </summary>
        public string GetPreferenceValue(PreferenceKey key)
        {
            string value = null;
            PreferenceItem item = GetPreferenceItem(key);
            if (item != null)
            {
                value = item.Value;
            }

            return value;
        }
        #endregion

        #region IPreferenceStoreManager     
        public void AddPreferenceItem(PreferenceItem item)
        {
            // A duplicate key is dropped silently: the stored item is kept and no event is raised.
            if (!_items.ContainsKey(item.Key))
            {
                _items.Add(item.Key, item);
                // The event is raised only when handlers are attached, and the args carry a
                // one-item added list with no removed list.
                if (null != PreferenceStoreChanged)
                {
                    List<PreferenceItem> addedItems = new List<PreferenceItem>();
                    addedItems.Add(item);                    
                    PreferenceStoreChanged(this, new PreferenceStoreChangeEventArgs(addedItems, null, false));
                }
            }
        }

        public void RemovePreferenceItem(PreferenceKey key)
        {
            PreferenceItem item = GetPreferenceItem(key);
            if(item != null)
            {
                _items.Remove(key);
                if(null != PreferenceStoreChanged)
                {
                    List<PreferenceItem> removedItems = new List<PreferenceItem>();
                    removedItems.Add(item);
                    // The removal args mirror the addition args: the removed list holds the item,
                    // the added list is null, and the flag is true.
                    PreferenceStoreChanged(this, new PreferenceStoreChangeEventArgs(null, removedItems, true));
                }
            }
        }
        #endregion

        #region for unit test
        public int GetItemCount()
        {
            return _items.Count;
        }
        #endregion
    }
}
