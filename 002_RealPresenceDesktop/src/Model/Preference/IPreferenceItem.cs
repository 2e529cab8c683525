using System;

namespace RealPresenceDesktop.Model.Preference
{
    /// <summary>
    /// One preference: a key, its string value, and the change notification of that value.
    /// </summary>
    public interface IPreferenceItem
    {
        PreferenceKey Key { get; }

        string Value { get; }

        event EventHandler<PreferenceValueChangedEventArgs> PreferenceItemChanged;

        /// <summary>
        /// Sets the value; when it differs from the current one, PreferenceItemChanged is raised with
        /// the given modificator.
        /// </summary>
        void ChangeValueAndNotify(string value, Object modificator = null);
    }
}
