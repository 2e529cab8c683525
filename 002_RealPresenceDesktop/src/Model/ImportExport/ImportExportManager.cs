using System;
using System.Security;
using System.Text;
using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.ImportExport
{
    /// <summary>
    /// Builds the user profile export: the call log, the local contacts and the user's settings,
    /// each as an XML fragment, or all three under one RPD_Export root.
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
    }
}
