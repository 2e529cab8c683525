/*
 * Carries a preference store change to its listeners: the items added, the items removed, and
 * whether the change should be written to the local configuration files.
 */
using System;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.Preference
{
    public class PreferenceStoreChangeEventArgs : EventArgs
    {
        private List<PreferenceItem> _newItems;
        private List<PreferenceItem> _removedItems;
        private Boolean _bNeedSave = true;  // True: it will be saved into the local configuration files

        /// <summary>
        /// Stores the given lists by reference, and oldItems becomes RemovedItems; needSave
        /// defaults to true.
        /// </summary>
        public PreferenceStoreChangeEventArgs(List<PreferenceItem> newItems, List<PreferenceItem> oldItems, Boolean needSave = true)
        {
            _bNeedSave = needSave;
            _newItems = newItems;
            _removedItems = oldItems;
        }
        public bool NeedSave
        {
            get { return _bNeedSave; }
        }
        public List<PreferenceItem> NewItems
        {
            get { return _newItems; }
        }
        public List<PreferenceItem> RemovedItems
        {
            get { return _removedItems; }
        }
    }
}
