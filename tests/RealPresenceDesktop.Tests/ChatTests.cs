using System;
using RealPresenceDesktop.Model.Chator;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.XMPP;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// Chat messages the XMPP manager passes on, stored per conversation by the chat manager and
    /// counted as unread until the conversation is read.
    /// </summary>
    public class ChatTests : IDisposable
    {
        private readonly IChatManager _chat;
        private readonly IXMPPManager _xmpp;
        private int _received;
        private int _resets;

        public ChatTests()
        {
            ModelHarness.Start();
            _chat = ModuleContext.Instance.ChatManager;
            _xmpp = ModuleContext.Instance.XMPPManager;
            _chat.IsInChatInputView = false;
            _chat.ChatorJID = string.Empty;
            _chat.MessageReceived += (sender, args) => _received++;
            _chat.GroupUnReadMsgCountReseted += (sender, args) => _resets++;
        }

        public void Dispose()
        {
            ModelHarness.Finish();
        }

        /// <summary>
        /// A message arriving: the XMPP manager raises XMPPNewMessageReceived with it (posted to
        /// the UI thread's dispatcher, which does not run here).
        /// </summary>
        private void Receive(string senderJid, string text)
        {
            XMPPMessage message = new XMPPMessage();
            message.SenderJID = senderJid;
            message.Message = text;
            message.ReceivedTime = DateTime.Now;
            ModelHarness.RaiseEvent(_xmpp, "XMPPNewMessageReceived", _xmpp, new XMPPNewMessageReceivedEventArgs(message));
        }

        [Fact]
        public void MessagesAreUnreadUntilTheConversationIsOpenAndThenReset()
        {
            ContactInfo grace = new ContactInfo();
            grace.LDAPUserName = "Grace Hopper";
            grace.LDAPXmppJid = "grace@corp.example";
            Assert.True(ModuleContext.Instance.LDAPManager.SetLocalContact(grace));

            Receive("Grace@corp.example/desk", "hello");
            Receive("grace@corp.example/laptop", "are you there?");

            ChatMessageGroup conversation = Assert.Single(_chat.QueryAllChatHistoryGroups());
            Assert.Equal("grace@corp.example", conversation.JID);
            Assert.Equal("Grace Hopper", conversation.ChatName);
            Assert.Equal(2, conversation.MessageCount);
            Assert.Equal(2, conversation.UnReadMsgCount);
            Assert.Equal("are you there?", conversation.LastMessage);
            Assert.Equal("laptop", _chat.GetLastRcvMsgResourceNameByJID("grace@corp.example"));
            Assert.Equal(2, _received);

            // A message to the conversation on screen is read at once.
            _chat.IsInChatInputView = true;
            _chat.ChatorJID = "grace@corp.example";
            Receive("grace@corp.example/laptop", "never mind");
            conversation = Assert.Single(_chat.QueryAllChatHistoryGroups());
            Assert.Equal(3, conversation.MessageCount);
            Assert.Equal(2, conversation.UnReadMsgCount);

            // The contact view resets the conversation by the contact's name.
            _chat.ResetGroupUnReadMsgCount(grace.LDAPUserName);
            Assert.Equal(0, Assert.Single(_chat.QueryAllChatHistoryGroups()).UnReadMsgCount);
            Assert.Equal(1, _resets);
            // The conversation reads oldest first, as the chat view draws it.
            Assert.Equal(new[] { "hello", "are you there?", "never mind" },
                _chat.QueryChatHistoryDetailInfoByJID("grace@corp.example/desk").ConvertAll(m => m.Message));
        }

        [Fact]
        public void MessagesWithoutSenderOrTextAreDroppedAndAConversationIsDeletedAlone()
        {
            int sent = 0;
            _chat.MessageSended += (sender, args) => sent++;
            Receive(string.Empty, "from nobody");
            _chat.SendMessage("Alan", string.Empty, "to nobody");
            _chat.SendMessage("Alan", "alan@corp.example", string.Empty);
            Assert.Empty(_chat.QueryAllChatHistoryGroups());
            Assert.Equal(0, sent);
            Assert.Equal(0, _received);

            // A sender that is no contact is named after its address, without the directory's
            // "indomain" marker.
            Receive("alan[at]corpindomain@xmpp.corp.example/desk", "hi");
            Receive("edsger@corp.example/lab", "hi too");
            Assert.Equal(2, _chat.QueryAllChatHistoryGroups().Count);
            Assert.Contains(_chat.QueryAllChatHistoryGroups(), g => g.ChatName == "alan[at]corp");

            _chat.ResetGroupUnReadMsgCount("Nobody Known");
            Assert.All(_chat.QueryAllChatHistoryGroups(), g => Assert.Equal(1, g.UnReadMsgCount));
            _chat.DeleteSpecialChatHistory("nobody@corp.example");
            Assert.Equal(2, _chat.QueryAllChatHistoryGroups().Count);

            _chat.DeleteSpecialChatHistory("Edsger@corp.example/lab");
            ChatMessageGroup left = Assert.Single(_chat.QueryAllChatHistoryGroups());
            Assert.Equal("alan[at]corpindomain@xmpp.corp.example", left.JID);
            Assert.Empty(_chat.QueryChatHistoryDetailInfoByJID("edsger@corp.example"));
        }

        [Fact]
        public void OnlyAConnectedCallPutsBackTheConversationOnScreenWhenItCloses()
        {
            _chat.IsInChatInputView = true;
            _chat.ChatorJID = "grace@corp.example";
            // A missed call closes without having connected.
            _chat.RecoverJIDAndIndicatorOutofCall();
            Assert.True(_chat.IsInChatInputView);
            Assert.Equal("grace@corp.example", _chat.ChatorJID);

            // A connected call backs up on connect and puts back on close.
            _chat.BackUpJIDAndIndicatorOutofCall();
            _chat.IsInChatInputView = false;
            _chat.ChatorJID = "ada@corp.example";
            _chat.RecoverJIDAndIndicatorOutofCall();
            Assert.True(_chat.IsInChatInputView);
            Assert.Equal("grace@corp.example", _chat.ChatorJID);
        }
    }
}
