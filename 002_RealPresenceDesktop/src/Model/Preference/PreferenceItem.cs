using System;

namespace RealPresenceDesktop.Model.Preference
{
    /// <summary>
    /// A preference value under its key. Listeners of PreferenceItemChanged are told at once of each
    /// change; the mediators that observe the item pass the change on when
    /// PreferenceNotificationMediatorManager.NotifyChanges runs.
    /// </summary>
    public class PreferenceItem : IPreferenceItem
    {
        private readonly PreferenceKey _key;
        private string _value;
        private readonly object _valueLock = new object();

        public PreferenceItem(PreferenceKey key, string value)
        {
            _key = key;
            _value = value;
        }

        public PreferenceKey Key
        {
            get { return _key; }
        }

        public string Value
        {
            get
            {
                lock (_valueLock)
                {
                    return _value;
                }
            }
        }

        public event EventHandler<PreferenceValueChangedEventArgs> PreferenceItemChanged;

        /// <summary>
        /// Setting the value it already has changes nothing and raises nothing.
        /// </summary>
        public void ChangeValueAndNotify(string value, Object modificator = null)
        {
            lock (_valueLock)
            {
                if (string.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }
                _value = value;
            }

            EventHandler<PreferenceValueChangedEventArgs> handler = PreferenceItemChanged;
            if (handler != null)
            {
                handler(this, new PreferenceValueChangedEventArgs(modificator));
            }
        }

        public override string ToString()
        {
            return string.Format("{0}={1}", _key, Value);
        }
    }
}
