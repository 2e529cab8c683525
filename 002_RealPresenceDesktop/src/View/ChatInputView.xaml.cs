/*
 * Code-behind for a one-to-one chat screen. It draws a conversation as left- or right-docked
 * bubbles under time headers, turns web addresses and callto, SIP and H.323 addresses in message
 * text into clickable links, and sends typed text through the view model. QueryChatHistory sets
 * the current peer's JID and name, RenderMessages draws the view model's MessageList, and the
 * MessageSended and MessageReceived handlers append single messages only when they belong to that
 * peer. _lastMessageTime is shared by both drawing paths, so a new header appears only when a
 * message is at least five minutes after the previous header. The call button asks the view model
 * to refresh the peer's details, and the call is placed when UpdateChatorInfoFinished fires; back
 * navigation and history deletion return to whichever view opened the chat.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Chator;
using RealPresenceDesktop.XMLAPI.schema;
using System.Text.RegularExpressions;
using System.Diagnostics;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.Model.Preference;
using System.Windows.Media.Animation;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// ChatInputView.xaml 的交互逻辑
    /// </summary>
    public partial class ChatInputView : UserControl
    {
        #region Mem Values Define
        /// <summary>
        /// Created with the control and used as its DataContext once loaded; history, sending,
        /// deletion and chator updates all go through it.
        /// </summary>
        private ChatInputViewModel _viewModel = new ChatInputViewModel();
        /// <summary>
        /// Time of the most recent time header added to the panel, not of the last message. Null
        /// means the next rendered message starts with a header. Shared by RenderMessages and
        /// RenderAppendLastMessage, and reset by ClearMessageContainer.
        /// </summary>
        private DateTime? _lastMessageTime = null;
        /// <summary>
        /// Names the view that opened this chat; NavBackBtn_Click switches on it to decide where to
        /// return.
        /// </summary>
        private OriginalView _fromView;
        /// <summary>
        /// Set by QueryChatHistory. Incoming and sent-message events are compared to it ignoring
        /// case, and it is the JID passed to SendMessage, history deletion and the chat manager.
        /// </summary>
        private string _chatorJID;
        private string _chatorName;
        /// <summary>
        /// Set only by the ContactInfo overload of QueryChatHistory; NavBackBtn_Click hands it to
        /// the contact detail view.
        /// </summary>
        private ContactInfo _chator;
        #endregion


        #region Init
        public ChatInputView()
        {
            InitializeComponent();
            // The delete button and the OK button of the delete confirmation share one localized
            // caption.
            DeleteButton.Content = okButton.Content = StringUtils.GetString("RPD_CONTACT_DELETE");
            callButton.Content = StringUtils.GetString("RPD_DIALPAD_CALL");
            cancelButton.Content = StringUtils.GetString("RPD_CONTACTDETAIL_CANCELBUTTONCONTENT");

            // Subscribed once per instance, so live messages are rendered whenever this control
            // exists; the handlers filter them by _chatorJID.
            _viewModel.MessageSended += new EventHandler<MessageSendedNotifyEventArgs>(_viewModel_MessageSended);
            _viewModel.MessageReceived += new EventHandler<MessageReceivedNotifyEventArgs>(_viewModel_MessageReceived);
        }
        #endregion


        #region Event Handler
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // XAML bindings resolve against the view model only after this assignment.
            this.DataContext = _viewModel;
            // Fires after the UpdateChatorInfo call made by CallButton_Click; the handler places
            // the call.
            _viewModel.UpdateChatorInfoFinished += new EventHandler(_viewModel_UpdateChatorInfoFinished);

            // Each time the view becomes visible, keyboard focus moves into the message box.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ChatInputView_IsVisibleChanged);
        }


        /// <summary>
        /// Second half of the call flow begun in CallButton_Click: it hides the progress overlay
        /// and places the call. The chat manager is first told that the call comes from chat and
        /// which JID it targets. A direct SIP call is made only when SIP is enabled, H.323 is
        /// disabled, the peer is found by JID and the contact itself asks for a direct call.
        /// Otherwise the call goes to the addresses of the device behind the last received message,
        /// with call type and recall choice taken from ViewUtils.
        /// </summary>
        private void _viewModel_UpdateChatorInfoFinished(object sender, EventArgs e)
        {
            UpdateCallAddressGrid.Visibility = System.Windows.Visibility.Hidden;

            ModuleContext.Instance.ChatManager.IsCallFromChat = true;
            ModuleContext.Instance.ChatManager.CallChatorJID = _chatorJID;

            bool shouldMakeCallDirectly = false;
            PreferenceItem enableSIPItem = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_SIP);
            PreferenceItem enableH323Item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_H323);
            ContactInfo contact = ModuleContext.Instance.ChatManager.QueryChatorByJID(_viewModel.ChatJID);
            // bool.Parse accepts only "True" or "False", ignoring case, and throws otherwise, so
            // both preference values must be stored in that form. Example: SIP "True" with H323
            // "False" enters this block; SIP "True" with H323 "True" goes to the device path.
            if ((bool.Parse(enableSIPItem.Value) && !bool.Parse(enableH323Item.Value))
                && contact != null)
            {
                if (contact.ShouldMakeCallDirectely())
                {
                    shouldMakeCallDirectly = true;
                }
            }

            if (shouldMakeCallDirectly)
            {
                // SIP only
                ModuleContext.Instance.PlaceCallAssistant.PlaceCall(CallType.SIP, contact.DialSIPUri, contact.LDAPUserName, false);
            }
            else
            {
                // H323
                DeviceInfo lastRcvMsgAccordingDevice = _viewModel.GetLastRcvMsgAccordingDevice();
                // When no device is known from received messages, nothing is dialed and only a
                // debug line is written.
                if (lastRcvMsgAccordingDevice == null)
                {
                    LogManager.Debug("did not get according device when make call in chat.");
                }
                else
                {
                    // The device's E.164 extension, H.323 alias, H.323 URL, SIP URI and IP address
                    // are handed to PlaceCall together with the chosen call type.
                    AddressInfos infos = new AddressInfos(lastRcvMsgAccordingDevice.E164Ext, lastRcvMsgAccordingDevice.H323Alias, lastRcvMsgAccordingDevice.H323URL,
                        lastRcvMsgAccordingDevice.SIPURI, lastRcvMsgAccordingDevice.IPAddress);
                    CallType callType = ViewUtils.GetCallType();
                    bool needRecall = ViewUtils.GetIfNeedRecall();
                    ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, infos, ChatorName, needRecall);
                }
            }

            // After dialing, the peer's local dial count is raised and the dial pad's LDAP view
            // reloads its frequent-contacts list so the new count shows.
            ModuleContext.Instance.LDAPManager.IncreaseLocalDialCount(contact);
            var parentWindow = ViewUtils.WPFWindow();
            DialPadView dialPad = parentWindow.siderBar.MainPanel;
            dialPad.ldapView.updateLocalFrequentContacts();
        }


        private void ChatInputView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is set through the window's focus scope, so the text box becomes the focused
            // element of the window when the chat appears.
            if (this.IsVisible) FocusManager.SetFocusedElement(ViewUtils.WPFWindow(), messageTextBox);
        }

        void _viewModel_MessageReceived(object sender, MessageReceivedNotifyEventArgs e)
        {
            // The bubbles are built on the application dispatcher's thread; BeginInvoke queues
            // that work and returns without waiting.
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate()
            {
                // check if current view is sending to who
                int resourceNameIndex = e.NewMessage.SenderJID.IndexOf(@"/");
                string senderJID = e.NewMessage.SenderJID;

                // Drops the resource part of a full JID so it can match the bare JID in
                // _chatorJID, e.g. "bob@host/desk" becomes "bob@host".
                if (resourceNameIndex != -1) senderJID = senderJID.Substring(0, resourceNameIndex);

                // Both sides are lowercased, so "Bob@Host" matches "bob@host". Messages from any
                // other peer are not drawn here.
                if (this._chatorJID != null && this._chatorJID.ToLower().Equals(senderJID.ToLower()))
                {
                    RenderAppendLastMessage(e.NewMessage.ReceivedTime, MessageDirection.Receive, e.NewMessage.Message);
                }

            }), null);
        }

        /// <summary>
        /// Appends a just-sent message when the event names the same peer as this view, compared
        /// ignoring case. Unlike the received handler, it draws directly on the thread that raised
        /// the event.
        /// </summary>
        void _viewModel_MessageSended(object sender, MessageSendedNotifyEventArgs e)
        {
            if (this._chatorJID != null && _chatorJID.ToLower() == e.ChatorJID.ToLower())
            {
                RenderAppendLastMessage(e.SendTime, MessageDirection.Send, e.Message);
            }
        }
        #endregion

        #region Mem Functions
        /// <summary>
        /// Resetting _lastMessageTime makes the first message rendered afterwards start with a time
        /// header. RenderMessages and RenderAppendLastMessage only append, so call this before
        /// drawing a different conversation.
        /// </summary>
        public void ClearMessageContainer()
        {
            _lastMessageTime = null;
            messageListStackPanel.Children.Clear();
        }

        /// <summary>
        /// Appends every item of the view model's MessageList in order, then scrolls to the bottom;
        /// a null list adds nothing but still scrolls. Each message becomes a DockPanel holding a
        /// bubble and an empty TextBlock. Because a DockPanel's last child fills the remaining
        /// space, this spacer pushes the bubble to the left edge for received messages and to the
        /// right edge for sent ones.
        /// </summary>
        public void RenderMessages()
        {
            if (_viewModel.MessageList != null)
            {
                foreach (var item in _viewModel.MessageList)
                {
                    // 比较up控件到上一条消息间隔时间，不是当前消息
                    // 因为当前消息到up控件的间隔时间已经加到了上次的up控件上
                    if (needAddTimeGroupControl(item.Time, _lastMessageTime))
                    {
                        // The header's text comes from getMessageTimeGroupString, and its time
                        // becomes the new reference for the five-minute check.
                        SeprateMessageDayControl tm = new SeprateMessageDayControl();
                        tm.messageDayStringTextBlock.Text = this.getMessageTimeGroupString(item.Time);

                        _lastMessageTime = item.Time;
                        messageListStackPanel.Children.Add(tm);
                    }

                    if (item.Direction == MessageDirection.Receive)
                    {
                        DockPanel dp = new DockPanel();

                        ChatBubble bubble = new ChatBubble();
                        // A ChatBubble holds both layouts. Only the receive grid is shown here,
                        // and the message is parsed into links inside that grid's text block.
                        bubble.sendGrid.Visibility = Visibility.Hidden;
                        bubble.receiveGrid.Visibility = Visibility.Visible;
                        RecognizeHyperLinks(bubble.receiveMessageTextBlock, item.Message, true);
                        bubble.Message = item.Message;
                        dp.Children.Add(bubble);
                        DockPanel.SetDock(bubble, Dock.Left);

                        TextBlock nullTextBlock = new TextBlock();
                        nullTextBlock.VerticalAlignment = VerticalAlignment.Stretch;
                        nullTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                        dp.Children.Add(nullTextBlock);
                        DockPanel.SetDock(nullTextBlock, Dock.Right);

                        messageListStackPanel.Children.Add(dp);
                    }
                    else
                    {
                        // Sent messages mirror the received case: the send grid is shown, the
                        // bubble is docked right, the spacer is docked left, and links are drawn
                        // without the receive style.
                        DockPanel dp = new DockPanel();

                        ChatBubble bubble = new ChatBubble();
                        bubble.sendGrid.Visibility = Visibility.Visible;
                        bubble.receiveGrid.Visibility = Visibility.Hidden;
                        RecognizeHyperLinks(bubble.sendMessageTextBlock, item.Message, false);
                        bubble.Message = item.Message;
                        dp.Children.Add(bubble);
                        DockPanel.SetDock(bubble, Dock.Right);

                        TextBlock nullTextBlock = new TextBlock();
                        nullTextBlock.VerticalAlignment = VerticalAlignment.Stretch;
                        nullTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                        dp.Children.Add(nullTextBlock);
                        DockPanel.SetDock(nullTextBlock, Dock.Left);

                        messageListStackPanel.Children.Add(dp);
                    }
                }
            }

            // Scroll to end
            messageListScrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// Adds one message using the same header rule and bubble layout as RenderMessages, and
        /// continues from the same _lastMessageTime, so live messages group with the loaded
        /// history. Example: if history ends with a header at 10:00, a message at 10:04 joins that
        /// group and one at 10:05 adds a new header.
        /// </summary>
        public void RenderAppendLastMessage(DateTime msgTime, MessageDirection msgDirection, string message)
        {
            if (needAddTimeGroupControl(msgTime, _lastMessageTime))
            {
                SeprateMessageDayControl tm = new SeprateMessageDayControl();
                tm.messageDayStringTextBlock.Text = this.getMessageTimeGroupString(msgTime);

                _lastMessageTime = msgTime;
                messageListStackPanel.Children.Add(tm);
            }

            if (msgDirection == MessageDirection.Receive)
            {
                DockPanel dp = new DockPanel();

                ChatBubble bubble = new ChatBubble();
                bubble.sendGrid.Visibility = Visibility.Hidden;
                bubble.receiveGrid.Visibility = Visibility.Visible;
                this.RecognizeHyperLinks(bubble.receiveMessageTextBlock, message, true);
                bubble.Message = message;
                dp.Children.Add(bubble);
                DockPanel.SetDock(bubble, Dock.Left);

                TextBlock nullTextBlock = new TextBlock();
                nullTextBlock.VerticalAlignment = VerticalAlignment.Stretch;
                nullTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                dp.Children.Add(nullTextBlock);
                DockPanel.SetDock(nullTextBlock, Dock.Right);

                messageListStackPanel.Children.Add(dp);
            }
            else
            {
                DockPanel dp = new DockPanel();

                ChatBubble bubble = new ChatBubble();
                bubble.sendGrid.Visibility = Visibility.Visible;
                bubble.receiveGrid.Visibility = Visibility.Hidden;
                RecognizeHyperLinks(bubble.sendMessageTextBlock, message, false);
                bubble.Message = message;
                dp.Children.Add(bubble);
                DockPanel.SetDock(bubble, Dock.Right);

                TextBlock nullTextBlock = new TextBlock();
                nullTextBlock.VerticalAlignment = VerticalAlignment.Stretch;
                nullTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                dp.Children.Add(nullTextBlock);
                DockPanel.SetDock(nullTextBlock, Dock.Left);

                messageListStackPanel.Children.Add(dp);
            }

            // Scroll to bottom
            messageListScrollViewer.ScrollToEnd();
        }

        public void RecognizeHyperLinks(TextBlock textBlock, string message,bool isReceive)
        {
            // 识别链接
            String RegExpUrl = @"((?:(?:https?|ftp|gopher|telnet|file|notes|ms-help):(?://|\\\\)(?:www\.)?|www\.)[\w\d:#@%/;$()~_?\+,\-=\\.&]+)";

            // 创建正则表达式对象
            Regex r = new Regex(RegExpUrl, RegexOptions.IgnorePatternWhitespace);
            MatchCollection mc = r.Matches(message);

            // With no web link found, the whole message goes down the chain unchanged.
            if (mc.Count > 0)
            {

                int begin = 0;
                foreach (Match m in mc)
                {
                    int matchBegin = m.Index;
                    // Length of the plain stretch since the end of the previous match; it is 0
                    // when two links are adjacent or the message starts with a link.
                    int textLength = matchBegin - begin;

                    RecognizeCallToHyperLinks(textBlock, message.Substring(begin, textLength), isReceive);

                    Run run = new Run(message.Substring(m.Index, m.Length));
                    string httpLink = message.Substring(m.Index, m.Length);

                    if (!httpLink.StartsWith("http") &&
                        !httpLink.StartsWith("https") &&
                        !httpLink.StartsWith("ftp") &&
                        !httpLink.StartsWith("file") &&
                        !httpLink.StartsWith("telnet") &&
                        !httpLink.StartsWith("notes") &&
                        !httpLink.StartsWith("ms-help") &&
                        !httpLink.StartsWith("gopher"))
                    {
                        httpLink = string.Format("{0}{1}", @"http://", httpLink);
                    }

                    Uri navigateUri;
                    // Text the regex accepted but Uri rejects is shown as a plain run. It is not
                    // passed to the later parsers, and scanning continues after it.
                    if (!Uri.TryCreate(httpLink, UriKind.Absolute, out navigateUri))
                    {
                        textBlock.Inlines.Add(run);
                        begin = m.Index + m.Length;
                        continue;
                    }

                    Hyperlink hyperlink = new Hyperlink(run) { NavigateUri = navigateUri };

                    // Only received bubbles get the ReceiveHyperLinkStyle resource; links in sent
                    // bubbles keep the default Hyperlink look. FindResource throws if the key
                    // cannot be found.
                    if (isReceive)
                    {
                        Style receiveStyle = this.FindResource("ReceiveHyperLinkStyle") as Style;
                        hyperlink.Style = receiveStyle;
                    }

                    // Opening is done in code because, outside a navigation host, a Hyperlink's
                    // NavigateUri alone does not open anything.
                    hyperlink.RequestNavigate += new RequestNavigateEventHandler(httpHyperLink_RequestNavigate);
                    textBlock.Inlines.Add(hyperlink);

                    begin = m.Index + m.Length;
                }

                // Any text left after the last match also goes down the chain.
                if (begin < message.Length)
                {
                    RecognizeCallToHyperLinks(textBlock, message.Substring(begin, message.Length - begin), isReceive);
                }
            }
            else
            {
                RecognizeCallToHyperLinks(textBlock, message, isReceive);
            }
        }

        public void RecognizeCallToHyperLinks(TextBlock textBlock, string message, bool isReceive)
        {
            // The empty group "(?:)?" matches nothing, so a match is the prefix, the colon and a
            // run of the allowed characters.
            String RegExpCallToUrl = @"((((?i)Callto(?-i)):(?:)?)[\w\d:#@%/;$()~_?\+,\-=\\.&]+)";

            // 创建正则表达式对象
            Regex r = new Regex(RegExpCallToUrl, RegexOptions.IgnorePatternWhitespace);
            MatchCollection mc = r.Matches(message);

            if (mc.Count > 0)
            {

                int begin = 0;
                foreach (Match m in mc)
                {
                    int matchBegin = m.Index;
                    int textLength = matchBegin - begin;

                    RecognizeSIPHyperLinks(textBlock, message.Substring(begin, textLength), isReceive);

                    Run run = new Run(message.Substring(m.Index, m.Length));
                    string httpLink = message.Substring(m.Index, m.Length);

                    Hyperlink hyperlink = new Hyperlink(run);

                    hyperlink.Tag = httpLink;

                    if (isReceive)
                    {
                        Style receiveStyle = this.FindResource("ReceiveHyperLinkStyle") as Style;
                        hyperlink.Style = receiveStyle;
                    }

                    hyperlink.Click += new RoutedEventHandler(callHyperLink_Click);
                    textBlock.Inlines.Add(hyperlink);

                    begin = m.Index + m.Length;
                }

                if (begin < message.Length)
                {
                    RecognizeSIPHyperLinks(textBlock, message.Substring(begin, message.Length - begin), isReceive);
                }
            }
            else
            {
                RecognizeSIPHyperLinks(textBlock, message, isReceive);
            }
        }

        /// <summary>
        /// Third stage, built like the callto stage but for "sip:" in any letter case. Each match,
        /// e.g. "sip:bob@host", becomes a call link tagged with its own text, and gaps go on to
        /// RecognizeH323HyperLinks.
        /// </summary>
        public void RecognizeSIPHyperLinks(TextBlock textBlock, string message, bool isReceive)
        {
            String RegExpSipUrl = @"((((?i)Sip(?-i)):(?:)?)[\w\d:#@%/;$()~_?\+,\-=\\.&]+)";

            // 创建正则表达式对象
            Regex r = new Regex(RegExpSipUrl, RegexOptions.IgnorePatternWhitespace);
            MatchCollection mc = r.Matches(message);

            if (mc.Count > 0)
            {

                int begin = 0;
                foreach (Match m in mc)
                {
                    int matchBegin = m.Index;
                    int textLength = matchBegin - begin;

                    RecognizeH323HyperLinks(textBlock, message.Substring(begin, textLength), isReceive);

                    Run run = new Run(message.Substring(m.Index, m.Length));
                    string httpLink = message.Substring(m.Index, m.Length);

                    Hyperlink hyperlink = new Hyperlink(run);

                    hyperlink.Tag = httpLink;

                    if (isReceive)
                    {
                        Style receiveStyle = this.FindResource("ReceiveHyperLinkStyle") as Style;
                        hyperlink.Style = receiveStyle;
                    }

                    hyperlink.Click += new RoutedEventHandler(callHyperLink_Click);
                    textBlock.Inlines.Add(hyperlink);

                    begin = m.Index + m.Length;
                }

                if (begin < message.Length)
                {
                    RecognizeH323HyperLinks(textBlock, message.Substring(begin, message.Length - begin), isReceive);
                }
            }
            else
            {
                RecognizeH323HyperLinks(textBlock, message, isReceive);
            }
        }

        /// <summary>
        /// Last stage. It makes call links from "H.323:" addresses as the earlier stages do, but
        /// writes every gap and the trailing piece as a plain Run, so all non-link text ends up
        /// here. An empty gap still adds an empty Run.
        /// </summary>
        public void RecognizeH323HyperLinks(TextBlock textBlock, string message, bool isReceive)
        {
            // The dot is escaped, so only a literal "H.323" prefix, in any letter case, starts a
            // match.
            String RegExpH323Url = @"((((?i)H\.323(?-i)):(?:)?)[\w\d:#@%/;$()~_?\+,\-=\\.&]+)";

            // 创建正则表达式对象
            Regex r = new Regex(RegExpH323Url, RegexOptions.IgnorePatternWhitespace);
            MatchCollection mc = r.Matches(message);

            if (mc.Count > 0)
            {

                int begin = 0;
                foreach (Match m in mc)
                {
                    int matchBegin = m.Index;
                    int textLength = matchBegin - begin;

                    Run nonLinkRun = new Run(message.Substring(begin, textLength));
                    textBlock.Inlines.Add(nonLinkRun);

                    Run run = new Run(message.Substring(m.Index, m.Length));
                    string httpLink = message.Substring(m.Index, m.Length);

                    Hyperlink hyperlink = new Hyperlink(run);

                    hyperlink.Tag = httpLink;

                    if (isReceive)
                    {
                        Style receiveStyle = this.FindResource("ReceiveHyperLinkStyle") as Style;
                        hyperlink.Style = receiveStyle;
                    }

                    hyperlink.Click += new RoutedEventHandler(callHyperLink_Click);
                    textBlock.Inlines.Add(hyperlink);

                    begin = m.Index + m.Length;
                }

                if (begin < message.Length)
                {
                    Run nonLinkRun = new Run(message.Substring(begin, message.Length - begin));
                    textBlock.Inlines.Add(nonLinkRun);
                }
            }
            else
            {
                // A message with no H.323 address becomes one plain run.
                Run run = new Run(message);
                textBlock.Inlines.Add(run);
            }
        }

        /// <summary>
        /// Process.Start with a URI string hands it to the shell, which opens the handler
        /// registered for its scheme, such as the default browser for http. Failures are logged and
        /// not rethrown, so a link that cannot be opened leaves the view running.
        /// </summary>
        private void httpHyperLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error while open help website:{0}", e.Uri.ToString()));
                LogManager.Error(ex.Message);
            }
        }


        /// <summary>
        /// Shared click handler of the callto, SIP and H.323 links. Each of these links carries its
        /// matched text in Tag, and that text is dialed.
        /// </summary>
        private void callHyperLink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink == null)
            {
                return;
            }

            autoMakeCallwithString(hyperlink.Tag.ToString());
        }

        /// <summary>
        /// Dials a matched link such as "sip:bob@host". When the protocol is recognized, the
        /// address is also written into the dial pad's address field, and the call is placed with
        /// an empty display name and no recall. An unsupported protocol places no call.
        /// </summary>
        private void autoMakeCallwithString(string input)
        {
            CallType type = CallType.H323;
            string address = string.Empty;

            // The parser overwrites type before it is used; the initial H323 only satisfies
            // definite assignment.
            if (parsetoProtocolandAddress(input, out type, out address))
            {
                DialPadPanel dPanel = ViewUtils.WPFWindow().siderBar.MainPanel.dialpadPanel;
                dPanel.CallAddress = address;

                ModuleContext.Instance.PlaceCallAssistant.PlaceCall(type, address, "", false);
            }
        }

        private bool parsetoProtocolandAddress(string input, out CallType type, out string address)
        {
            bool success = true;
            type = CallType.H323;
            address = string.Empty;

            int indexOfColon = input.IndexOf(':');
            if (indexOfColon < 0)
            {
                return false;
            }

            string protocol = input.Substring(0, indexOfColon);
            if (protocol.ToLower().Equals("sip"))
            {
                type = CallType.SIP;
            }
            else if (protocol.ToLower().Equals("callto") || protocol.ToLower().Equals("h.323"))
            {
                type = CallType.H323;
            }
            else
            {
                LogManager.Debug("parsetoProtocolandAddress -- The protocol is not supported: {0}", protocol);
                success = false;
            }

            // Everything after the first colon is kept, so "sip:bob@host:5060" yields
            // "bob@host:5060".
            address = input.Substring(indexOfColon + 1, input.Length - indexOfColon - 1);

            return success;
        }

        /// <summary>
        /// Builds the header text from the current culture's short date and long time patterns,
        /// with more detail the older the message is. Earlier years show the time, then the full
        /// date. An earlier month of this year shows the date without the year. An earlier day of
        /// this month shows the date alone when more than seven days back, otherwise the date and
        /// time. Today shows only the time. Any other case, such as a date later than today, yields
        /// the empty string.
        /// </summary>
        private string getMessageTimeGroupString(DateTime messageTime)
        {
            string dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            string timeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
            // Drops seconds from the time pattern, e.g. "h:mm:ss tt" becomes "h:mm tt"; a pattern
            // without ":ss" is left unchanged.
            timeFormat = timeFormat.Replace(":ss", "");
            string resultTimeGroupString = string.Empty;

            DateTime now = DateTime.Now;
            if (messageTime.Year < now.Year)
            {
                string dateTimeformat = string.Format(@"{0} {1}", timeFormat, dateFormat);
                resultTimeGroupString = messageTime.ToString(dateTimeformat);
            }
            else if (messageTime.Year == now.Year && messageTime.Month < now.Month)
            {
                // Strips the year and one adjacent separator from whichever end holds them:
                // "yyyy/M/d" loses "yyyy" and then "/", giving "M/d", and "M/d/yyyy" likewise
                // gives "M/d". A pattern with the year at neither end is used as is.
                if (dateFormat.StartsWith(@"y"))
                {
                    while (dateFormat.StartsWith(@"y"))
                    {
                        dateFormat = dateFormat.Substring(1);
                    }
                    dateFormat = dateFormat.Substring(1);
                }
                else if (dateFormat.EndsWith(@"y"))
                {
                    while (dateFormat.EndsWith(@"y"))
                    {
                        dateFormat = dateFormat.Substring(0, dateFormat.Length - 1);
                    }
                    dateFormat = dateFormat.Substring(0, dateFormat.Length - 1);
                }

                resultTimeGroupString = messageTime.ToString(dateFormat);
            }
            else if (messageTime.Year == now.Year && messageTime.Month == now.Month && messageTime.Day < now.Day)
            {
                // Example: today is the 20th. A message from the 10th is 10 days back, so only the
                // date is shown; one from the 15th is 5 days back, so the date and time are shown.
                if (now.Day - messageTime.Day > 7)
                {
                    if (dateFormat.StartsWith(@"y"))
                    {
                        while (dateFormat.StartsWith(@"y"))
                        {
                            dateFormat = dateFormat.Substring(1);
                        }
                        dateFormat = dateFormat.Substring(1);
                    }
                    else if (dateFormat.EndsWith(@"y"))
                    {
                        while (dateFormat.EndsWith(@"y"))
                        {
                            dateFormat = dateFormat.Substring(0, dateFormat.Length - 1);
                        }
                        dateFormat = dateFormat.Substring(0, dateFormat.Length - 1);
                    }

                    resultTimeGroupString = messageTime.ToString(dateFormat);
                }
                else
                {
                    // The same year stripping as above, done before the time is added after the
                    // date.
                    if (dateFormat.StartsWith(@"y"))
                    {
                        while (dateFormat.StartsWith(@"y"))
                        {
                            dateFormat = dateFormat.Substring(1);
                        }
                        dateFormat = dateFormat.Substring(1);
                    }
                    else if (dateFormat.EndsWith(@"y"))
                    {
                        while (dateFormat.EndsWith(@"y"))
                        {
                            dateFormat = dateFormat.Substring(0, dateFormat.Length - 1);
                        }
                        dateFormat = dateFormat.Substring(0, dateFormat.Length - 1);
                    }

                    string isFormat = string.Format(@"{0} {1}", dateFormat, timeFormat);
                    resultTimeGroupString = messageTime.ToString(isFormat);
                }
            }
            else if (messageTime.Year == now.Year && messageTime.Month == now.Month && messageTime.Day == now.Day)
            {
                // On the same day only the shortened time pattern is used, e.g. "14:05".
                resultTimeGroupString = messageTime.ToString(timeFormat);
            }

            return resultTimeGroupString;
        }

        /// <summary>
        /// 判断是否需要添加时间分组控件：
        /// 第一条消息，或与上一个时间分组的间隔不少于5分钟
        /// </summary>
        private bool needAddTimeGroupControl(DateTime messageTime, DateTime? lastMsgTime)
        {
            if (lastMsgTime == null)
            {
                return true;
            }

            // Example: with a header at 10:00, a message at 10:03 gets no header (3 minutes) and
            // one at 10:06 gets a header (6 minutes). The gap is measured from the header's time,
            // so messages sent a minute apart still get a new header every five minutes.
            return (messageTime - lastMsgTime.Value).TotalMinutes >= 5;
        }

        /// <summary>
        /// query chat history
        /// </summary>
        public void QueryChatHistory(ChatMessageGroup chatMsgGroup)
        {
            // The JID is stored in the case given; only the copy passed to the view model is
            // lowercased. _chator keeps any value from an earlier contact-based call.
            _chatorJID = chatMsgGroup.JID;
            _chatorName = chatMsgGroup.ChatName;
            // Nothing is drawn here; RenderMessages draws whatever MessageList then holds.
            _viewModel.QueryChatHistoryMessages(_chatorName, _chatorJID.ToLower());
        }

        /// <summary>
        /// query chat history
        /// </summary>
        public void QueryChatHistory(ContactInfo chator)
        {
            _chator = chator;
            // This contact-based entry lowercases the JID and keeps the contact, so going back can
            // reopen its detail view.
            _chatorJID = chator.LDAPXmppJid.ToLower();
            _chatorName = chator.LDAPUserName;
            _viewModel.QueryChatHistoryMessages(_chatorName, _chatorJID.ToLower());
        }

        /// <summary>
        /// reset special chator person unread message count to 0
        /// </summary>
        public void ResetGroupUnReadMsgCount(string buddyName)
        {
            // The name is passed unchanged to the view model.
            _viewModel.ResetGroupUnReadMsgCount(buddyName);
        }
        #endregion

        #region Dynamic Property

        /// <summary>
        /// Read by NavBackBtn_Click to pick the return target, so whoever opens this view sets it
        /// first.
        /// </summary>
        public OriginalView FromView
        {
            get { return _fromView; }
            set { _fromView = value; }
        }

        /// <summary>
        /// Read-only; filled by QueryChatHistory and used as the display name when calling the last
        /// device.
        /// </summary>
        public string ChatorName
        {
            get { return _chatorName; }
        }
        #endregion


        /// <summary>
        /// Returns to the view named by _fromView, then clears the current chator in the chat
        /// manager. Coming from the LDAP list or a contact's details, this view is hidden and the
        /// dial pad's LDAP tab is activated and focused; for contact details, that contact's detail
        /// page is also reopened with _chator. Otherwise the chat list is shown, in the sidebar
        /// while a call session exists and in the dial pad when none does.
        /// </summary>
        private void NavBackBtn_Click(object sender, RoutedEventArgs e)
        {
            var parentWindow = ViewUtils.WPFWindow();
            DialPadView dialPad = parentWindow.siderBar.MainPanel;

            switch (_fromView)
            {
                case OriginalView.LdapView:
                    this.Visibility = Visibility.Hidden;
                    dialPad.ViewModel.Chat_Focus = false;
                    dialPad.button_Clicked(dialPad._ldapBtn, new RoutedEventArgs());
                    dialPad.ViewModel.Contact_Focus = true;
                    dialPad.activeBtn = dialPad._ldapBtn;
                    break;
                case OriginalView.ContactDetailView:
                    this.Visibility = Visibility.Hidden;
                    dialPad.ViewModel.Chat_Focus = false;
                    dialPad.button_Clicked(dialPad._ldapBtn, new RoutedEventArgs());
                    dialPad.ViewModel.Contact_Focus = true;
                    dialPad.activeBtn = dialPad._ldapBtn;
                    dialPad.ldapContactsDetailView.contactDetailButtonClicked(this, new ContactsDetailInfoArgs(_chator));
                    break;
                case OriginalView.ChatSelectView:
                    // While any call session is active, the chat lists are shown in the sidebar
                    // instead of the dial pad, so the target panel is chosen by that count.
                    if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
                    {
                        ViewUtils.GetSidebar().ShowPanel(ViewUtils.GetSidebar().chatSelectView.Name, true);
                    }
                    else
                    {
                        dialPad.setVisiblePanel(dialPad.chatSelectView);
                    }
                    break;
                default:
                    if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
                    {
                        ViewUtils.GetSidebar().ShowPanel(ViewUtils.GetSidebar().chatView.Name, true);
                    }
                    else
                    {
                        dialPad.setVisiblePanel(dialPad.chatView);
                    }
                    break;
            }

            // Runs after every branch, including when OkButton_Click calls this method after
            // deleting history.
            this.ReSetChatorToChatManager();
        }

        /// <summary>
        /// Passes _chatorJID to the chat manager through the view model. It is paired with
        /// ReSetChatorToChatManager, which NavBackBtn_Click calls on leaving.
        /// </summary>
        public void SetCurrChatorToChatManager()
        {
            _viewModel.SetCurrChatorToChatManager(_chatorJID);
        }

        public void ReSetChatorToChatManager()
        {
            _viewModel.ReSetChatorToChatManager();
        }

        /// <summary>
        /// Shows the chat with a fade. The input box is emptied, this view is made visible, and the
        /// chat list is hidden in whichever container holds it: the sidebar during a call, the dial
        /// pad otherwise. Opacity then animates from 0.3 to 1 over 500 ms.
        /// </summary>
        public void animatedShow()
        {
            LogManager.Debug("ChatInputView::animatedShow enter");
            messageTextBox.Text = string.Empty;
            this.Visibility = Visibility.Visible;


            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                ViewUtils.GetSidebar().chatView.Visibility = Visibility.Hidden;
            }
            else
            {
                var parentWindow = ViewUtils.WPFWindow();
                DialPadView dialPad = parentWindow.siderBar.MainPanel;
                dialPad.chatView.Visibility = Visibility.Hidden;
            }

            Storyboard storyboard = new Storyboard();
            double durationMillionSec = 500;

            DoubleAnimation animationThis = new DoubleAnimation();
            Storyboard.SetTarget(animationThis, this);
            Storyboard.SetTargetProperty(animationThis, new PropertyPath(Window.OpacityProperty)); //animation has effect on the Opacity property//
            animationThis.From = 0.3;
            animationThis.To = 1;
            animationThis.Duration = new Duration(TimeSpan.FromMilliseconds(durationMillionSec));
            storyboard.Children.Add(animationThis);

            // Passing true makes the storyboard controllable; it is begun on this control, which
            // is also its target.
            storyboard.Begin(this, true);
            LogManager.Debug("ChatInputView::animatedShow exit");
        }

        /// <summary>
        /// Empty or whitespace-only text is not sent. Otherwise the untrimmed text goes to the view
        /// model for the current peer and the box is cleared. Focus returns to the box either way.
        /// </summary>
        private void SendMsgButton_Click(object sender, RoutedEventArgs e)
        {
            string message = messageTextBox.Text;
            if (!string.IsNullOrEmpty(message.Trim()))
            {
                _viewModel.SendMessage(_chatorName, _chatorJID, message);
                messageTextBox.Text = string.Empty;
            }

            messageTextBox.Focus();
        }

        /// <summary>
        /// Enter sends at once, and marking the key handled stops the text box from processing it
        /// as well. SendMsgButton_Click does not read its arguments, so null is passed for them.
        /// </summary>
        private void messageTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendMsgButton_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// First step of deleting: shows the confirmation grid and disables the delete button until
        /// OK or Cancel enables it again.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteGrid.Visibility = System.Windows.Visibility.Visible;
            DeleteButton.IsEnabled = false;
        }

        /// <summary>
        /// Confirmed delete: the history for the lowercased JID is removed through the view model,
        /// the confirmation closes, and the view navigates back as if the back button had been
        /// pressed.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteSpecialChatHistory(_chatorJID.ToLower());

            DeleteGrid.Visibility = System.Windows.Visibility.Hidden;
            DeleteButton.IsEnabled = true;

            NavBackBtn_Click(sender, e);
        }

        /// <summary>
        /// Closes the confirmation without deleting anything and enables the delete button again.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteGrid.Visibility = System.Windows.Visibility.Hidden;
            DeleteButton.IsEnabled = true;
        }

        /// <summary>
        /// Starts a call to the peer in two steps. The view model refreshes the peer's information,
        /// then _viewModel_UpdateChatorInfoFinished places the call and hides the overlay shown
        /// here.
        /// </summary>
        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.UpdateChatorInfo();

            // show progress bar when waiting for updated call address
            UpdateCallAddressGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Spins the progress indicator while its Visibility is Visible. A new RotateTransform
        /// centred on the element turns from 0 to 360 degrees every 500 ms without end. Otherwise,
        /// passing null to BeginAnimation removes the animation from the current transform.
        /// </summary>
        void updateAddressProgressBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (updateAddressProgressBar.Visibility == Visibility.Visible)
            {
                // start rotate animation
                RotateTransform rt = new RotateTransform();
                updateAddressProgressBar.RenderTransform = rt;
                updateAddressProgressBar.RenderTransformOrigin = new Point(0.5d, 0.5d);
                double durationMillionSec = 500;

                RPDDoubleAnimation animation = new RPDDoubleAnimation();
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(durationMillionSec));
                animation.From = 0;
                animation.To = 360;
                animation.RepeatBehavior = RepeatBehavior.Forever;
                rt.BeginAnimation(RotateTransform.AngleProperty, animation);
            }
            else
            {
                // stop rotate animation
                RotateTransform rt = updateAddressProgressBar.RenderTransform as RotateTransform;
                if (rt != null)
                {
                    rt.BeginAnimation(RotateTransform.AngleProperty, null);
                }
            }
        }
    }
}
