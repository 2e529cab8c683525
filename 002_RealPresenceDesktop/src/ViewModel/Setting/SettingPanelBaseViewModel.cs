using System;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// Base of the settings panels' view models. A panel keeps its edits in memory; SaveAll writes
    /// them to the stored preferences and CancelSetting reloads them from there. Every edit calls
    /// NotifySettingChanged; SettingsViewModel listens to it to mark the settings as changed.
    /// </summary>
    public abstract class SettingPanelBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised on every NotifySettingChanged of this panel.
        /// </summary>
        public event EventHandler SettingChanged;

        public abstract void SaveAll();

        public abstract void CancelSetting();

        /// <summary>
        /// Tells the listeners of this panel that one of its values was edited.
        /// </summary>
        protected void NotifySettingChanged()
        {
            EventHandler handler = this.SettingChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Preference helpers

        /// <summary>
        /// The stored text, or the given default when the preference does not exist.
        /// </summary>
        protected static string ReadString(ISettingRetriever retriever, PreferenceKey key, string defaultValue)
        {
            string value = retriever.GetPreferenceValue(key);
            return value ?? defaultValue;
        }

        /// <summary>
        /// The stored "True"/"False" (any case); the default when missing or not a boolean.
        /// </summary>
        protected static bool ReadBool(ISettingRetriever retriever, PreferenceKey key, bool defaultValue)
        {
            bool value;
            if (Boolean.TryParse(retriever.GetPreferenceValue(key), out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The stored number; the default when missing or not a number.
        /// </summary>
        protected static int ReadInt(ISettingRetriever retriever, PreferenceKey key, int defaultValue)
        {
            int value;
            string text = retriever.GetPreferenceValue(key);
            if (text != null && Int32.TryParse(text.Trim(), out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Writes the value through the preference item, which raises its change and has the user
        /// preference store save it. A preference that does not exist yet is added to the store
        /// when the retriever is also the store.
        /// </summary>
        protected static void StorePreference(ISettingRetriever retriever, PreferenceKey key, string value)
        {
            PreferenceItem item = retriever.GetPreferenceItem(key);
            if (item != null)
            {
                item.ChangeValueAndNotify(value, null);
                return;
            }

            IPreferenceStoreManager store = retriever as IPreferenceStoreManager;
            if (store != null)
            {
                store.AddPreferenceItem(new PreferenceItem(key, value));
            }
            else
            {
                LogManager.Warn(string.Format("SettingPanelBaseViewModel::StorePreference - no preference {0} to save into", key));
            }
        }

        #endregion
    }
}
