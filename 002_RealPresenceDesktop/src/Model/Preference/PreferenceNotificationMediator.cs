using System;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.Preference
{
    /// <summary>
    /// Watches a set of preference items and gathers their changes; SomePreferenceItemChanged is
    /// raised once per PreferenceNotificationMediatorManager.NotifyChanges call, however many of the
    /// watched items changed since the last one.
    /// </summary>
    public class PreferenceNotificationMediator
    {
        private readonly List<PreferenceItem> _observedItems = new List<PreferenceItem>();
        private readonly object _pendingLock = new object();
        private bool _hasPendingChange = false;

        /// <summary>
        /// Keys for which the retriever has no item are not watched.
        /// </summary>
        internal PreferenceNotificationMediator(IEnumerable<PreferenceKey> keys, ISettingRetriever retriever)
        {
            foreach (PreferenceKey key in keys)
            {
                PreferenceItem item = retriever.GetPreferenceItem(key);
                if (item != null && !_observedItems.Contains(item))
                {
                    _observedItems.Add(item);
                    item.PreferenceItemChanged += OnObservedItemChanged;
                }
            }
        }

        public event EventHandler SomePreferenceItemChanged;

        private void OnObservedItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            lock (_pendingLock)
            {
                _hasPendingChange = true;
            }
        }

        /// <summary>
        /// Raises SomePreferenceItemChanged when a watched item changed since the last call.
        /// </summary>
        internal void NotifyIfChanged()
        {
            lock (_pendingLock)
            {
                if (!_hasPendingChange)
                {
                    return;
                }
                _hasPendingChange = false;
            }

            EventHandler handler = SomePreferenceItemChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stops watching the items; pending changes are dropped.
        /// </summary>
        internal void Detach()
        {
            foreach (PreferenceItem item in _observedItems)
            {
                item.PreferenceItemChanged -= OnObservedItemChanged;
            }
            _observedItems.Clear();
            lock (_pendingLock)
            {
                _hasPendingChange = false;
            }
        }
    }
}
