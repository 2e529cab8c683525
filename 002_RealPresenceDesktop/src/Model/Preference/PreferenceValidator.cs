using System;
using System.Collections.Generic;
using System.Xml;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Preference
{
    /// <summary>
    /// Checks a preference store against a defaults file. The file lists
    /// &lt;item name="PREFERENCE_KEY" value="..."/&gt; elements (the format of
    /// Resources/PreferenceInitialValue.xml); names that are no PreferenceKey are skipped.
    /// </summary>
    public class PreferenceValidator
    {
        private readonly ISettingRetriever _retriever;
        private readonly IPreferenceStoreManager _storeManager;
        private readonly string _defaultValueFile;

        public PreferenceValidator(ISettingRetriever retriever, IPreferenceStoreManager storeManager, string defaultValueFile)
        {
            _retriever = retriever;
            _storeManager = storeManager;
            _defaultValueFile = defaultValueFile;
        }

        /// <summary>
        /// Adds every listed key the store lacks, with its default value; present keys keep their
        /// values. Returns false when the file cannot be read.
        /// </summary>
        public bool Validate()
        {
            List<KeyValuePair<PreferenceKey, string>> defaults;
            if (!LoadDefaults(out defaults))
            {
                return false;
            }

            foreach (KeyValuePair<PreferenceKey, string> pair in defaults)
            {
                if (_retriever.GetPreferenceItem(pair.Key) == null)
                {
                    _storeManager.AddPreferenceItem(new PreferenceItem(pair.Key, pair.Value));
                }
            }
            return true;
        }

        /// <summary>
        /// Sets every listed key back to its default value, notifying the item's listeners when the
        /// value changes, and adds listed keys the store lacks. Returns false when the file cannot
        /// be read.
        /// </summary>
        public bool RevertToDefaultValue()
        {
            List<KeyValuePair<PreferenceKey, string>> defaults;
            if (!LoadDefaults(out defaults))
            {
                return false;
            }

            foreach (KeyValuePair<PreferenceKey, string> pair in defaults)
            {
                PreferenceItem item = _retriever.GetPreferenceItem(pair.Key);
                if (item == null)
                {
                    _storeManager.AddPreferenceItem(new PreferenceItem(pair.Key, pair.Value));
                }
                else
                {
                    item.ChangeValueAndNotify(pair.Value, this);
                }
            }
            return true;
        }

        private bool LoadDefaults(out List<KeyValuePair<PreferenceKey, string>> defaults)
        {
            defaults = new List<KeyValuePair<PreferenceKey, string>>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(_defaultValueFile);
                foreach (XmlNode node in doc.GetElementsByTagName("item"))
                {
                    XmlAttribute nameAttribute = node.Attributes["name"];
                    if (nameAttribute == null)
                    {
                        continue;
                    }

                    PreferenceKey key;
                    if (!Enum.TryParse<PreferenceKey>(nameAttribute.Value.Trim(), false, out key) || !Enum.IsDefined(typeof(PreferenceKey), key))
                    {
                        LogManager.Warn(string.Format("PreferenceValidator skips unknown preference {0} in {1}", nameAttribute.Value, _defaultValueFile));
                        continue;
                    }

                    XmlAttribute valueAttribute = node.Attributes["value"];
                    defaults.Add(new KeyValuePair<PreferenceKey, string>(key, valueAttribute != null ? valueAttribute.Value : string.Empty));
                }
            }
            catch (Exception e)
            {
                LogManager.Error("PreferenceValidator failed to read {0}: {1}", _defaultValueFile, e.Message);
                return false;
            }
            return true;
        }
    }
}
