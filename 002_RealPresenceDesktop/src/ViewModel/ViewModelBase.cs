using System;
using System.ComponentModel;
using System.Windows.Threading;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the named property on the caller's
    /// thread, and holds the helpers the view models share: running work on the UI thread and
    /// reading and writing stored preferences. Holds no type of the WPF presentation assemblies,
    /// so the view models can be used without a window.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the bindings that the named property changed; an empty or null name means every
        /// property changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Engine events arrive on other threads; window work is queued to the UI thread. On the
        /// UI thread, or before the client has a UI dispatcher, the work runs at once.
        /// </summary>
        protected static void RunOnUIThread(Action action)
        {
            Dispatcher dispatcher = ModuleContext.Instance.UIDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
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
                LogManager.Warn(string.Format("ViewModelBase::StorePreference - no preference {0} to save into", key));
            }
        }

        #endregion
    }
}
