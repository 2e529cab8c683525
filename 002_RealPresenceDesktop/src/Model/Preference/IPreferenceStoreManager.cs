/*
 * Adds preference items, removes them by key, and raises an event when the store changes.
 */
using System;

namespace RealPresenceDesktop.Model.Preference
{
    public interface IPreferenceStoreManager
    {
        event EventHandler<PreferenceStoreChangeEventArgs> PreferenceStoreChanged;

        void AddPreferenceItem(PreferenceItem item);

        void RemovePreferenceItem(PreferenceKey key);
    }
}
