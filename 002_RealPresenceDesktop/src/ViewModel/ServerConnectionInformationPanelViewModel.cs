/*
 * Keeps a six-row connection-status panel and the main window's status badges in step with the
 * network and with the CMA, H.323 gatekeeper, SIP and XMPP connections, along with the call
 * settings that govern them. The constructor builds the rows in a fixed order and fills them once.
 * It then subscribes to the connection monitors, the network monitor, the XMPP manager and a
 * preference mediator, and every handler funnels into OnConnectionStatusChanged or one of its
 * parts. That method rewrites each row from the current status indicators and enable flags, then
 * recomputes the displayed number, the sidebar indicator, the connector and server images and the
 * XMPP row. The rows are shared state addressed by position (0 network, 1 my number, 2 CMA, 3
 * H.323, 4 SIP, 5 XMPP), so the order in initInfoList must match every infoList[n] lookup.
 */
using RealPresenceDesktop.Model;
using RealPresenceDesktop.XMLAPI.schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.ServerConnectionInformation;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.Preference;
using System.Windows;
using RealPresenceDesktop.Model.XMPP;



namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// Besides its own bindable properties, this view model writes straight into the main window's
    /// sidebar and nav bar through ViewUtils.WPFWindow(). That happens during construction already,
    /// so the window must be reachable before an instance is created.
    /// </summary>
    public class ServerConnectionInformationPanelViewModel : CallSessionViewModelBase
    {
        int localComputerImageIndex = 0;
        string localComputerName = "RealPresence Desktop";
        int connectLineImageIndex = 0;
        int serverImageIndex = 0;
        /// <summary>
        /// Resolved from the string resources once, when the view model is created.
        /// </summary>
        string serverName = StringUtils.GetString("RPD_CONN_SERVICE");
        /// <summary>
        /// Rows shown in the panel, addressed by fixed index in every handler. A list put in
        /// through InfoList must therefore hold at least six rows in initInfoList's order.
        /// </summary>
        List<ServerConnectionInformationListItem> infoList = new List<ServerConnectionInformationListItem>();
        /// <summary>
        /// Holds the mediator returned by ObserveAmongSettings, whose SomePreferenceItemChanged
        /// event drives OnServerSettingChanged.
        /// </summary>
        PreferenceNotificationMediator _preferenceNotificationMediator = null;


        /// <summary>
        /// Order matters: initInfoList creates the six rows and fills them from current state
        /// before registerEvents subscribes anything. No handler can therefore index infoList
        /// before it holds all rows.
        /// </summary>
        public ServerConnectionInformationPanelViewModel()
        {
            initInfoList();
            registerEvents();
        }

        /// <summary>
        /// Hooks every source that can change what the panel shows. The three server indicators and
        /// the network monitor share one handler, which runs a full refresh. XMPP changes refresh
        /// only the XMPP row and the sidebar indicator. A dialing preference change refreshes only
        /// the number row and the active marks.
        /// </summary>
        protected override void registerEvents()
        {
            ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.ConnectionStatusChanged +=
                new EventHandler(onServerConnectionStatusChanged);
            ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus.ConnectionStatusChanged +=
                new EventHandler(onServerConnectionStatusChanged);
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged +=
                new EventHandler(onServerConnectionStatusChanged);
            ModuleContext.Instance.NetworkMonitor.NetworkStatusChanged +=
                new EventHandler(onServerConnectionStatusChanged);

            // The dialing preference comes from UserPreferenceRetriever, while the enable flags
            // and numbers elsewhere are read from PreferenceInfluxRetriever.
            PreferenceItem dpref = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.DIALING_PREFERENCE);
            dpref.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(item_PreferenceItemChanged);
            ModuleContext.Instance.XMPPManager.XMPPConnectStatusChanged +=
                new EventHandler<XMPPConnectStatusChangedEventArgs>(XMPPManager_XMPPConnectStatusChanged);

            //Receive the change of the server settings which are in the infos panel.
            List<PreferenceKey> observedSettings = new List<PreferenceKey>();
            // These keys are the settings that decide which branch each row takes in
            // OnConnectionStatusChanged: the protocol enables, the gatekeeper and SIP server
            // registration settings, the CMA enable, and the dialing preference that picks the
            // active protocol.
            observedSettings.Add(PreferenceKey.ENABLE_H323);
            observedSettings.Add(PreferenceKey.GK_SERVER_REGISTRATION);

            observedSettings.Add(PreferenceKey.ENABLE_SIP);
            observedSettings.Add(PreferenceKey.SIP_SERVER_REGISTRATION);
            observedSettings.Add(PreferenceKey.ENABLE_CMA);
            observedSettings.Add(PreferenceKey.DIALING_PREFERENCE);

            // The mediator raises SomePreferenceItemChanged when any of the listed keys changes,
            // as read through PreferenceInfluxRetriever, and that triggers a full refresh.
            _preferenceNotificationMediator =
                PreferenceNotificationMediatorManager.Instance.ObserveAmongSettings(observedSettings, ModuleContext.Instance.PreferenceInfluxRetriever);
            _preferenceNotificationMediator.SomePreferenceItemChanged += new EventHandler(OnServerSettingChanged);

            base.registerEvents();
        }

        /// <summary>
        /// Only the number row, the window numbers and the active marks on rows 3 and 4 depend on
        /// the dialing preference, so the other rows are left as they are.
        /// </summary>
        private void item_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            // Row 1 is the number row created second in initInfoList.
            UpdateMyNumber(infoList[1]);
        }

        /// <summary>
        /// Shared handler for the SIP, gatekeeper, CMA and network events. The sender and arguments
        /// are ignored because each refresh rereads all state.
        /// </summary>
        void onServerConnectionStatusChanged(object sender, EventArgs e)
        {
            LogManager.DebugMethodEnter();
            // The network monitor's signal timer raises its change on a pool thread; the rows
            // update the window's status images, so they change on the UI thread.
            RunOnUIThread(OnConnectionStatusChanged);
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Runs the refresh directly on the thread that raised the setting change, unlike the
        /// connection-status handler, which passes it to RunOnUIThread.
        /// </summary>
        void OnServerSettingChanged(object sender, EventArgs args)
        {
            LogManager.DebugMethodEnter();
            OnConnectionStatusChanged();
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Rebuilds every row from current state. With no network (NetworkConnectionInfo null), all
        /// rows after the IP row are shown disabled and the window numbers fall back to the local
        /// IP. Otherwise H.323 and SIP each take one of three states: disabled when the protocol is
        /// off, unregistered with image 2 when no server is configured, or the live indicator
        /// state. CMA has only disabled or live.
        /// </summary>
        void OnConnectionStatusChanged()
        {
            LogManager.DebugMethodEnter();
            // The IP row is refreshed first and in both branches, since it applies even without a
            // network.
            UpdateMyIP(infoList[0]);
            // The XMPP row's visibility is not touched in this branch, only its image and text.
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                DisableInfoListItem(infoList[1]);
                DisableInfoListItem(infoList[2]);
                DisableInfoListItem(infoList[3]);
                DisableInfoListItem(infoList[4]);
                DisableInfoListItem(infoList[5]);
                UpdateIndicatorImage();
                updateLocalComputerImage();
                updateConnectorImage();
                updateServerImage();

                // UpdateMyNumber is not run in this branch, so the sidebar and nav bar numbers are
                // set to the bare IP here instead.
                ViewUtils.WPFWindow().siderBar.MainPanel.MyNumber = NetworkUtil.GetIPAddress();
                ViewUtils.WPFWindow().navBar.SetUserNumber(NetworkUtil.GetIPAddress());

            }
            else
            {
                ISettingRetriever sr = ModuleContext.Instance.PreferenceInfluxRetriever;

                LogManager.Debug("ServerConnectionInformationPanelViewModel::OnConnectionStatusChanged, Update CMAServerConnectionStatus");
                // CMA has no separate registration setting, so once enabled its row follows the
                // CMA indicator directly. The XMPP row is shown only when CMA is enabled and the
                // XMPP manager allows IM; it is collapsed when CMA is disabled.
                if (IsCmaEnabled)
                {
                    IServerConnectionStatusIndicator _cmaStatusIndicator = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus;
                    LogManager.Debug("CMAServerConnectionStatus :: {0},{1}",
                        _cmaStatusIndicator.Status, _cmaStatusIndicator.ServerAddress);
                    if (_cmaStatusIndicator.ErrorMessage != null)
                    {
                        LogManager.Debug("CMAServerConnectionStatus::ErrorMessage");
                        LogManager.Debug(_cmaStatusIndicator.ErrorMessage.Dump());
                    }
                    UpdateConnectionInfoListItem(infoList[2],
                        _cmaStatusIndicator);
                    if (ModuleContext.Instance.XMPPManager.AllowIM)
                    {
                        infoList[5].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        infoList[5].Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    DisableInfoListItem(infoList[2]);
                    infoList[5].Visibility = Visibility.Collapsed;
                }

                LogManager.Debug("ServerConnectionInformationPanelViewModel::OnConnectionStatusChanged, Update GkServerConnectionStatus");
                // Example: H.323 enabled with GK_SERVER_REGISTRATION false gives row 3 the
                // unregistered text with image 2, the same image as a disabled row, because no
                // gatekeeper is expected. A configured gatekeeper that is disconnected goes
                // through UpdateConnectionInfoListItem instead and shows image 1.
                if (IsH323Enabled)
                {
                    if (IsH323GkSpecified)
                    {
                        IServerConnectionStatusIndicator _gkStatusIndicator =
                            ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus;
                        LogManager.Debug("GkServerConnectionStatus :: {0},{1}",
                            _gkStatusIndicator.Status, _gkStatusIndicator.ServerAddress);
                        if (_gkStatusIndicator.ErrorMessage != null)
                        {
                            LogManager.Debug("GkServerConnectionStatus::ErrorMessage");
                            LogManager.Debug(_gkStatusIndicator.ErrorMessage.Dump());
                        }
                        UpdateConnectionInfoListItem(infoList[3],
                            _gkStatusIndicator);
                    }
                    else
                    {
                        // true marks the unregistered state as expected, which selects image 2
                        // rather than the failure image.
                        UnregisterInfoListItem(infoList[3], true);
                    }
                }
                else
                {
                    DisableInfoListItem(infoList[3]);
                }

                LogManager.Debug("ServerConnectionInformationPanelViewModel::OnConnectionStatusChanged, Update SipServerConnectionStatus");
                // Same three-way choice for SIP on row 4, keyed on ENABLE_SIP and
                // SIP_SERVER_REGISTRATION.
                if (IsSipEnabled)
                {
                    if (IsSipServerSpecified)
                    {
                        IServerConnectionStatusIndicator _sipStatusIndicator =
                            ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus;
                        LogManager.Debug("SipServerConnectionStatus :: {0},{1}",
                            _sipStatusIndicator.Status, _sipStatusIndicator.ServerAddress);

                        if (_sipStatusIndicator.ErrorMessage != null)
                        {
                            LogManager.Debug("SipServerConnectionStatus::ErrorMessage");
                            LogManager.Debug(_sipStatusIndicator.ErrorMessage.Dump());
                        }
                        UpdateConnectionInfoListItem(infoList[4],
                        _sipStatusIndicator);
                    }
                    else
                    {
                        UnregisterInfoListItem(infoList[4], true);
                    }
                }
                else
                {
                    DisableInfoListItem(infoList[4]);
                }

                // Runs after the server rows are updated. The window-level images are then
                // recomputed from the same flags and indicators, and the XMPP row is filled last,
                // after its visibility was decided above.
                UpdateMyNumber(infoList[1]);
                UpdateIndicatorImage();
                updateLocalComputerImage();
                updateConnectorImage();
                updateServerImage();
                updateXMPPServerInfo();
                LogManager.DebugMethodExit();
            }
        }

        /// <summary>
        /// Maps one indicator onto one row. Image 0 means connected, and 1 means connecting or a
        /// failure; image 2 is set by the disable and unregister helpers. A status outside the
        /// three cases below leaves the row as it was, and a null argument returns with no change.
        /// </summary>
        void UpdateConnectionInfoListItem(ServerConnectionInformationListItem item, IServerConnectionStatusIndicator indicator)
        {
            LogManager.Debug("ServerConnectionInformationPanelViewModel::UpdateConnectionInfoListItem enter");
            if (indicator == null || item == null)
                return;

            LogManager.Debug("ServerConnectionInformationPanelViewModel::UpdateConnectionInfoListItem::switch enter");
            switch (indicator.Status)
            {
                case ServerConnectionStatus.Connected:
                    LogManager.Debug("ServerConnectionInformationPanelViewModel::UpdateConnectionInfoListItem::switch：case connected enter");
                    item.IndicatorImageIndex = 0;
                    string server = indicator.ServerAddress;
                    if (server != null && server.IndexOf("@") >= 0)
                    {
                        server = server.Substring(0, server.IndexOf("@"));
                    }
                    item.Body = server;
                    item.Description = null;
                    break;
                case ServerConnectionStatus.Connecting:
                    LogManager.Debug("ServerConnectionInformationPanelViewModel::UpdateConnectionInfoListItem::switch：case Connecting enter");
                    // Connecting shares image 1 with failures; only the body text tells them
                    // apart.
                    item.IndicatorImageIndex = 1;
                    item.Body = StringUtils.GetString("RPD_CONN_CONNECTING");
                    item.Description = null;
                    break;
                case ServerConnectionStatus.Disconnected:
                    LogManager.Debug("ServerConnectionInformationPanelViewModel::UpdateConnectionInfoListItem::switch：case Disconnected enter");
                    item.IndicatorImageIndex = 1;
                    // A disconnect that carries an error shows the brief text as the body and the
                    // detail as the description. Without an error the row reads unregistered with
                    // failure image 1, unlike the not-configured case, which uses image 2.
                    if (indicator.ErrorMessage != null)
                    {
                        item.Body = indicator.ErrorMessage.BreifMessage;
                        item.Description = indicator.ErrorMessage.DetailMessage;
                    }
                    else
                    {
                        UnregisterInfoListItem(item, false);
                    }
                    break;
            }
            LogManager.Debug("ServerConnectionInformationPanelViewModel::UpdateConnectionInfoListItem exit");
        }

        /// <summary>
        /// isExpected picks the image. true (no server configured, or XMPP not connected) gives 2,
        /// the same as a disabled row. false (a registered server that dropped without an error)
        /// gives 1.
        /// </summary>
        void UnregisterInfoListItem(ServerConnectionInformationListItem item, bool isExpected)
        {
            if (isExpected)
            {
                item.IndicatorImageIndex = 2;
            }
            else
            {
                item.IndicatorImageIndex = 1;
            }
            item.Body = StringUtils.GetString("RPD_CONN_UNREGISTERED");
            item.Description = null;
        }

        /// <summary>
        /// Shared look for a feature that is switched off or cut off by a missing network: image 2,
        /// the disabled text and no description.
        /// </summary>
        void DisableInfoListItem(ServerConnectionInformationListItem item)
        {
            item.IndicatorImageIndex = 2;
            item.Body = StringUtils.GetString("RPD_CONN_DISABLED");
            item.Description = null;
        }

        /// <summary>
        /// Works out two numbers. _myNumber, for the sidebar and nav bar, follows the dialing
        /// preference: the preferred protocol's identity is used when its server is connected, else
        /// the other protocol's, else the local IP. myNumber, for the row body, follows which
        /// servers are connected and lists both when both are. The method also moves the active
        /// mark between the H.323 and SIP row titles.
        /// </summary>
        void UpdateMyNumber(ServerConnectionInformationListItem item)
        {

            ISettingRetriever sr = ModuleContext.Instance.PreferenceInfluxRetriever;

            if ((!IsH323Enabled) && (!IsSipEnabled))
            {
                DisableInfoListItem(item);
            }

            // Starts as the local IP and keeps it when neither protocol has a connected server.
            string _myNumber = NetworkUtil.GetIPAddress();

            // The H.323 call type tries the gatekeeper first; any other call type tries SIP first.
            CallType _calltype = ViewUtils.GetCallType();
            IServerConnectionStatusIndicator _gkStatusIndicator = ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus;
            IServerConnectionStatusIndicator _sipStatusIndicator = ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus;

            // On the H.323 side the E.164 number wins over the alias, and the IP is used when both
            // are missing or empty. On the SIP side the SIP user name is used, else the IP.
            if (_calltype == CallType.H323)
            {
                if ((IsH323Enabled) && (_gkStatusIndicator.Status == ServerConnectionStatus.Connected))
                {
                    PreferenceItem _e164Number = sr.GetPreferenceItem(PreferenceKey.H323_E164_NUMBER);
                    PreferenceItem _h323Alias = sr.GetPreferenceItem(PreferenceKey.H323_ALIAS);
                    if (_e164Number != null && !string.IsNullOrEmpty(_e164Number.Value))
                    {
                        _myNumber = _e164Number.Value;
                    }
                    else if (_h323Alias != null && !string.IsNullOrEmpty(_h323Alias.Value))
                    {
                        _myNumber = _h323Alias.Value;
                    }
                    else
                    {
                        _myNumber = NetworkUtil.GetIPAddress();
                    }
                }
                else if ((IsSipEnabled) && (_sipStatusIndicator.Status == ServerConnectionStatus.Connected))
                {
                    PreferenceItem _sipUserName = sr.GetPreferenceItem(PreferenceKey.SIP_USERNAME);
                    if (_sipUserName != null && !string.IsNullOrEmpty(_sipUserName.Value))
                    {
                        _myNumber = _sipUserName.Value;
                    }
                    else
                    {
                        _myNumber = NetworkUtil.GetIPAddress();
                    }
                }
            }
            else
            {
                // Mirror image of the branch above, with SIP checked before the gatekeeper.
                if ((IsSipEnabled) && (_sipStatusIndicator.Status == ServerConnectionStatus.Connected))
                {
                    PreferenceItem _sipUserName = sr.GetPreferenceItem(PreferenceKey.SIP_USERNAME);
                    if (_sipUserName != null && !string.IsNullOrEmpty(_sipUserName.Value))
                    {
                        _myNumber = _sipUserName.Value;
                    }
                    else
                    {
                        _myNumber = NetworkUtil.GetIPAddress();
                    }
                }
                else if ((IsH323Enabled) && (_gkStatusIndicator.Status == ServerConnectionStatus.Connected))
                {
                    PreferenceItem _e164Number = sr.GetPreferenceItem(PreferenceKey.H323_E164_NUMBER);
                    PreferenceItem _h323Alias = sr.GetPreferenceItem(PreferenceKey.H323_ALIAS);
                    if (_e164Number != null && !string.IsNullOrEmpty(_e164Number.Value))
                    {
                        _myNumber = _e164Number.Value;
                    }
                    else if (_h323Alias != null && !string.IsNullOrEmpty(_h323Alias.Value))
                    {
                        _myNumber = _h323Alias.Value;
                    }
                    else
                    {
                        _myNumber = NetworkUtil.GetIPAddress();
                    }
                }


            }

            // The row body is computed separately from the call type. Example: gatekeeper and SIP
            // both connected, with E.164 '2001' and SIP user name 'room5', give
            // '2001(H.323)\nroom5(SIP)', which shows as two lines. Gatekeeper alone gives plain
            // '2001'.
            string myNumber = NetworkUtil.GetIPAddress();
            // Connected here needs only the protocol enable flag and a Connected indicator; the
            // registration settings are not read.
            bool isGKConnected = (IsH323Enabled) && (_gkStatusIndicator.Status == ServerConnectionStatus.Connected);
            bool isSipConnected = (IsSipEnabled) && (_sipStatusIndicator.Status == ServerConnectionStatus.Connected);
            if (isGKConnected && !isSipConnected)
            {
                PreferenceItem e164Number = sr.GetPreferenceItem(PreferenceKey.H323_E164_NUMBER);
                PreferenceItem h323Alias = sr.GetPreferenceItem(PreferenceKey.H323_ALIAS);
                if (e164Number != null && !string.IsNullOrEmpty(e164Number.Value))
                {
                    myNumber = e164Number.Value;
                }
                else if (h323Alias != null && !string.IsNullOrEmpty(h323Alias.Value))
                {
                    myNumber = h323Alias.Value;
                }
                else
                {
                    myNumber = NetworkUtil.GetIPAddress();
                }
            }
            else if (!isGKConnected && isSipConnected)
            {
                PreferenceItem sipUserName = sr.GetPreferenceItem(PreferenceKey.SIP_USERNAME);
                if (sipUserName != null && !string.IsNullOrEmpty(sipUserName.Value))
                {
                    myNumber = sipUserName.Value;
                }
                else
                {
                    myNumber = NetworkUtil.GetIPAddress();
                }
            }
            else if (isGKConnected && isSipConnected)
            {
                PreferenceItem e164Number = sr.GetPreferenceItem(PreferenceKey.H323_E164_NUMBER);
                PreferenceItem h323Alias = sr.GetPreferenceItem(PreferenceKey.H323_ALIAS);
                if (e164Number != null && !string.IsNullOrEmpty(e164Number.Value))
                {
                    // When both are connected each identity gets a protocol suffix, so the two
                    // lines can be told apart.
                    myNumber = e164Number.Value + "(H.323)";
                }
                else if (h323Alias != null && !string.IsNullOrEmpty(h323Alias.Value))
                {
                    myNumber = h323Alias.Value + "(H.323)";
                }
                else
                {
                    myNumber = NetworkUtil.GetIPAddress() + "(H.323)";
                }

                PreferenceItem sipUserName = sr.GetPreferenceItem(PreferenceKey.SIP_USERNAME);
                if (sipUserName != null && !string.IsNullOrEmpty(sipUserName.Value))
                {
                    myNumber = myNumber + "\n" + sipUserName.Value + "(SIP)";
                }
                else
                {
                    myNumber = myNumber + "\n" + NetworkUtil.GetIPAddress() + "(SIP)";
                }
            }

            // The number row gets image 0 and the body computed above, with the description
            // cleared.
            item.IndicatorImageIndex = 0;
            item.Body = myNumber;
            item.Description = null;

            // The mark is the localized active text in parentheses with a leading space. Each
            // title is stripped of it before it is appended, so a title T reads as T plus one copy
            // of the mark however often this runs.
            string active = " (" + StringUtils.GetString("RPD_CONN_ACTIVE") + ")";
            // With either protocol enabled, the call type chooses the marked row (row 3 for H.323,
            // otherwise row 4) and the other row loses the mark. With neither enabled, both marks
            // are removed.
            if (IsH323Enabled || IsSipEnabled)
            {
                if (_calltype == CallType.H323)
                {
                    ServerConnectionInformationListItem h323i = infoList[3];
                    if (h323i.Title.Contains(active))
                    {
                        h323i.Title = h323i.Title.Replace(active, "");
                    }
                    h323i.Title = h323i.Title + active;
                    ServerConnectionInformationListItem sipi = infoList[4];
                    if (sipi.Title.Contains(active))
                    {
                        sipi.Title = sipi.Title.Replace(active, "");
                    }
                }
                else
                {
                    ServerConnectionInformationListItem sipi = infoList[4];
                    if (sipi.Title.Contains(active))
                    {
                        sipi.Title = sipi.Title.Replace(active, "");
                    }
                    sipi.Title = sipi.Title + active;
                    ServerConnectionInformationListItem h323i = infoList[3];
                    if (h323i.Title.Contains(active))
                    {
                        h323i.Title = h323i.Title.Replace(active, "");
                    }
                }
            }
            else
            {
                ServerConnectionInformationListItem h323i = infoList[3];
                if (h323i.Title.Contains(active))
                {
                    h323i.Title = h323i.Title.Replace(active, "");
                }
                ServerConnectionInformationListItem sipi = infoList[4];
                if (sipi.Title.Contains(active))
                {
                    sipi.Title = sipi.Title.Replace(active, "");
                }
            }

            // The window shows the call-type-based number, not the row's combined two-protocol
            // text.
            ViewUtils.WPFWindow().siderBar.MainPanel.MyNumber = _myNumber;
            ViewUtils.WPFWindow().navBar.SetUserNumber(_myNumber);
        }

        /// <summary>
        /// Sets the sidebar indicator to 3 with no network, or to 2 when neither H.323 nor SIP is
        /// enabled. Otherwise it is 0 when every required connection is up and 1 when one is not. A
        /// protocol that is disabled or has no server configured counts as connected, so only
        /// configured servers can pull the indicator down.
        /// </summary>
        void UpdateIndicatorImage()
        {
            // No network   set to disconnected.
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IndicatorImageIndex = 3;
            }
            // Neither H323 or SIP is enabled, set to limited.
            else if ((!IsH323Enabled) && (!IsSipEnabled))
            {
                ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IndicatorImageIndex = 2;
            }
            else
            {
                // SIP or H323 is enabled so check whether the server connections are up.
                bool isSipConnected = false; ;
                bool isH323Connected = false; ;
                bool isCMAConnected = false;

                if ((!IsSipServerSpecified) || (!IsSipEnabled))
                {
                    isSipConnected = true;
                }
                else
                {
                    isSipConnected = ((ServerConnectionStatus.Connected == ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.Status));
                    // The sidebar's activity indicator is shown while the server is still
                    // connecting and hidden for any other status.
                    if (ServerConnectionStatus.Connecting == ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.Status)
                    {
                        ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.ActivityIndicatorVisibility = Visibility.Visible;
                    }
                    else
                    {
                        ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.ActivityIndicatorVisibility = Visibility.Collapsed;
                    }
                }

                if ((!IsH323GkSpecified) || (!IsH323Enabled))
                {
                    isH323Connected = true;
                }
                else
                {
                    isH323Connected = ((ServerConnectionStatus.Connected == ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus.Status));
                    if (ServerConnectionStatus.Connecting == ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus.Status)
                    {
                        ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.ActivityIndicatorVisibility = Visibility.Visible;
                    }
                    else
                    {
                        ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.ActivityIndicatorVisibility = Visibility.Collapsed;
                    }
                }

                // A disabled CMA counts as connected. An enabled, connected CMA counts as up only
                // if IM and the XMPP directory are both on and XMPP is connected; in every other
                // case it stays false.
                if (IsCmaEnabled)
                {
                    if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == ServerConnectionStatus.Connected)
                    {
                        if (ModuleContext.Instance.XMPPManager.AllowIM && ModuleContext.Instance.XMPPManager.EnableXMPPDirectory)
                        {
                            isCMAConnected = ModuleContext.Instance.XMPPManager.IsConnected;
                        }
                    }
                    else
                    {
                        isCMAConnected = false;
                    }
                }
                else
                {
                    isCMAConnected = true;
                }

                bool isConnected = false;
                // CMA and XMPP state join the result only when the XMPP manager allows IM.
                // Example: SIP connected, no gatekeeper configured, CMA enabled and connected,
                // directory on and XMPP down gives index 1 when AllowIM is true, and 0 when
                // AllowIM is false.
                if (ModuleContext.Instance.XMPPManager.AllowIM)
                {
                    isConnected = isSipConnected && isH323Connected && isCMAConnected;
                }
                else
                {
                    isConnected = isSipConnected && isH323Connected;
                }

                if (isConnected == false)
                {
                    ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IndicatorImageIndex = 1;
                }
                else
                {
                    ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.IndicatorImageIndex = 0;

                }
            }
        }

        void UpdateMyIP(ServerConnectionInformationListItem item)
        {
            item.Body = NetworkUtil.GetIPAddress();
            if (item.Body.Equals("0.0.0.0"))
            {
                item.IndicatorImageIndex = 2;
            }
            else
            {
                item.IndicatorImageIndex = 0;
            }
            item.Description = null;
        }

        /// <summary>
        /// XMPP changes touch only the XMPP row and the sidebar indicator. The server image and the
        /// other rows change on the next full refresh.
        /// </summary>
        void XMPPManager_XMPPConnectStatusChanged(object sender, XMPPConnectStatusChangedEventArgs e)
        {
            updateXMPPServerInfo();
            UpdateIndicatorImage();
        }

        /// <summary>
        /// A connected XMPP session shows the manager's URI with image 0; otherwise the row reads
        /// unregistered with image 2. The row's visibility is set in OnConnectionStatusChanged, not
        /// here.
        /// </summary>
        void updateXMPPServerInfo()
        {
            if (ModuleContext.Instance.XMPPManager.IsConnected == true)
            {
                infoList[5].IndicatorImageIndex = 0;
                infoList[5].Body = ModuleContext.Instance.XMPPManager.URI;
                infoList[5].Description = null;
            }
            else
            {
                UnregisterInfoListItem(infoList[5], true);

            }
        }

        /// <summary>
        /// The Add order fixes the indices used everywhere: 0 network, 1 my number, 2 CMA, 3 H.323,
        /// 4 SIP, 5 XMPP. Inserting or reordering rows means changing every infoList[n] in this
        /// class.
        /// </summary>
        void initInfoList()
        {
            ServerConnectionInformationListItem _networkItem = new ServerConnectionInformationListItem(
                StringUtils.GetString("RPD_CONN_NETWORK"), 0, "0.0.0.0", null);
            infoList.Add(_networkItem);

            ServerConnectionInformationListItem _mynumberItem = new ServerConnectionInformationListItem(
                StringUtils.GetString("RPD_CONN_MYNUMBER"), 2, StringUtils.GetString("RPD_CONN_NOVALIDNUMBER"), null);
            infoList.Add(_mynumberItem);

            ServerConnectionInformationListItem _cmaItem = new ServerConnectionInformationListItem(
                StringUtils.GetString("RPD_CONN_CMA"), 2, StringUtils.GetString("RPD_CONN_DISCONNECTED"), null);
            infoList.Add(_cmaItem);

            ServerConnectionInformationListItem _gkItem = new ServerConnectionInformationListItem(
                StringUtils.GetString("RPD_CONN_H323"), 2, StringUtils.GetString("RPD_CONN_DISCONNECTED"), null);
            infoList.Add(_gkItem);

            ServerConnectionInformationListItem _sipItem = new ServerConnectionInformationListItem(
                StringUtils.GetString("RPD_CONN_SIP"), 2, StringUtils.GetString("RPD_CONN_DISCONNECTED"), null);
            infoList.Add(_sipItem);

            ServerConnectionInformationListItem _xmppItem = new ServerConnectionInformationListItem(
                StringUtils.GetString("RPD_CONN_XMPP"), 1, StringUtils.GetString("RPD_CONN_CONNECTING"), null);
            infoList.Add(_xmppItem);

            // This refresh rewrites the image and body of every row, so the placeholder values
            // above are replaced before any event is subscribed.
            OnConnectionStatusChanged();
        }

        void updateLocalComputerImage()
        {
        }

        /// <summary>
        /// The connector image is 1 with no network and 0 with any network, whatever the server
        /// state.
        /// </summary>
        void updateConnectorImage()
        {
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                ConnectLineImageIndex = 1;
            }
            else
            {
                ConnectLineImageIndex = 0;
            }
        }
        // the change of status ,which should update serverImage 
        void updateServerImage()
        {
            // Sets the server image for the panel and nav bar to 2 with no network or with both
            // H.323 and SIP disabled. Otherwise it is 0 only if every enabled, configured server
            // is Connected, and 1 if not. Unlike the sidebar indicator, an enabled CMA counts by
            // its own status alone, and XMPP plays no part.
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                ServerImageIndex = 2;
                ViewUtils.WPFWindow().navBar.SetInfoImage(this.ServerImageIndex);
            }
            else
            {
                // Neither H323 or SIP is enabled, set to limited.
                if ((!IsH323Enabled) && (!IsSipEnabled))
                {
                    ServerImageIndex = 2;
                    ViewUtils.WPFWindow().navBar.SetInfoImage(this.ServerImageIndex);
                }
                else
                {

                    // isConnected starts from SIP (true when SIP is disabled or has no server) and
                    // is ANDed with the gatekeeper and CMA checks. indicator only holds the status
                    // currently being tested.
                    bool isConnected = false;
                    ServerConnectionStatus indicator = ServerConnectionStatus.Disconnected;
                    if (IsSipEnabled)
                    {
                        if (!IsSipServerSpecified)
                        {
                            isConnected = true;
                        }
                        else
                        {
                            indicator = ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.Status;
                            isConnected = (ServerConnectionStatus.Connected == indicator);
                        }
                    }
                    else
                    {
                        isConnected = true;
                    }

                    if (IsH323Enabled)
                    {
                        if (IsH323GkSpecified)
                        {
                            indicator = ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus.Status;
                            isConnected = isConnected &&
                                (ServerConnectionStatus.Connected == indicator);
                        }
                    }


                    if (IsCmaEnabled)
                    {
                        indicator = ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status;
                        isConnected = isConnected &&
                            (ServerConnectionStatus.Connected == indicator);

                    }


                    // Example: SIP connected, gatekeeper configured but Connecting, and CMA
                    // disabled give false and image 1.
                    if (isConnected == false)
                    {
                        ServerImageIndex = 1;
                        ViewUtils.WPFWindow().navBar.SetInfoImage(ServerImageIndex);
                    }
                    else
                    {
                        ServerImageIndex = 0;
                        ViewUtils.WPFWindow().navBar.SetInfoImage(ServerImageIndex);
                    }
                }
            }
        }

        /// <summary>
        /// The bindable properties raise OnPropertyChanged only when the value differs, so
        /// assigning the same index on every refresh sends no notification.
        /// </summary>
        public int LocalComputerImageIndex
        {
            get { return localComputerImageIndex; }
            set
            {
                if (localComputerImageIndex != value)
                {
                    localComputerImageIndex = value;
                    base.OnPropertyChanged("LocalComputerImageIndex");
                }
            }
        }

        public string LocalComputerName
        {
            get { return localComputerName; }
            set
            {
                if (localComputerName != value)
                {
                    localComputerName = value;
                    base.OnPropertyChanged("LocalComputerName");
                }
            }
        }

        public int ConnectLineImageIndex
        {
            get { return connectLineImageIndex; }
            set
            {
                if (connectLineImageIndex != value)
                {
                    connectLineImageIndex = value;
                    base.OnPropertyChanged("ConnectLineImageIndex");
                }
            }
        }

        public int ServerImageIndex
        {
            get { return serverImageIndex; }
            set
            {
                if (serverImageIndex != value)
                {
                    serverImageIndex = value;
                    base.OnPropertyChanged("ServerImageIndex");
                }
            }
        }

        public string ServerName
        {
            get { return serverName; }
            set
            {
                if (serverName != value)
                {
                    serverName = value;
                    base.OnPropertyChanged("ServerName");
                }
            }
        }

        /// <summary>
        /// Replacing the list notifies bindings. The handlers then index the new list at the same
        /// fixed positions.
        /// </summary>
        public List<ServerConnectionInformationListItem> InfoList
        {
            get { return infoList; }
            set
            {
                if (infoList != value)
                {
                    infoList = value;
                    base.OnPropertyChanged("InfoList");
                }
            }
        }

        /// <summary>
        /// Each flag reads its preference afresh on every access, so settings changes are seen at
        /// once. A missing item gives false. The value goes to bool.Parse, which accepts 'True' or
        /// 'False' in any letter case and throws FormatException on other text.
        /// </summary>
        public bool IsSipEnabled
        {
            get
            {
               PreferenceItem item = null;
                bool isEnabled = false;
                
                item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_SIP);
                if (item != null)
                {
                    isEnabled = bool.Parse(item.Value);
                }
                return isEnabled;
            }
        }

        /// <summary>
        /// Reads SIP_SERVER_REGISTRATION the same way. It decides whether row 4 follows the SIP
        /// indicator or shows the expected unregistered state.
        /// </summary>
        public bool IsSipServerSpecified
        {
            get
            {
                PreferenceItem item = null;
                bool isSpecified = false;
                
                item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.SIP_SERVER_REGISTRATION);
                if (item != null)
                {
                    isSpecified = bool.Parse(item.Value);
                }
                return isSpecified;
            }
        }

        /// <summary>
        /// Reads ENABLE_H323 the same way. Together with IsSipEnabled it decides whether the number
        /// row, indicators and images treat calling as available at all.
        /// </summary>
        public bool IsH323Enabled
        {
            get
            {
                PreferenceItem item = null;
                bool isEnabled = false;
                
                item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_H323);
                if (item != null)
                {
                    isEnabled = bool.Parse(item.Value);
                }
                return isEnabled;
            }
        }

        /// <summary>
        /// Reads GK_SERVER_REGISTRATION the same way. It decides whether row 3 follows the
        /// gatekeeper indicator and whether the gatekeeper counts toward the sidebar and server
        /// images.
        /// </summary>
        public bool IsH323GkSpecified
        {
            get
            {
                PreferenceItem item = null;
                bool isSpecified = false;
                
                item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.GK_SERVER_REGISTRATION);
                if (item != null)
                {
                    isSpecified = bool.Parse(item.Value);
                }
                return isSpecified;
            }
        }

        /// <summary>
        /// Reads ENABLE_CMA the same way. It gates row 2, the XMPP row's visibility and the CMA
        /// term in both window-level status computations.
        /// </summary>
        public bool IsCmaEnabled
        {
            get
            {
                PreferenceItem item = null;
                bool isEnabled = false;
                
                item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_CMA);
                if (item != null)
                {
                    isEnabled = bool.Parse(item.Value);
                }
                return isEnabled;
            }
        }

    }
}
