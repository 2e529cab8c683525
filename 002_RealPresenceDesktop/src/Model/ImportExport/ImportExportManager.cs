using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.ImportExport
{
    /// <summary>
    /// Builds the user profile export: the call log, the local contacts and the user's settings,
    /// each as an XML fragment, or all three under one RPD_Export root; and reads such a file back.
    /// </summary>
    public class ImportExportManager
    {
        private static readonly ImportExportManager _instance = new ImportExportManager();

        private ImportExportManager()
        {
        }

        public static ImportExportManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The whole export as an XML document text.
        /// </summary>
        public string GetExportAllXml()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            builder.Append("<RPD_Export>");
            builder.Append(GetCallLogExportXmlString());
            builder.Append(GetLocalContactsExportXmlString());
            builder.Append(GetConfigurationExportXmlString());
            builder.Append("</RPD_Export>");
            return builder.ToString();
        }

        /// <summary>
        /// &lt;CallLogs&gt; with one &lt;CallHistoryGroup&gt; per group, each holding the group's
        /// fields followed by its calls.
        /// </summary>
        public string GetCallLogExportXmlString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<CallLogs>");
            try
            {
                ICallHistoryManager history = CallHistoryManager.Instance;
                CallHistoryGroupInfo[] groups = history.GetGroupInfo();
                if (groups != null)
                {
                    foreach (CallHistoryGroupInfo group in groups)
                    {
                        // The group text opens the element and leaves it open for the calls.
                        builder.Append(group.GetExportXml());
                        CallHistoryDetailInfo[] details = history.GetDetailInfoOfGroup(group);
                        if (details != null)
                        {
                            foreach (CallHistoryDetailInfo detail in details)
                            {
                                builder.Append(detail.GetExportXml());
                            }
                        }
                        builder.Append("</CallHistoryGroup>");
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Error("ImportExportManager cannot read the call log: {0}", e.Message);
            }
            builder.Append("</CallLogs>");
            return builder.ToString();
        }

        /// <summary>
        /// &lt;LocalContacts&gt; with one &lt;LocalContact&gt; per contact in the local list.
        /// </summary>
        public string GetLocalContactsExportXmlString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<LocalContacts>");
            try
            {
                ContactInfo[] contacts = ModuleContext.Instance.LDAPManager.QueryLocalContacts();
                if (contacts != null)
                {
                    foreach (ContactInfo contact in contacts)
                    {
                        if (contact == null)
                        {
                            continue;
                        }
                        if (contact.Devices == null)
                        {
                            contact.Devices = new DeviceInfo[0];
                        }
                        builder.Append(contact.GetExportXml());
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Error("ImportExportManager cannot read the local contacts: {0}", e.Message);
            }
            builder.Append("</LocalContacts>");
            return builder.ToString();
        }

        /// <summary>
        /// &lt;Configurations&gt; with one &lt;item name="KEY" value="..."/&gt; per user setting, the
        /// format of the preference defaults files. Passwords are left out.
        /// </summary>
        public string GetConfigurationExportXmlString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<Configurations>");
            ISettingRetriever settings = ModuleContext.Instance.UserPreferenceRetriever;
            foreach (PreferenceKey key in Enum.GetValues(typeof(PreferenceKey)))
            {
                string name = key.ToString();
                if (name.Contains("PASSWORD"))
                {
                    continue;
                }

                PreferenceItem item = settings.GetPreferenceItem(key);
                if (item == null)
                {
                    continue;
                }

                builder.Append("<item name=\"");
                builder.Append(name);
                builder.Append("\" value=\"");
                builder.Append(SecurityElement.Escape(item.Value ?? string.Empty));
                builder.Append("\"/>");
            }
            builder.Append("</Configurations>");
            return builder.ToString();
        }

        /// <summary>
        /// Reads a file written by the export back into the same stores: its calls into the call
        /// history, its contacts into the local contacts and its settings into the user's
        /// preferences. Returns the text keys of the parts the file held (RPD_EXPORT_CALL_LOG,
        /// RPD_EXPORT_LOCAL_CONTACTS, RPD_EXPORT_CONFIGURATION), or null when it is no export.
        /// </summary>
        public string[] ImportUserProfile(string filePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(filePath, readerSettings))
                {
                    xmlDoc.Load(reader);
                }
            }
            catch (Exception e)
            {
                LogManager.Error("ImportExportManager cannot read {0}: {1}", filePath, e.Message);
                return null;
            }

            XmlElement root = xmlDoc.DocumentElement;
            if (root == null || root.Name != "RPD_Export")
            {
                LogManager.Error("ImportExportManager: {0} is not an export file", filePath);
                return null;
            }

            List<string> imported = new List<string>();
            XmlNode callLogs = root.SelectSingleNode("CallLogs");
            if (callLogs != null)
            {
                ImportCallLogs(callLogs);
                imported.Add("RPD_EXPORT_CALL_LOG");
            }
            XmlNode localContacts = root.SelectSingleNode("LocalContacts");
            if (localContacts != null)
            {
                ImportLocalContacts(localContacts);
                imported.Add("RPD_EXPORT_LOCAL_CONTACTS");
            }
            XmlNode configurations = root.SelectSingleNode("Configurations");
            if (configurations != null)
            {
                ImportConfigurations(configurations);
                imported.Add("RPD_EXPORT_CONFIGURATION");
            }
            return imported.ToArray();
        }

        /// <summary>
        /// Each call not yet in the history is added; its group is created or moved to the later
        /// call time as the recorder does for a call that ended. The export keeps start times to
        /// the second, so a call is known by its name, type, direction and start second.
        /// </summary>
        private void ImportCallLogs(XmlNode callLogs)
        {
            ICallHistoryTable table = DBManager.Instance.CallHistoryTable;
            HashSet<string> known = new HashSet<string>();
            CallHistoryDetailInfo[] existing = table.GetAllDetailInfos();
            if (existing != null)
            {
                foreach (CallHistoryDetailInfo detail in existing)
                {
                    known.Add(CallKey(detail));
                }
            }

            foreach (XmlNode node in callLogs.SelectNodes("CallHistoryGroup/CallHistory"))
            {
                try
                {
                    CallHistoryDetailInfo detail = new CallHistoryDetailInfo();
                    ReadProperties(detail, node);
                    if (!known.Add(CallKey(detail)))
                    {
                        continue;
                    }
                    bool updateGroup = table.NeedUpdateGroupInfo(detail);
                    table.InsertDetailInfo(detail);
                    if (updateGroup)
                    {
                        table.UpdateGroupInfo(detail);
                    }
                }
                catch (Exception e)
                {
                    LogManager.Error("ImportExportManager cannot import a call: {0}", e.Message);
                }
            }
        }

        private static string CallKey(CallHistoryDetailInfo detail)
        {
            return string.Join("|", detail.DisplayName, detail.CallType, detail.CallDirection, detail.StartTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each contact with its devices is made a local contact (a custom one already there is
        /// replaced).
        /// </summary>
        private void ImportLocalContacts(XmlNode localContacts)
        {
            foreach (XmlNode node in localContacts.SelectNodes("LocalContact"))
            {
                try
                {
                    ContactInfo contact = new ContactInfo();
                    ReadProperties(contact, node);
                    List<DeviceInfo> devices = new List<DeviceInfo>();
                    foreach (XmlNode deviceNode in node.SelectNodes("Devices/Device"))
                    {
                        DeviceInfo device = new DeviceInfo();
                        ReadProperties(device, deviceNode);
                        device.AssociateContact = contact;
                        devices.Add(device);
                    }
                    contact.Devices = devices.ToArray();
                    ModuleContext.Instance.LDAPManager.SetLocalContact(contact);
                }
                catch (Exception e)
                {
                    LogManager.Error("ImportExportManager cannot import a contact: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Each &lt;item name="KEY" value="..."/&gt; of a known key is stored, then the change is
        /// passed on to the parts that follow the settings.
        /// </summary>
        private void ImportConfigurations(XmlNode configurations)
        {
            ISettingRetriever settings = ModuleContext.Instance.UserPreferenceRetriever;
            foreach (XmlNode node in configurations.SelectNodes("item"))
            {
                XmlAttribute name = node.Attributes["name"];
                XmlAttribute value = node.Attributes["value"];
                PreferenceKey key;
                if (name == null || value == null || !Enum.TryParse(name.Value, out key) || !Enum.IsDefined(typeof(PreferenceKey), key))
                {
                    continue;
                }

                PreferenceItem item = settings.GetPreferenceItem(key);
                if (item == null)
                {
                    ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(new PreferenceItem(key, value.Value));
                }
                else
                {
                    item.ChangeValueAndNotify(value.Value, null);
                }
            }
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();
        }

        /// <summary>
        /// Sets each property of target named as a child element of node to that element's text,
        /// as the export wrote it. An empty element keeps the property's initial value; elements
        /// without a matching string, number, flag, enum or time property are skipped.
        /// </summary>
        private static void ReadProperties(object target, XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                PropertyInfo property = target.GetType().GetProperty(child.Name);
                string text = child.InnerText;
                if (child.NodeType != XmlNodeType.Element || property == null || !property.CanWrite || string.IsNullOrEmpty(text))
                {
                    continue;
                }

                Type type = property.PropertyType;
                object value;
                if (type == typeof(string))
                {
                    value = text;
                }
                else if (type.IsEnum)
                {
                    value = Enum.Parse(type, text, true);
                }
                else if (type == typeof(DateTime))
                {
                    // Written as local time with its offset (CallHistoryDetailInfo.GetExportXml).
                    value = DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss zzzzz", CultureInfo.CurrentCulture);
                }
                else if (type == typeof(int) || type == typeof(long) || type == typeof(bool))
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                else
                {
                    continue;
                }
                property.SetValue(target, value, null);
            }
        }
    }
}
