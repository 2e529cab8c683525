using RealPresenceDesktop.Model.Preference;
using System.Collections.Generic;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Stores preferences in the database as string key and value pairs.
    /// </summary>
    public interface IDbAccessorForPreference
    {
        /// <summary>
        /// Get all the preference settings from database.
        /// </summary>
        List<KeyValuePair<string, string>> GetAllSettings();

        /// <summary>
        /// Saves a list of pairs and returns success as a bool.
        /// </summary>
        bool SaveSettings(List<KeyValuePair<string, string>> settings);

        bool SaveSetting(KeyValuePair<string, string> setting);
    }
}
