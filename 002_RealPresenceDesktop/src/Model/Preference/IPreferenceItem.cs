using System;

namespace RealPresenceDesktop.Model.Preference
{
    /// <summary>
    /// One preference whose value is changed with notification of its listeners.
    /// </summary>
    public interface IPreferenceItem
    {
        /// <summary>
        /// Sets the value; when it differs from the current one, PreferenceItemChanged is raised with
        /// the given modificator.
        /// </summary>
        void ChangeValueAndNotify(string value, Object modificator = null);
    }
}
