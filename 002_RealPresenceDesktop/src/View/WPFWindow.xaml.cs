/*
 * Starts calls automatically from a call string and sets up the window's event wiring. An ordinary
 * string is parsed into a protocol-prefixed dial string and passed to the MakeCall command. A
 * string with the "drataviawsc" prefix is decoded into a call command stored in App.CallCommand.
 * CheckUpgradeAndParseConfiguration then either offers an upgrade or starts auto-discovery with a
 * 4-second timeout, and the result leads to MakeRPWSCall, directly or through MakeRPWSTunnelCall,
 * which fills in the tunnel fields first. Ordinary auto-calls are triggered by a timer or by
 * SIP/gatekeeper registration events, and isAlreadyMakeAutoCall lets only the first trigger
 * through. The rest wires UI and model handlers, including the XMPP kick-off handling that signs
 * the user out.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.View.SideBarInCall;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.View.RPWS;
using Jose;
using System.Diagnostics;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.ViewModel.PPCIP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using WindowState = System.Windows.WindowState;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for WPFWindow.xaml
    /// </summary>
    public partial class WPFWindow : Window
    {
        /// <summary>
        /// Sends the call string down one of two paths. If parsetoProtocolandAddress recognises it,
        /// a dial string goes to the MakeCall command. Otherwise, if it starts with "drataviawsc",
        /// the remainder is decoded as a call command and the upgrade and auto-discovery sequence
        /// begins. A string that matches neither path is ignored.
        /// </summary>
        private void autoMakeCallwithString(string input)
        {
            // Both values are replaced through the out parameters of parsetoProtocolandAddress, so
            // these initial values are never read.
            CallType callType = new CallType();
            string callContent =string.Empty;

            //Parse string to get protocal and address
            if (parsetoProtocolandAddress(input, out callType, out callContent))//successfully parsed string
            {
                //make callstring, like sip:10.92.112.1 or h323:10.92.110.3
                string dialString = string.Empty;
                
                // Callto-form input already carries its full target in callContent, so no protocol
                // prefix is added. The check ignores case, so "CallTo" also matches.
                if (input.StartsWith("callto", StringComparison.InvariantCultureIgnoreCase))
                {
                    dialString = callContent;
                }
                else
                {
                    if (callType == CallType.H323)
                        dialString = "h323:";
                    else if (callType == CallType.SIP)
                        dialString = "sip:";
                    dialString += callContent;
                }

                //make call
                if (RealPresenceDesktop.ViewCommands.RPDCommandManager.Instance.MakeCall.CanExecute(dialString))
                {
                    RealPresenceDesktop.ViewCommands.RPDCommandManager.Instance.MakeCall.Execute(dialString);
                }
            }
            else if (input.StartsWith("drataviawsc"))
            {
                LogManager.Debug("WPFWindow::autoMakeCallwithString, make RPWS call");
                // While a call, pairing, room connection or content-only call is active, the new
                // request is not started. Only the window is brought forward or hidden, on the
                // dispatcher, and App.CallCommand stays unchanged.
                if (IsRPDBusy())
                {
                    LogManager.Debug("autoMakeCallwithString::RPD is Busy");
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Content sharing is detected either from the first call session's
                            // media session or from the toolbar view model. While content is being
                            // sent, HideForUpdate is called instead of restoring and activating
                            // the window.
                            if ((ModuleContext.Instance.CallManager.callSessions.Count > 0 && ModuleContext.Instance.CallManager.callSessions[0].mediaSession.IsSendingContent) 
                                ||(App.ToolBar != null && App.ToolBar.ViewModel.IsSendContent))
                            {
                                LogManager.Debug("autoMakeCallwithString::Sending content, show message box.");
                                HideForUpdate();
                            }
                            else
                            {
                                LogManager.Debug("autoMakeCallwithString::Try to restore window");
                                restoreWindow();
                                Activate();
                            }
                        }));
                    return;
                }

                LogManager.Debug("autoMakeCallwithString::Begin rpws call");
                // Skips the prefix plus one separator character, so "drataviawsc:abc" yields
                // "abc". The input must be longer than the prefix, or Substring throws
                // ArgumentOutOfRangeException.
                string tunnelString = input.Substring("drataviawsc".Length + 1);
                // The token is decoded with App.RPWSCallStrShareKey. A null result ends the
                // request before anything shared is changed.
                RPWSCallCommandJWT callCommand = RPWSCallCommandJWT.Decode(tunnelString, App.RPWSCallStrShareKey);
                if (callCommand == null)
                {
                    return;
                }
                // App.CallCommand is the shared state read later by
                // CheckUpgradeAndParseConfiguration, MakeRPWSTunnelCall, MakeRPWSCall and the
                // hang-up handlers that restart the sequence, so it must be set before any of them
                // run.
                App.CallCommand = callCommand;
                // The toolbar takes the call command's layout and mute on entry.
                createTalkingToolbar();

                // Queued with BeginInvoke, so the upgrade check and its possible modal dialog run
                // after the current dispatcher work, including toolbar creation, has finished.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            CheckUpgradeAndParseConfiguration(true);
                        }));
            }
        }

        /// <summary>
        /// Check if the access points array has a access point whose transport is tunnel
        /// </summary>
        /// <param name="acps"></param>
        /// <returns>if there is one, return its index, if not, return -1</returns>
        private int getTunnelAccessPointIndex(AccessPoint[] acps)
        {
            // A null array gives -1, the same result as an array with no tunnel entry.
            if (acps != null)
            {
                for (int i=0;i<acps.Length;i++)
                {
                    // The comparison ignores case, and the first matching index is returned even
                    // if later entries also match.
                    if (acps[i].Transport.Equals("tunnel", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private string parseFirstSipDialServer(AccessPoint[] AccessPoints)
        {
            string dialServer = string.Empty;
            foreach (AccessPoint ap in AccessPoints)
            {
                if (ap.Transport.Equals("sip", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (ap.DialString != null)
                    {
                        string[] dialStringPair = ap.DialString.Split(new char[] { ':' });
                        if (dialStringPair.Length >= 2) dialServer = dialStringPair[1];
                        break;
                    }
                }
            }
            return dialServer;
        }

        /// <summary>
        /// Handles the result of the startAutoDiscovery request. The timeout timer is stopped first
        /// so its tunnel fallback cannot also fire. SUCCESS, or the DISCOVERY_ERROR_NO_MEDIA_PORT
        /// cause, places a direct call with tunnelling disabled after 300 ms. Any other outcome,
        /// including a null e, goes through MakeRPWSTunnelCall instead.
        /// </summary>
        void Instance_AutoDiscoveryReceived(object sender, ServiceEngine.AutoDiscoveryEventArgs e)
        {
            autoDiscoveryTimer.Stop();
            // Cause is read only when Status is not SUCCESS, because the condition short-circuits.
            if (e != null && (e.Status == ServiceEngine.AutoDiscoveryStatus.SUCCESS ||
                 e.Cause.Equals("DISCOVERY_ERROR_NO_MEDIA_PORT", StringComparison.InvariantCultureIgnoreCase)))
            {
                App.CallCommand.TunnelEnable = false;
                MakeRPWSCall(300);
            }
            else
            {
                MakeRPWSTunnelCall();
            }

        }

        /// <summary>
        /// Check if RPD is in the middle of calling, pairing or sending content to room system or
        /// RPD is in RPW call and is sending content to RPW.
        /// </summary>
        /// <returns></returns>
        private bool IsRPDBusy()
        {
            // Each check sets the flag on its own, so any one condition makes the result true and
            // their order does not matter.
            bool isBusy = false;
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                isBusy = true;
            }
            // Every pairing state other than UNPAIRED and UNKNOWN counts as busy.
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNPAIRED
                && ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNKNOWN)
            {
                isBusy = true;
            }
            // Any room device connection status other than Disconnected, including states between
            // connecting and connected, counts as busy.
            if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnected)
            {
                isBusy = true;
            }
            // For content-only RPWS calls, the view model's content call status is also checked,
            // and any status other than idle counts as busy.
            if (App.IsContentOnlyRpwsCall()
                && ViewModel.ContentOnlyCallStatus != Model.Call.CallStatus.idle)
            {
                isBusy = true;
            }
            return isBusy;
        }

        /// <summary>
        /// for Say HI / Register / Pair & SendContent scenarios.
        /// 1. If we have not already start up (IsStartUpDone = false)
        ///     1.1.we should not do NANO upgrade in this window 
        ///     1.2.We should get the arg about tunnel IP from RPWS and then startup.
        /// 2. If we are already startup (IsStartUpDone = true)
        ///     2.1 This window is only for NANO upgrade 
        ///     2.2. we will pop up a dialog asking if user want to upgrade if the RN version is not the latest.
        /// </summary>
        private void CheckUpgradeAndParseConfiguration(bool isCheckUpgrade)
        {
            // For R&D, RN supplies to us a configuration of software update
            // we should disable the menu item
            EnableSoftwareUpdateMenu(false);

            // Holds the Version.CompareTo result, which is negative when the running version is
            // older than the one in the call command. It stays 0 when no check is requested, so no
            // prompt appears.
            int versionFlag = 0;
            bool startUpgrade = false;
            if (isCheckUpgrade)
            {
                // Get version number from RPWS, 
                // it can tell us the latest version, and what's more
                // if Startup is not finished, this is only way to make call so that we cannot do upgrade
                Version AppVersion, RPWSVersion;
                // Version strings that are null, malformed or out of range fall into the catch and
                // are treated as equal, so no upgrade prompt is shown.
                try
                {
                    AppVersion = new Version(App.AppVersion);
                    RPWSVersion = new Version(App.CallCommand.ClientLatestVersion.Windows);

                    // For example, AppVersion 1.2.0 against RPWSVersion 1.3.0 gives a negative
                    // value, which opens the confirm dialog.
                    versionFlag = AppVersion.CompareTo(RPWSVersion);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
                {
                    versionFlag = 0;
                }

                if (versionFlag < 0)
                {
                    // The dialog is modal and owned by the main window. Only an explicit true
                    // result starts the upgrade; closing or cancelling it continues to the call
                    // path.
                    confirmWindow = new ConfirmWindow(ViewModel, App.CallCommand.ClientLatestVersion.Windows);
                    confirmWindow.Owner = ViewUtils.WPFWindow();
                    confirmWindow.Topmost = true;
                    bool? result = confirmWindow.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        startUpgrade = true;
                    }
                }
            }


            if (startUpgrade)
            {
                string updateUrl;
                // Joins ServerUrl and the upgrade link with exactly one slash between them. "a/"
                // with "/b" drops one slash, "a" with "b" inserts one, and the mixed cases are
                // joined unchanged, giving "a/b" in every case.
                if (App.CallCommand.ServerUrl.EndsWith("/")
                    && App.CallCommand.ClientUpgradeLink.Windows.StartsWith("/"))
                    updateUrl = App.CallCommand.ServerUrl + App.CallCommand.ClientUpgradeLink.Windows.Substring(1);
                else if (!App.CallCommand.ServerUrl.EndsWith("/")
                    && !App.CallCommand.ClientUpgradeLink.Windows.StartsWith("/"))
                    updateUrl = App.CallCommand.ServerUrl + "/" + App.CallCommand.ClientUpgradeLink.Windows;
                else
                    updateUrl = App.CallCommand.ServerUrl + App.CallCommand.ClientUpgradeLink.Windows;
                // Taking the upgrade path replaces the call: no auto-discovery request is sent and
                // no call timer is started.
                ViewModel.StartUpdateProcedure(updateUrl);
            }
            else
            {
                string tunnelDestIP = string.Empty;
                string tunnelSipUser = string.Empty;

                // An empty array leaves both destination and user empty, and the discovery request
                // is still sent with those empty values.
                AccessPoint[] AccessPoints = App.CallCommand.AccessPoints;
                if (AccessPoints.Length > 0)
                {
                    // using sip server samples: sip:user1@sbc.example
                    string firstDialServer = parseFirstSipDialServer(AccessPoints);
                    if (!string.IsNullOrWhiteSpace(firstDialServer) && firstDialServer.Contains("@"))
                    {
                        string[] sipUserAndServer = firstDialServer.Split(new char[] { '@' });
                        tunnelSipUser = sipUserAndServer[0];
                        tunnelDestIP = sipUserAndServer[1];
                    }
                }

                XMLAPI.request.UI2CCReq uimsg = new XMLAPI.request.UI2CCReq();
                // The request is a semicolon-separated key=value string. destPort and userID are
                // sent empty, and destUser receives the SIP user.
                uimsg.req = "MessageType=startAutoDiscovery;destAddress=" + tunnelDestIP + ";destPort =;userID =;destUser =" + tunnelSipUser;
                ServiceEngine.ServiceEngine.Instance.SendMessageToCC(uimsg);
                // The handler is added on every pass through this method; the timeout tick below
                // is the only place in this code that removes it.
                ServiceEngine.ServiceEngineEventDispatcher.Instance.AutoDiscoveryReceived += new EventHandler<RealPresenceDesktop.ServiceEngine.AutoDiscoveryEventArgs>(Instance_AutoDiscoveryReceived);

                // A new timer is created on each pass and stored in the shared field, which
                // Instance_AutoDiscoveryReceived stops when a result arrives.
                autoDiscoveryTimer = new DispatcherTimer();
                autoDiscoveryTimer.Tick += (s, ev) =>
                {
                    LogManager.Debug("autoDiscoveryTimer::Auto Discovery time out!");
                    // Removing a newly constructed delegate works because delegates compare equal
                    // when their target and method match, so the earlier subscription is removed.
                    ServiceEngine.ServiceEngineEventDispatcher.Instance.AutoDiscoveryReceived -= new EventHandler<RealPresenceDesktop.ServiceEngine.AutoDiscoveryEventArgs>(Instance_AutoDiscoveryReceived);
                    autoDiscoveryTimer.Stop();
                    MakeRPWSTunnelCall();
                };
                // If no discovery result arrives within 4 seconds, the tick falls back to the
                // tunnel call path.
                autoDiscoveryTimer.Interval = TimeSpan.FromMilliseconds(4000);
                autoDiscoveryTimer.Start();

                //Different with normal RPS call, this is a RPWS call.. Since we don't have any address bar
                //We'd like to dismiss video grid and dialpad.
                StopCamera();
                // The navigation bar and sidebar are hidden, the width is recalculated for the
                // collapsed layout, and the connecting view is shown with no content.
                ViewUtils.ShowNavBar(false, false);
                ViewUtils.ShowSidebar(false);
                this.Width = CalculateWindowWith(false);
                connectingView.ShowForEcsContent(null);
            }
        }

        /// <summary>
        /// Make RPWS call after CCE+ tunnel is finished.
        /// There is only one access point called tunnel in point array.
        /// This function will change App.CallCommand.TunnelEnable and App.CallCommand based on app.CallCommand.AccessPoint.
        /// The tunnel dial string will be tunnel://xxxx.xxx.xxx (ip or domain/1024 or 443)
        /// Then callTo will be like callto//u001?pwd=5001&u=192.168.1.2&t=tunnel://10.220.157.7/443"
        /// </summary>
        private void MakeRPWSTunnelCall()
        {

            // Only the first access point with tunnel transport is used. Without one, the call
            // command is left as it is, and MakeRPWSCall still runs below.
            AccessPoint[] AccessPoints = App.CallCommand.AccessPoints;
            int tunnelAP = getTunnelAccessPointIndex(AccessPoints);
            if (tunnelAP != -1)//there is an access point whose transport is Tunnel
            {
                //dial string sample: tunnel://10.220.121.152/8080/ 

                AccessPoint tunnelAccessPoint = AccessPoints[tunnelAP];
                //Some Server do not provide transport port in dial string. the default value is 443
                string[] tunnelAccountProxyPort = tunnelAccessPoint.DialString.Split(new char[]{':'});
                //No gk or sip account is included in tunnel string
                if (tunnelAccountProxyPort.Length == 2)
                {
                    // With two colon-separated parts, "tunnel:u1@proxy" gives proxy "proxy", the
                    // default port 443 and dial string "sip:u1@proxy". A second part without '@'
                    // leaves the tunnel fields unchanged.
                    if (!string.IsNullOrWhiteSpace(tunnelAccountProxyPort[1]) && tunnelAccountProxyPort[1].Contains("@"))
                    {
                        App.CallCommand.TunnelEnable = true;
                        // The proxy is everything after the first '@' in the second part.
                        App.CallCommand.TunnelProxy = tunnelAccountProxyPort[1].Substring(tunnelAccountProxyPort[1].IndexOf('@') + 1);
                        App.CallCommand.TunnelPort = "443";
                        App.CallCommand.TunnelDialString = "sip:" + tunnelAccountProxyPort[1];
                    }
                }
                else if (tunnelAccountProxyPort.Length == 3)
                {
                    // With three parts, "tunnel:u1@proxy:8443" gives port 8443 and dial string
                    // "sip:u1@proxy:8443".
                    if (!string.IsNullOrWhiteSpace(tunnelAccountProxyPort[1]) && tunnelAccountProxyPort[1].Contains("@"))
                    {
                        App.CallCommand.TunnelEnable = true;
                        App.CallCommand.TunnelProxy = tunnelAccountProxyPort[1].Substring(tunnelAccountProxyPort[1].IndexOf('@') + 1);
                        App.CallCommand.TunnelPort = tunnelAccountProxyPort[2];
                        App.CallCommand.TunnelDialString = "sip:" + tunnelAccountProxyPort[1] + ":" + tunnelAccountProxyPort[2];
                    }
                }
                else if (tunnelAccountProxyPort.Length == 4)
                {
                    // With four parts, "tunnel:u1@proxy:5061:443" gives dial string
                    // "sip:u1@proxy:5061" and tunnel port 443, taken from the last part. Any other
                    // part count leaves TunnelEnable and the tunnel fields unchanged.
                    if (!string.IsNullOrWhiteSpace(tunnelAccountProxyPort[1]) && tunnelAccountProxyPort[1].Contains("@"))
                    {
                        App.CallCommand.TunnelEnable = true;
                        App.CallCommand.TunnelProxy = tunnelAccountProxyPort[1].Substring(tunnelAccountProxyPort[1].IndexOf('@') + 1);
                        App.CallCommand.TunnelPort = tunnelAccountProxyPort[3];
                        App.CallCommand.TunnelDialString = "sip:" + tunnelAccountProxyPort[1] + ":" + tunnelAccountProxyPort[2];
                    }
                }

            }
            
            // Runs whether or not the tunnel fields were set, with the same 300 ms delay as the
            // direct path.
            MakeRPWSCall(300);
        }

        /// <summary>
        /// Hides any open ConfirmWindow, checks for network information, applies the call control
        /// configuration, and then schedules MakePolyRpwsCall on a one-shot DispatcherTimer that
        /// fires after delay milliseconds. The returned value reflects only the network check;
        /// failures inside the timer tick happen after this method has returned.
        /// </summary>
        private bool MakeRPWSCall(int delay)
        {
            //this windows, connecting to ccc message window, softwareupdate should hide when joining call.
            //if not hide, operation, this windows will block restore main window
            WindowCollection wins = System.Windows.Application.Current.Windows;
            // i advances alongside the foreach, so wins[i] refers to the same window as win.
            int i = 0;
            if (wins != null)
            {
                foreach (var win in wins)
                {
                    if (win.GetType() == typeof(ConfirmWindow))
                    {
                        wins[i].Hide();
                    }
                    i++;
                }
            }
            

            LogManager.DebugMethodEnter();
            bool success = true;
            // Without network connection information, an error box is shown and the window exits
            // without scheduling the call.
            if(ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                success = false;
                MessageBox.Show(this, StringUtils.GetString("RPD_ERRMSG_40016"), StringUtils.GetString("RPD_ERRMSG_40007"), MessageBoxButton.OK);
                ExitWPFWindow();
            }
            else
            {
                // Set Call Control Configuration (login parameters).
                App.SetRPWSCallControlConfig();
                LogManager.Debug("MakeRPWSCall::SetRPWSCallControlConfig");
                // A new RpwsWebView is stored in the shared ViewUtils field on every attempt,
                // replacing any earlier one.
                ViewUtils._RpwsWebViewPanel = new RpwsWebView();
                DispatcherTimer makeRPWSCallTimer = new DispatcherTimer();
                // nCount is captured by the tick handler and is only increased after the target
                // has been built.
                int nCount = 0;

                makeRPWSCallTimer.Tick += (s, arg) =>
                    {

                        if (nCount == 0)
                        {
                            MakeCallCmdParameter param = new MakeCallCmdParameter();

                            // A null or whitespace display name is sent as an empty string.
                            if (!string.IsNullOrWhiteSpace(App.strRPWSDisplayName))
                                param.CallName = App.strRPWSDisplayName;
                            else
                                param.CallName = "";

                            // Users are forced to use "sip:digits@ip". If not, we def a method to complete.
                            try
                            {
                                // Tunnel calls always get a "sip:" prefix, so "1001@proxy" becomes
                                // "sip:1001@proxy". Non-tunnel targets keep an existing sip: or
                                // h323: prefix, and anything else goes through
                                // ParseDigitToAddress. The prefix checks are case-sensitive.
                                if (App.CallCommand.TunnelEnable)
                                {
                                    if (!App.CallCommand.CallTo.StartsWith("sip:"))
                                    {
                                        param.OriginalTarget = "sip:" + App.CallCommand.CallTo;
                                    }
                                    else
                                    {
                                        param.OriginalTarget = App.CallCommand.CallTo;
                                    }
                                }
                                else
                                {
                                    if (!App.CallCommand.CallTo.StartsWith("sip:") && !App.CallCommand.CallTo.StartsWith("h323:"))
                                    {
                                        param.OriginalTarget = ViewCommands.RPDCommandManager.Instance.ParseDigitToAddress(App.CallCommand.CallTo);
                                    }
                                    else
                                    {
                                        param.OriginalTarget = App.CallCommand.CallTo;
                                    }
                                }
                                nCount++;

                                LogManager.Debug("MakeRPWSCall::Before RaiseMakeRpwsAvayaCallEvent");
                                // Callbar is cleared before the call is placed, so the call
                                // manager sees the new value during MakePolyRpwsCall.
                                ModuleContext.Instance.CallManager.Callbar = false;
                                ModuleContext.Instance.CallManager.MakePolyRpwsCall(param); //For RP Web Soft client.
                                LogManager.Debug("MakeRPWSCall::After RaiseMakeRpwsAvayaCallEvent");
                            }
                            catch (Exception ex)
                            {
                                // Any failure while building the target or placing the call shows
                                // an error and exits the window. The success value set here cannot
                                // reach the caller, which has already returned.
                                LogManager.Error("exception occured in MakeRPWSCall", ex);
                                MessageBox.Show(this, StringUtils.GetString("RPD_ERRMSG_40059"), StringUtils.GetString("RPD_ERRMSG_40007"), MessageBoxButton.OK);
                                ExitWPFWindow();
                                success = false;
                            }
                        }
                        // The timer is stopped on its first tick whatever the outcome, which makes
                        // it one-shot.
                        makeRPWSCallTimer.Stop();

                    };
                makeRPWSCallTimer.Interval = TimeSpan.FromMilliseconds(delay);
                makeRPWSCallTimer.Start();
                LogManager.Debug("MakeRPWSCall::StartCallTimer");
            }
            LogManager.DebugMethodExit();
            return success;
        }

        /// <summary>
        /// Fallback trigger for the automatic call in case no registration event arrives: 10
        /// seconds when the entrance mode preference is "2", and 15 seconds otherwise. Each call
        /// creates a new timer and replaces the field that AutoMakeCall stops.
        /// </summary>
        public void StartAutoMakeCallTimeOut()
        {
            LogManager.Debug("WPFWindow::StartAutoMakeCallTimeOut enter");
            autoMakeCallTimer = new DispatcherTimer();
            autoMakeCallTimer.Tick += new EventHandler(autoMakeCallTimer_Tick);
            string entrance_mode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(Model.Preference.PreferenceKey.ENTRANCE_MODE);
            if (entrance_mode.Trim() == "2")
            {
                autoMakeCallTimer.Interval = new TimeSpan(0, 0, 10);
            }
            else
            {
                autoMakeCallTimer.Interval = new TimeSpan(0, 0, 15);
            }
            autoMakeCallTimer.Start();
        }

        /// <summary>
        /// The timer keeps repeating until AutoMakeCall actually places the call. While startup has
        /// not succeeded, each tick simply tries again.
        /// </summary>
        private void autoMakeCallTimer_Tick(object sender, EventArgs e)
        {
            LogManager.Debug("WPFWindow::StartAutoMakeCallTimeOut Tick");
            AutoMakeCall();
        }
        
        /// <summary>
        /// Subscribes only to the connection status that matches the pending call's protocol: SIP
        /// or gatekeeper. A string that cannot be parsed, or has another protocol, gets no
        /// subscription and relies on the timer alone.
        /// </summary>
        private void RegisterEventsForAutoMakeCall()
        {
            //Make call if PPCIP/SIP are already registered. 
            if (!string.IsNullOrEmpty(_callString))
            {
                CallType callType = new CallType();
                string callContent = string.Empty;
                if (parsetoProtocolandAddress(CallString, out callType, out callContent))
                {
                    if (callType == CallType.SIP)
                    {
                        ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.ConnectionStatusChanged += new EventHandler(SipServerConnectionStatus_ConnectionStatusChanged);
                    }
                    else if (callType == CallType.H323)
                    {
                        ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus.ConnectionStatusChanged += new EventHandler(GkServerConnectionStatus_ConnectionStatusChanged);
                    }
                }
            }
        }
        private void SipServerConnectionStatus_ConnectionStatusChanged(object sender, EventArgs e)
        {
            // Only a change that ends in Connected triggers the call; any other status change is
            // ignored.
            if (ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                AutoMakeCall();
            }
        }

        private void GkServerConnectionStatus_ConnectionStatusChanged(object sender, EventArgs e)
        {
            // Works the same way as the SIP handler, but for gatekeeper registration of H323
            // calls.
            if (ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                AutoMakeCall();
            }
        }

        /// <summary>
        /// Places the automatic call at most once. isAlreadyMakeAutoCall blocks later triggers from
        /// the timer and from both status handlers. It also requires post-startup success; before
        /// that, nothing happens and a later trigger can try again.
        /// </summary>
        private void AutoMakeCall()
        {
            if (!isAlreadyMakeAutoCall && RealPresenceDesktop.Model.Startup.StartupManager.Instance().PostStartupStatus == RealPresenceDesktop.Model.Startup.StartupStatus.Success)
            {
                // Dispatcher.Invoke runs synchronously, so the flag below is set only after
                // autoMakeCallwithString has returned.
                this.Dispatcher.Invoke(new StartUpStatusEventHandler(autoMakeCallwithString), new object[] { CallString });

                isAlreadyMakeAutoCall = true;
                if (autoMakeCallTimer != null)
                {
                    autoMakeCallTimer.Stop();
                }
            }
        }

        #region event handlers
        //here register all evnets handler related to UI.
        private void registerEvents()
        {
            // Wires window, view model, AV device, startup, chat, XMPP, CCE and CMA events. The -=
            // before += on the activation, mouse and AV source handlers keeps a single
            // subscription for each of them if this method runs again.
            LogManager.Debug("WPFWindow::registerEvents enter");
            Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            StateChanged += new EventHandler(WPFWindow_StateChanged);
            this.videoGridCell.SizeChanged += new SizeChangedEventHandler(videoGridCell_SizeChanged);
            this.KeyDown += new System.Windows.Input.KeyEventHandler(Window_KeyDown);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(WPFWindow_PreviewKeyDown);
            this.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(WPFWindow_PreviewKeyUp);
            this.Activated -= new EventHandler(Window_Activated);
            this.Activated += new EventHandler(Window_Activated);
            this.Deactivated -= new EventHandler(Window_Deactivated);
            this.Deactivated += new EventHandler(Window_Deactivated);
            this.MouseEnter -= new System.Windows.Input.MouseEventHandler(Window_MouseEnter);
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(Window_MouseEnter);
            this.MouseLeave -= new System.Windows.Input.MouseEventHandler(Window_MouseLeave);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(Window_MouseLeave);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Window_IsVisibleChanged);
            this.ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
            this.ViewModel.BadSpeakerNotifyReceived += new EventHandler(ViewModel_BadSpeakerNotifyReceived);
            this.ContentRendered += new EventHandler(WPFWindow_ContentRendered);

            IAvailableAvInputOutputRetriever avRetriever = ModuleContext.Instance.AvailableAvInputOutputRetriever;
            avRetriever.AvailableIOSourceChanged -= new EventHandler<AvailableIOSourceChangedEventArgs>(avRetriever_AvailableIOSourceChanged);
            avRetriever.AvailableIOSourceChanged += new EventHandler<AvailableIOSourceChangedEventArgs>(avRetriever_AvailableIOSourceChanged);
            RealPresenceDesktop.Model.Startup.StartupManager.Instance().OnStartupStatusChanged += new EventHandler(WPFWindow_OnStartupStatusChanged);

            ModuleContext.Instance.ChatManager.MessageReceived += new EventHandler<RealPresenceDesktop.Model.Chator.MessageReceivedNotifyEventArgs>(ChatManager_MessageReceived);
            ModuleContext.Instance.ChatManager.AddBuddyRequested += new RealPresenceDesktop.Model.XMPP.AddBuddyRequestedEventHandler(ChatManager_AddBuddyRequested);
            ModuleContext.Instance.ChatManager.GroupUnReadMsgCountReseted += new EventHandler(ChatManager_GroupUnReadMsgCountReseted);

            ModuleContext.Instance.XMPPManager.XMPPConnectStatusChanged += new EventHandler<RealPresenceDesktop.Model.XMPP.XMPPConnectStatusChangedEventArgs>(XMPPManager_XMPPConnectStatusChanged);
            ModuleContext.Instance.XMPPManager.XMPPLoginKickedOff += new EventHandler(XMPPManager_XMPPLoginKickedOff);
            ModuleContext.Instance.XMPPManager.XMPPUnSubscribeBuddy += new EventHandler<RealPresenceDesktop.Model.XMPP.XMPPUnSubscribeBuddyEventArgs>(XMPPManager_XMPPUnSubscribeBuddy);
            
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += new EventHandler<CCEPairStatusChangedEventArgs>(CCEManager_CCEPairStatusChanged);
            ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.ConnectionStatusChanged += new EventHandler(CMAServerConnectionStatus_ConnectionStatusChanged);
            // Adds the SIP or gatekeeper status subscription for any pending auto-call string.
            RegisterEventsForAutoMakeCall();
            navBar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(navBar_IsVisibleChanged);
            LogManager.Debug("WPFWindow::registerEvents exit");
        }

        /// <summary>
        /// Once the disconnecting view becomes hidden, if joinRPWSCallAfterHangUp is set and a call
        /// command exists, the whole upgrade and discovery sequence restarts with that same
        /// command.
        /// </summary>
        private void disconnectingView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //if is RPWS call. after hangup, re-initite handshake process.
            if ((bool)e.NewValue == false && joinRPWSCallAfterHangUp && App.CallCommand != null)
            {
                CheckUpgradeAndParseConfiguration(true);
            }
        }

        /// <summary>
        /// Same restart of the upgrade and discovery sequence, triggered when the room-control
        /// connection drops.
        /// </summary>
        private void SmartPairingManager_PPCIPDisconnectedInRoomControl(object sender, EventArgs e)
        {
            //if is RPWS call. after hangup, re-initite handshake process.
            if (joinRPWSCallAfterHangUp && App.CallCommand != null)
            {
                CheckUpgradeAndParseConfiguration(true);
            }
        }
        /// <summary>
        /// Same restart again, triggered when the room device disconnects.
        /// </summary>
        private void SmartPairingManager_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            //if is RPWS call. after hangup, re-initite handshake process.
            if (joinRPWSCallAfterHangUp && App.CallCommand != null)
            {
                CheckUpgradeAndParseConfiguration(true);
            }
        }

        //if navbar closed , adjust the mainwindow height.
        void navBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Maximized windows are left unchanged. Showing the bar adds 65 to Height and
            // MinHeight, and hiding it subtracts 65 from both, clamping Height to the new
            // MinHeight. For example, ActualHeight 700 and MinHeight 500 become 635 and 435 on
            // hide. Events where old and new values match change nothing.
            if (WindowState != WindowState.Maximized)
            {
                if (!(bool)e.OldValue && (bool)e.NewValue)
                {
                    this.Height = (this.ActualHeight + 65);
                    this.MinHeight = this.MinHeight + 65;
                }
                else if ((bool)e.OldValue && !(bool)e.NewValue)
                {
                    this.Height = (this.ActualHeight - 65);
                    this.MinHeight = this.MinHeight - 65;
                    if (this.Height < this.MinHeight)
                    {
                        this.Height = this.MinHeight;
                    }
                }
            }
        }

        private void ViewModel_BadSpeakerNotifyReceived(object sender, EventArgs e)
        {
            // Builds the bad-speaker message from the currently selected audio output. The stored
            // preference is a serialized AudioOutputDevice whose name is shown; an empty
            // preference leaves the header with nothing after it.
            BadSpeakerPopupWindow badSpeakerPopoupWin = new BadSpeakerPopupWindow();
            RealPresenceDesktop.Model.Preference.ISettingRetriever settingRetriever = ModuleContext.Instance.UserPreferenceRetriever;
            
            string currentSelectedAudioOutput = settingRetriever.GetPreferenceValue(RealPresenceDesktop.Model.Preference.PreferenceKey.AUDIO_OUTPUT);
            if (!string.IsNullOrEmpty(currentSelectedAudioOutput))
            {
                object dev;
                RealPresenceDesktop.Utilities.Util.DeserializeStrToObj(currentSelectedAudioOutput, out dev);
                XMLAPI.schema.AudioOutputDevice device = (XMLAPI.schema.AudioOutputDevice)dev;

                currentSelectedAudioOutput = device.name;

            }
            string msgText = string.Format("{0}\n{1}{2}", Utilities.StringUtils.GetString("RPD_BAD_SPEAKER_MSG"),
                Utilities.StringUtils.GetString("RPD_BAD_SPEAKER_HEADER"), currentSelectedAudioOutput);
            badSpeakerPopoupWin.msgTextBlock.Text = msgText;
            badSpeakerPopoupWin.Show();
        }

        private void XMPPManager_XMPPConnectStatusChanged(object sender, RealPresenceDesktop.Model.XMPP.XMPPConnectStatusChangedEventArgs e)
        {
            if (ModuleContext.Instance.XMPPManager.IsConnected)
            {
                UpdateMissedCountTaskbarInfo();
            }
            else
            {
                // Both branches refresh the taskbar info. While disconnected, the missed-call
                // count is first capped at 99, so 150 becomes 99.
                _incomingCallMissedCount = _incomingCallMissedCount > 99 ? 99 : _incomingCallMissedCount;
                UpdateMissedCountTaskbarInfo();
            }
        }

        private void ChatManager_GroupUnReadMsgCountReseted(object sender, EventArgs e)
        {
            UpdateMissedCountTaskbarInfo();
        }

        private void XMPPManager_XMPPUnSubscribeBuddy(object sender, RealPresenceDesktop.Model.XMPP.XMPPUnSubscribeBuddyEventArgs e)
        {
            // Clears the pending add-buddy JID in the contacts detail view when the stored JID,
            // lowercased, contains the unsubscribed JID. Only the stored side is lowercased.
            if (siderBar.MainPanel.ldapContactsDetailView != null) 
            {
                RealPresenceDesktop.ViewModel.ContactsDetailViewModel vm = siderBar.MainPanel.ldapContactsDetailView.DataContext as RealPresenceDesktop.ViewModel.ContactsDetailViewModel;
                if (vm != null)
                {
                    if (!string.IsNullOrEmpty(vm.AddBuddyRequestingJid) && vm.AddBuddyRequestingJid.ToLower().Contains(e.JID))
                        vm.AddBuddyRequestingJid = string.Empty;
                }
            }
        }
        //Received the destroy signal from XMPP
        //Change status to offline and hang up the call in client
        private void XMPPManager_XMPPLoginKickedOff(object sender, EventArgs e)
        {
            //Stop pairing with discovery rdevice.
            SmartPairingManager.SharedInstance().StopDiscoveringDevices();

            //Update status to offline
            RealPresenceDesktop.Model.CMAIntegration.ICMASigninAssistant cmaSingin = ModuleContext.Instance.CmaSigninAssistant;
            // Sign-out runs in a fixed order: device discovery is stopped, CMA logout happens,
            // status becomes Offline, the ENABLE_CMA preference is set to false and changes are
            // notified, the dial pad is hidden, and the compact window is restored.
            cmaSingin.Logout();
            siderBar.MainPanel.ViewModel.MyStatus = Utilities.ContactStatus.Offline;
            //HangUp the call, set userpreference value to false
            ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(Model.Preference.PreferenceKey.ENABLE_CMA).ChangeValueAndNotify(false.ToString(), null);
            RealPresenceDesktop.Model.Preference.PreferenceNotificationMediatorManager.Instance.NotifyChanges();
            //Hide dial pad if it's displaying 
            if (CentralPanel != null) CentralPanel.Visibility = Visibility.Hidden;
            if (ViewUtils.WPFWindow().IsCompact) ViewUtils.WPFWindow().UnCompactWPFWindow();
            // Only connected, incoming, dial-pending and ringing calls are hung up.
            // isFromKickedOff is set before HangUp executes, so code that runs during the hang-up
            // can see it.
            if (CallStatus == Model.Call.CallStatus.connected || 
                CallStatus == Model.Call.CallStatus.incomingCall ||
                CallStatus == Model.Call.CallStatus.dialPending ||
                CallStatus == Model.Call.CallStatus.ringing)
            {
                ViewUtils.isFromKickedOff = true;
                LogManager.Debug("XMPPLoginKickedOff, HangUp the call");
                RealPresenceDesktop.ViewCommands.RPDCommandManager.Instance.HangUp.Execute(null);
            }
            // While a room device is connected, only the message box is shown. Otherwise, the
            // sign-in view is brought up first and the message box is shown after it.
            if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                CustomMessageBoxHelper.Show(Utilities.StringUtils.GetString("RPD_CHAT_KICK_OFF_MESSAGE"),
               Utilities.StringUtils.GetString("RPD_CHAT_KICK_OFF_TITLE"), MessageBoxButton.OK);
            }
            else
            {
                ShowSignInView();
                CustomMessageBoxHelper.Show(Utilities.StringUtils.GetString("RPD_CHAT_KICK_OFF_MESSAGE"),
                Utilities.StringUtils.GetString("RPD_CHAT_KICK_OFF_TITLE"), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Finds the settings and sign-in panels by name in the main window, hides settings, opens
        /// sign-in at the email stage, and hides the navigation bar.
        /// </summary>
        private void ShowSignInView()
        {
            var settingView = (RealPresenceDesktop.View.Setting.SettingPanel)Utilities.ViewUtils.WPFWindow().FindName("settingPanel");
            settingView.Visibility = Visibility.Hidden;
            var signInView = (RealPresenceDesktop.View.Setting.SignInPanel)Utilities.ViewUtils.WPFWindow().FindName("signInView");
            signInView.showSignInViewAndDeactiveDialpad();
            signInView.showSignInDetailsView(RealPresenceDesktop.View.Setting.SignInStage.EmailStage);

            ShowNavBar(false, false);
        }

        #endregion
    }
}
