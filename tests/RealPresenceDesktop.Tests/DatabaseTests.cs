using System;
using System.Collections.Generic;
using System.Linq;
using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The client's own database: preferences and the tables behind contacts, call history, chat
    /// and room pairing, each on a fresh database made by start-up's DBManager.Initialize.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly ClientDataFolder _data = new ClientDataFolder();
        private readonly UserPreferenceManager _preferences;

        public DatabaseTests()
        {
            Assert.True(DBManager.Instance.Initialize());
            _preferences = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            Assert.True(_preferences.Init());
            Assert.True(new PreferenceValidator(_preferences.PreferenceRetriever, _preferences.PreferenceStoreManager, @"./Resources/PreferenceInitialValue.xml").Validate());
        }

        public void Dispose()
        {
            _data.Dispose();
        }

        [Fact]
        public void ChangedPreferencesAreStoredAndTheirMediatorFiresOncePerNotify()
        {
            PreferenceNotificationMediator mediator = PreferenceNotificationMediatorManager.Instance.ObserveAmongSettings(
                new List<PreferenceKey> { PreferenceKey.SIP_PROXY_SERVER, PreferenceKey.SIP_TRANSPORT }, _preferences.PreferenceRetriever);
            int fired = 0;
            mediator.SomePreferenceItemChanged += (sender, e) => fired++;
            try
            {
                _preferences.GetPreferenceItem(PreferenceKey.SIP_PROXY_SERVER).ChangeValueAndNotify("proxy.example.test");
                _preferences.GetPreferenceItem(PreferenceKey.SIP_TRANSPORT).ChangeValueAndNotify("TLS");
                Assert.Equal(0, fired);

                PreferenceNotificationMediatorManager.Instance.NotifyChanges();
                PreferenceNotificationMediatorManager.Instance.NotifyChanges();
                Assert.Equal(1, fired);
            }
            finally
            {
                PreferenceNotificationMediatorManager.Instance.FinishUsingMediator(mediator);
            }

            UserPreferenceManager reread = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            Assert.True(reread.Init());
            Assert.Equal("proxy.example.test", reread.GetPreferenceValue(PreferenceKey.SIP_PROXY_SERVER));
            Assert.Equal("TLS", reread.GetPreferenceValue(PreferenceKey.SIP_TRANSPORT));
        }

        [Fact]
        public void LocalContactsAreStoredForTheSignedInUserAndADuplicateReplacesItsRow()
        {
            // ContactInfo watches the merged preferences of ModuleContext. ModuleContext.Initialize
            // cannot run under Mono, so the merge is set up from the user preferences only.
            if (ModuleContext.Instance.PreferenceInflux == null)
            {
                ModuleContext.Instance._preferenceInflux = new PreferenceInflux(null, _preferences.PreferenceRetriever, null, null);
            }

            // LDAPManager switches to the signed-in user's tables, and back on sign-out.
            DBManager.Instance.EnsureContactsTableForSpecificUser("alice");
            try
            {
                IContactsTable contacts = DBManager.Instance.ContactsTable;
                Assert.True(contacts.SetLocalContact(CustomContact("Ann Example", "sip:ann@example.test")));

                // The add-contact view asks first; saving the same contact again replaces its row.
                Assert.True(contacts.IfContactExist(CustomContact("Ann Example", "sip:ann@example.test")));
                Assert.False(contacts.IfContactExist(CustomContact("Cay Example", "sip:cay@example.test")));
                Assert.True(contacts.SetLocalContact(CustomContact("Ann Example", "sip:ann2@example.test")));
                Assert.True(contacts.SetLocalContact(CustomContact("Ben Example", "sip:ben@example.test")));

                ContactInfo[] stored = contacts.SearchLocalContacts().OrderBy(c => c.LDAPUserName).ToArray();
                Assert.Equal(new[] { "Ann Example", "Ben Example" }, stored.Select(c => c.LDAPUserName));
                Assert.All(stored, c => Assert.True(c.IsCustom));
                Assert.Equal("sip:ann2@example.test", Assert.Single(stored[0].Devices).SIPURI);
                Assert.Equal("sip:ben@example.test", Assert.Single(stored[1].Devices).SIPURI);
            }
            finally
            {
                DBManager.Instance.EnsureContactsTableForSpecificUser(string.Empty);
            }
            Assert.Empty(DBManager.Instance.ContactsTable.SearchLocalContacts());
        }

        [Fact]
        public void CallsAreRecordedUnderTheirPartyAndDeletingAnUnknownGroupChangesNothing()
        {
            ICallHistoryTable history = DBManager.Instance.CallHistoryTable;
            DateTime first = new DateTime(2020, 3, 1, 9, 0, 0);
            // CallSessionRecorder stores each ended call like this.
            foreach (CallHistoryDetailInfo call in new[] { Call("Bob", first, 60), Call("Bob", first.AddHours(1), 120) })
            {
                history.InsertDetailInfo(call);
                history.UpdateGroupInfo(call);
            }

            CallHistoryGroupInfo group = Assert.Single(history.GetAllGroupInfos());
            Assert.Equal("Bob", group.DisplayName);
            Assert.Equal(CallType.SIP, group.CallType);
            Assert.Equal(first.AddHours(1), group.LastCallTime);
            CallHistoryDetailInfo[] calls = history.GetAllDetailInfosInGroup(group);
            Assert.Equal(new long[] { 120, 60 }, calls.Select(c => c.Duration));
            Assert.Equal("sip:bob@example.test", calls[0].SIPURI);

            CallHistoryGroupInfo unknown = new CallHistoryGroupInfo { DisplayName = "Nobody", CallType = CallType.SIP, Direction = CallDirection.OutgoingCall };
            history.DeleteGroupInfo(unknown);
            Assert.Equal(2, history.CountOfDetailInfosInGroup(group));

            history.DeleteGroupInfo(group);
            Assert.Empty(history.GetAllGroupInfos());
            Assert.Empty(history.GetAllDetailInfosInGroup(group));
        }

        [Fact]
        public void ChatMessagesAreStoredForTheSignedInUserAndAGroupWithoutJidIsRefused()
        {
            // XMPPManager switches to the signed-in user's tables, and back on sign-out.
            DBManager.Instance.EnsureChatHistoryTableForSpecificUser("alice@example.test");
            try
            {
                IChatHistoryTable chats = DBManager.Instance.ChatHistoryTable;
                DateTime first = new DateTime(2020, 3, 1, 9, 0, 0);
                ChatHistoryGroupInfo group = new ChatHistoryGroupInfo(0, "bob@example.test", "Bob", MessageDirection.Send, first, 0, 0);
                group.LastRcvMsgResourceName = string.Empty;
                Assert.True(chats.InsertGroupInfo(group));
                group = chats.GetChatGroupInfoByJID("bob@example.test");

                Assert.True(chats.InsertDetailInfo(Message(group.ID, "Hello Bob", MessageDirection.Send, first)));
                Assert.True(chats.InsertDetailInfo(Message(group.ID, "Grüße, 你好", MessageDirection.Receive, first.AddMinutes(1))));
                group.LastMsgDirection = MessageDirection.Receive;
                group.LastMsgTime = first.AddMinutes(1);
                group.MsgCount = 2;
                group.UnReadMsgCount = 1;
                group.LastRcvMsgResourceName = "desktop";
                Assert.True(chats.UpdateGroupInfo(group));

                ChatHistoryGroupInfo stored = Assert.Single(chats.GetAllGroupInfos());
                Assert.Equal(new object[] { "Bob", MessageDirection.Receive, 2, 1, "desktop" },
                    new object[] { stored.BuddyName, stored.LastMsgDirection, stored.MsgCount, stored.UnReadMsgCount, stored.LastRcvMsgResourceName });
                List<ChatHistoryDetailInfo> messages = chats.GetAllDetailInfosInGroup(stored);
                Assert.Equal(new[] { "Grüße, 你好", "Hello Bob" }, messages.Select(m => m.Message));
                Assert.Equal(new[] { false, true }, messages.Select(m => m.Readed));

                ChatHistoryGroupInfo noJid = new ChatHistoryGroupInfo(0, null, "Nobody", MessageDirection.Send, first, 0, 0);
                Assert.False(chats.InsertGroupInfo(noJid));
                Assert.Single(chats.GetAllGroupInfos());
            }
            finally
            {
                DBManager.Instance.EnsureChatHistoryTableForSpecificUser(string.Empty);
            }
            Assert.Empty(DBManager.Instance.ChatHistoryTable.GetAllGroupInfos());
        }

        [Fact]
        public void PairedRoomsAreKeptOncePerEndpointNewestFirstAndDeletingAnUnknownPairIsIgnored()
        {
            IPairHistoryTable pairs = DBManager.Instance.PairHistoryTable;
            DateTime first = new DateTime(2020, 3, 1, 9, 0, 0);
            pairs.UpdatePairInfo(new PairHistoryInfo("loc-1", "Room One", "ep-1", "10.0.0.1", "GroupSeries", "Room One EP", first));
            pairs.UpdatePairInfo(new PairHistoryInfo("loc-2", "Room Two", "ep-2", "10.0.0.2", "GroupSeries", "Room Two EP", first.AddHours(1)));
            // Pairing the first room again updates its row.
            pairs.UpdatePairInfo(new PairHistoryInfo("loc-1", "Room One", "ep-1", "10.0.0.9", "GroupSeries", "Room One EP", first.AddHours(2)));

            List<PairHistoryInfo> recent = pairs.GetRecentPairList();
            Assert.Equal(new[] { "loc-1", "loc-2" }, recent.Select(p => p.LocationID));
            Assert.Equal("10.0.0.9", recent[0].EpIP);
            Assert.Equal(first.AddHours(2), recent[0].LastPairTime);

            pairs.DeletePairInfo(new PairHistoryInfo("loc-3", "Room Three", "ep-3", "", "", "", first));
            Assert.Equal(2, pairs.GetRecentPairList().Count);
            pairs.DeletePairInfo(recent[0]);
            Assert.Equal("loc-2", Assert.Single(pairs.GetRecentPairList()).LocationID);
        }

        private static ContactInfo CustomContact(string name, string sipUri)
        {
            DeviceInfo device = new DeviceInfo();
            device.ResourceName = name + " Desktop";
            device.SIPURI = sipUri;
            ContactInfo contact = new ContactInfo();
            contact.LDAPUserName = name;
            contact.IsCustom = true;
            contact.Devices = new[] { device };
            return contact;
        }

        private static CallHistoryDetailInfo Call(string name, DateTime start, long duration)
        {
            CallHistoryDetailInfo call = new CallHistoryDetailInfo();
            call.DisplayName = name;
            call.SIPURI = "sip:bob@example.test";
            call.CallType = CallType.SIP;
            call.CallDirection = CallDirection.OutgoingCall;
            call.StartTime = start;
            call.Duration = duration;
            return call;
        }

        private static ChatHistoryDetailInfo Message(uint groupId, string text, MessageDirection direction, DateTime time)
        {
            ChatHistoryDetailInfo message = new ChatHistoryDetailInfo();
            message.GroupID = groupId;
            message.Message = text;
            message.Direction = direction;
            message.Time = time;
            message.Readed = direction == MessageDirection.Send;
            return message;
        }
    }
}
