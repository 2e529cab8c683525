using System;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;
using RealPresenceDesktop.XMLAPI.schema;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// Local contacts through the directory manager (LDAPManager over ContactsCache), in the
    /// contacts table of the user the provision result signs in.
    /// </summary>
    public class ContactsTests : IDisposable
    {
        private readonly ILDAPManager _ldap;
        private int _localContactsChanged;

        public ContactsTests()
        {
            ModelHarness.Start();
            _ldap = ModuleContext.Instance.LDAPManager;
        }

        public void Dispose()
        {
            ModelHarness.Finish();
        }

        /// <summary>
        /// The management server's provision result, as the directory manager receives it; the
        /// XMPP manager's handler of the same event is left out (it reaches the WPF sign-in view).
        /// </summary>
        private void Provision(ProvisionStatus status, string directoryUser)
        {
            ProvisionSetting result = new ProvisionSetting();
            result.statusCode = status;
            result.LDAPSetting = new LDAPSetting();
            result.LDAPSetting.userName = directoryUser;
            result.LDAPSetting.password = string.Empty;
            result.LDAPSetting.serverAddress = "ldap.corp.example";
            result.LDAPSetting.baseDN = "dc=corp,dc=example";
            result.LDAPSetting.defaultGroup = string.Empty;
            result.XMPPSetting = new XMPPSetting();
            ModelHarness.Events.RaiseTo(_ldap, "ProvisionResultEvent", null, new ProvisionResultEventArgs(result));
        }

        /// <summary>
        /// A contact as the add-contact view builds it: typed in by the user, one device.
        /// </summary>
        private static ContactInfo CustomContact(string name, string e164)
        {
            ContactInfo contact = new ContactInfo();
            contact.IsCustom = true;
            contact.LDAPUserName = name;
            contact.LDAPFirstName = name.Split(' ')[0];
            DeviceInfo device = new DeviceInfo();
            device.ResourceName = "Office_Desktop";
            device.E164Ext = e164;
            device.SIPURI = "sip:" + e164 + "@corp.example";
            contact.Devices = new[] { device };
            return contact;
        }

        [Fact]
        public void ALocalContactIsAddedEditedAndDeletedInTheSignedInUsersTable()
        {
            Provision(ProvisionStatus.ProvisionStatus_Resolved, "corp\\ada");
            _ldap.LocalContactsChanged += (sender, args) => _localContactsChanged++;
            ContactInfo grace = CustomContact("Grace Hopper", "1002");

            Assert.False(_ldap.IfContactExist(grace));
            Assert.True(_ldap.SetLocalContact(grace));
            Assert.True(_ldap.IfContactExist(grace));
            ContactInfo stored = Assert.Single(_ldap.QueryLocalContacts());
            Assert.Equal("Grace Hopper", stored.LDAPUserName);
            Assert.True(stored.IsCustom);
            Assert.Equal("1002", Assert.Single(stored.Devices).E164Ext);

            grace.LDAPTitle = "Rear Admiral";
            grace.Devices[0].SIPURI = "sip:grace@navy.example";
            Assert.True(_ldap.UpdateLocalContact(grace));
            stored = Assert.Single(_ldap.QueryLocalContacts());
            Assert.Equal("Rear Admiral", stored.LDAPTitle);
            Assert.Equal("sip:grace@navy.example", Assert.Single(stored.Devices).SIPURI);

            // Another user, and the signed-out client, have contact lists of their own.
            Provision(ProvisionStatus.ProvisionStatus_Resolved, "corp\\bob");
            Assert.Empty(_ldap.QueryLocalContacts());
            Provision(ProvisionStatus.ProvisionStatus_Unknown, string.Empty);
            Assert.Empty(_ldap.QueryLocalContacts());
            Provision(ProvisionStatus.ProvisionStatus_Resolved, "corp/ada");
            stored = Assert.Single(_ldap.QueryLocalContacts());
            Assert.Equal("Rear Admiral", stored.LDAPTitle);

            int changesBeforeDelete = _localContactsChanged;
            Assert.True(_ldap.DeGenerationContact(stored));
            Assert.Empty(_ldap.QueryLocalContacts());
            Assert.False(_ldap.IfContactExist(grace));
            Assert.Equal(changesBeforeDelete + 1, _localContactsChanged);

            // An edit saved after the contact was deleted changes nothing and tells no one.
            grace.LDAPTitle = "Commodore";
            Assert.False(_ldap.UpdateLocalContact(grace));
            Assert.Empty(_ldap.QueryLocalContacts());
            Assert.Equal(changesBeforeDelete + 1, _localContactsChanged);

            // With integrated login the server may name no directory user: the list is the
            // Windows account's.
            ModelHarness.SetPreference(PreferenceKey.CMA_INTEGRATED_LOGIN, "true");
            Provision(ProvisionStatus.ProvisionStatus_Resolved, null);
            Assert.True(_ldap.SetLocalContact(grace));
            Provision(ProvisionStatus.ProvisionStatus_Resolved, "corp\\" + Environment.UserName);
            Assert.Equal("Commodore", Assert.Single(_ldap.QueryLocalContacts()).LDAPTitle);
        }

        [Fact]
        public void ADirectoryContactMadeLocalBecomesFrequentWhenDialledAndIsDemotedOnce()
        {
            Provision(ProvisionStatus.ProvisionStatus_Resolved, "corp\\ada");
            // A directory entry: not custom, known by its chat address; absent fields hold "(null)".
            ContactInfo directory = new ContactInfo();
            directory.LDAPUserName = "Edsger Dijkstra";
            directory.LDAPXmppJid = "edsger@corp.example";
            DeviceInfo device = new DeviceInfo();
            device.ResourceName = "Lab_Room";
            device.E164Ext = "4001";
            directory.Devices = new[] { device };

            Assert.True(_ldap.SetLocalContact(directory));
            Assert.True(_ldap.SetLocalContact(directory));
            Assert.Single(_ldap.QueryLocalContacts());
            Assert.Empty(_ldap.QueryLocalFrequentContacts());

            Assert.True(_ldap.IncreaseLocalDialCount(directory));
            Assert.True(_ldap.IncreaseLocalDialCount(directory));
            ContactInfo frequent = Assert.Single(_ldap.QueryLocalFrequentContacts());
            Assert.Equal("edsger@corp.example", frequent.LDAPXmppJid);
            Assert.Equal("Edsger Dijkstra", _ldap.SearchContactByJID("edsger@corp.example").LDAPUserName);

            // A frequent contact removed from the frequent list stays a local contact.
            directory.IsFrequent = true;
            Assert.True(_ldap.DeGenerationContact(directory));
            Assert.Empty(_ldap.QueryLocalFrequentContacts());
            Assert.Single(_ldap.QueryLocalContacts());

            directory.IsFrequent = false;
            Assert.True(_ldap.DeGenerationContact(directory));
            Assert.Empty(_ldap.QueryLocalContacts());
        }
    }
}
