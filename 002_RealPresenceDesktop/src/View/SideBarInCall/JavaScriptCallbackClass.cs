/*
 * Bridges an embedded browser page and the in-call WPF window. The page calls
 * HandleJavaScriptMethod with a JSON message. Outgoing requests are built into script text and run
 * in that page with eval. Messages drive a fixed handshake: an init reply triggers one login, a
 * login reply triggers the meeting join and the sidebar-only view, and a join reply marks the call
 * joined and shows the web panel. Later notifications toggle content display through DoContent and
 * update the sidebar, toolbar flags and mute state, or hang up the first call session on
 * disconnect. The mInitComplete field and shared ViewUtils flags decide which steps may run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using RealPresenceDesktop.Model.CCE;
using System.Windows.Threading;
using System.Diagnostics;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.CCE.RpwsRequest;
using RealPresenceDesktop.Model.CCE.RpwsRequest.MeetingCollab;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.CCE.RpwsResponse;
using RealPresenceDesktop.Model.CCE.RpwsResponse.Auth;
using RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using RealPresenceDesktop.Model.CCE.RpwsRequest.Auth;
using System.Security.Cryptography;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.View;
using RealPresenceDesktop.View.PreviewWindow;
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.View.SideBarInCall
{
    /// <summary>
    /// Marked COM-visible so the hosted browser page can reach the public methods of the instance
    /// it is given.
    /// </summary>
    [ComVisible(true)]
    public class JavaScriptCallbackClass
    {
        //flag to indicate what if the RPWS.init is complete
        private bool mInitComplete = false;

        /// <summary>
        /// Do RPWS request
        /// </summary>
        /// <param name="requestType"></param>
        /// <param name="requestObj">set null if there is not contents in the body</param>
        /// <returns></returns>
        private bool DoRequest(RPWS_REQUEST_TYPE requestType, Object requestObj = null)
        {
            bool isOk = false;

            try
            {
                // Each request type maps to a format with a {0} placeholder for the body; a type
                // with no format only produces an "Unsupported request type" log line and runs no
                // script.
                string requestFormat = RpwsUtils.GetRequestMethodFormat(requestType);
                if (null != requestFormat && !String.IsNullOrEmpty(requestFormat))
                {
                    // Requests without a body substitute an empty string, so DoLeave and
                    // DoEndMeeting run their format with the placeholder emptied.
                    String jsonStr = String.Empty;

                    if (null != requestObj)
                    {
                        jsonStr = RpwsUtils.ConvertToJson(requestObj);
                    }

                    String requestStr = String.Format(requestFormat, jsonStr);

                    // Login requests are masked only in the log; the unmasked requestStr is still
                    // what runs in the page. A login type with a null requestObj throws at GetType
                    // and ends in the catch below without running any script.
                    if (requestType == RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN
                        && requestObj.GetType() == typeof(LoginRequestData))
                    {
                        String password = ((LoginRequestData)requestObj).password;
                        String filterLogStr = requestStr.Replace(password, "******");
                        LogManager.Debug(String.Format("[RPWS] : {0}", filterLogStr));
                    }
                    else if (requestType == RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN && requestObj is RPWSLoginRequestData)
                    {
                        // For endpoint login, the whole JSON body, which carries the endpoint key
                        // and signature, is replaced by asterisks in the logged text.
                        LogManager.Debug(String.Format("[RPWS] : {0}", String.Format(requestFormat, "******")));
                    }
                    else if (requestType == RPWS_REQUEST_TYPE.RPWS_EPCTRL_CLICK_TO_JOIN_REQUEST
                        || requestType == RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN)
                    {
                        String filterLogStr = requestStr;

                        // For join requests carrying a meeting PIN, everything after the last
                        // colon is treated as the PIN and masked.
                        if (requestStr.IndexOf("meetingPin", StringComparison.InvariantCultureIgnoreCase) > -1)
                        {
                            String[] tmpList = requestStr.Split(':');
                            if (tmpList.Length > 0)
                            {
                                String meetingPin = tmpList[tmpList.Length - 1];
                                // Example: for a requestStr ending in "meetingPin":"1234"}} the
                                // last piece is "1234"}}, which becomes "******"}}; Replace swaps
                                // every occurrence of that piece, and the fixed }} suffix means
                                // the masking only fits when the PIN is the final field.
                                filterLogStr = requestStr.Replace(meetingPin, "\"******\"}}");
                            }
                        }

                        LogManager.Debug(String.Format("[RPWS] : {0}", filterLogStr));
                        
                    }else
                    {
                        LogManager.Debug(String.Format("[RPWS] : {0}", requestStr));
                    }

                    // The built script runs through eval in the RPWS web view page; the script's
                    // return value is discarded, and results come back as messages to
                    // HandleJavaScriptMethod.
                    ViewUtils._RpwsWebViewPanel.RpwsWebBrowserContent.InvokeScript("eval", new object[] { requestStr });
                }
                else
                {
                    LogManager.Debug(String.Format("[RPWS] Unsupported request type [{0}]", requestType.ToString()));
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the script call, is logged and swallowed, so it
                // does not propagate to the handshake or UI code that made the request.
                LogManager.Exception(e);
            }
            return isOk;
        }


        /// <summary>
        /// Do RPWS set value request
        /// </summary>
        /// <param name="requestType"></param>
        /// <param name="requestObj">set null if there is no contents in the body</param>
        /// <returns></returns>
        private bool DoSetValueRequest(RPWS_REQUEST_TYPE requestType, SetValueRequestData requestObj = null)
        {
            bool isOk = false;

            try
            {
                string requestFormat = RpwsUtils.GetRequestMethodFormat(requestType);
                if (null != requestFormat && !String.IsNullOrEmpty(requestFormat))
                {
                    // Unlike DoRequest, the value is put into the format as is, without JSON
                    // conversion; DoSetView("sidebaronly") puts sidebaronly into the placeholder.
                    // A null requestObj throws here and is caught below.
                    String jsonStr = requestObj.value;

                    String requestStr = String.Format(requestFormat, jsonStr);
                    LogManager.Debug(String.Format("[RPWS] : {0}", requestStr));
                    ViewUtils._RpwsWebViewPanel.RpwsWebBrowserContent.InvokeScript("eval", new object[] { requestStr });
                }
                else
                {
                    LogManager.Debug(String.Format("[RPWS] Unsupported request type [{0}]", requestType.ToString()));
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }
            return isOk;
        }

        private void DoLogin()
        {
            // The endpoint login uses the call command's endpoint key and signature, with
            // TransferSession always true; it is sent only from the init handler, so at most once
            // per instance.
            RPWSLoginRequestData data = new RPWSLoginRequestData();
            data.EndpointKey = App.CallCommand.EndpointKey;
            data.TransferSession = true;
            data.EndpointSignature = App.CallCommand.GetEndpointSignature();
            DoRequest(RPWS_REQUEST_TYPE.RPWS_AUTH_LOGIN, data);
        }

        private void DoJoin()
        {
            // Joins the meeting whose ID is the call command's lobby code; sent after a successful
            // login reply.
            MeetingCollabJoinRequestData data = new MeetingCollabJoinRequestData();
            data.meetingID = App.CallCommand.LobbyCode;
            DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN, data);
        }

        public void DoReJoin(String vmr)
        {
            // A rejoin goes out only for a non-empty VMR, after init has finished and before a
            // join reply has set isWeBrowserLoadCompleted; once joined, further calls do nothing.
            if(!String.IsNullOrEmpty(vmr) && mInitComplete && ViewUtils._RpwsWebViewPanel.isWeBrowserLoadCompleted == false)
            {
                
                MeetingCollabJoinRequestData data = new MeetingCollabJoinRequestData();
                data.meetingID = vmr;

                DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_JOIN, data);
            }
        }

        public void DoLeave()
        {
            // Sent without a body; DoRequest fills the placeholder with an empty string.
            DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_LEAVE, null);
        }

        public void DoEndMeeting()
        {
            // Same bodyless path as DoLeave, but with the hang-up-all request type.
            DoRequest(RPWS_REQUEST_TYPE.RPWS_MEETING_COLLAB_HANG_UP_ALL, null);
        }

        public void DoSetView(string name)
        {
            // View names used in this class are sidebaronly, stagewithsidebar and stageonly; the
            // name reaches the script unconverted through DoSetValueRequest.
            SetValueRequestData data = new SetValueRequestData();
            data.value = name;

            DoSetValueRequest(RPWS_REQUEST_TYPE.RPWS_SET_VIEW, data);
        }

        public void DoGO(String to)
        {
            SetValueRequestData data = new SetValueRequestData();
            data.value = to;

            DoSetValueRequest(RPWS_REQUEST_TYPE.RPWS_GO, data);
        }

        /// <summary>
        /// the entrance of  JavaScriptCallbackClass
        /// </summary>
        /// <param name="arg">the parameter arg is passed from the HTML page through window.external,
        ///                       which is an instance of JavaScriptCallbackClass. 
        /// </param>
        public void HandleJavaScriptMethod(string arg)
        {
            // The root part is parsed first only to read source and event, which select the
            // concrete type for the second, detailed parse of the same text.
            RpwsRootResponse rootResp = RpwsUtils.ParseRootResponse(arg);
            Type responseType = RpwsUtils.GetResponseType(rootResp.source, rootResp.@event);

            // Logging happens before the null check, so messages of unknown type are still logged
            // with the [RPWS] prefix; only LogResponse messages get [WebView].
            if(responseType != typeof(LogResponse)){
                LogManager.Debug(String.Format("[RPWS] : {0}", arg));
            }
            else
            {
                LogManager.Debug(String.Format("[WebView] : {0}", arg));
            }

            // Source and event pairs with no known response type stop here.
            if (null == responseType) return;

            IResponse response = (IResponse)RpwsUtils.ParseDetailResponse(arg, responseType);


            if (response is RpwsInitResponse)
            {
                // mInitComplete makes login happen once: a later successful init reply is ignored.
                // DoReJoin also stays disabled until this point.
                if (response.IsOK() && mInitComplete == false)
                {
                    mInitComplete = true;
                    DoLogin();
                }
            }
            else if (response is LoginResponse)
            {
                if (response.IsOK())
                {
                    // The join is sent before the view change; in a content-only call the view is
                    // left as it is.
                    DoJoin();
                    if (!App.IsContentOnlyRpwsCall())
                        DoSetView("sidebaronly");//STUN-6552
                }
            }
            else if (response is JoinResponse)
            {
                if (response.IsOK())
                {
                    // On join success, the call is marked joined. Then either the content-only
                    // status moves from idle to connected or the web panel is taken out of the
                    // video grid. Then the panel is shown and isWeBrowserLoadCompleted is set,
                    // which also blocks later DoReJoin calls.
                    App.IsRPWSJoined = true;
                    if (App.IsContentOnlyRpwsCall())
                    {
                        WPFWindow win = ViewUtils.WPFWindow();
                        if (win.ViewModel.ContentOnlyCallStatus == CallStatus.idle)
                            win.ViewModel.ContentOnlyCallStatus = CallStatus.connected;
                    }
                    else
                    {
                        ViewUtils.WPFWindow().videoGridCell.Children.Remove(ViewUtils._RpwsWebViewPanel);
                    }
                    ViewUtils._RpwsWebViewPanel.Visibility = Visibility.Visible;
                    ViewUtils._RpwsWebViewPanel.isWeBrowserLoadCompleted = true;
                    // The side toolbar may not exist yet, so its RPWS button state is updated only
                    // when it is present.
                    if (ViewUtils.WPFWindow().sideViewToolbar != null)
                        ViewUtils.WPFWindow().sideViewToolbar.setButtonStatusForRPWSCall();
                    LogManager.Debug("RPWS load completed");
                }
            }
            else if (response is Disconnected)
            {
                if (response.IsOK())
                {
                    // Hang-up applies only when the first call session is connected; with no
                    // sessions or any other status, the disconnect message changes nothing.
                    if (ModuleContext.Instance.CallManager.callSessions.Count > 0 &&
                        ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.connected)
                    {
                        // Only two reason codes map to localized messages; any other reason leaves
                        // DisconnectReason as it was before the hang-up.
                        string reason = ((Disconnected)response).GetDisconnecReason();
                        if (reason.Equals("MEA_STATUS_DROPPED_FROM_MEETING"))
                        {
                            App.CallCommand.DisconnectReason = StringUtils.GetString("RPD_RPWS_DROPPED_FROM_MEETING");
                        }
                        else if (reason.Equals("MEA_STATUS_ATTENDEE_WITH_SAME_ADDRESS_JOINED"))
                        {
                            App.CallCommand.DisconnectReason = StringUtils.GetString("RPD_RPWS_ATTENDEE_WITH_SAME_ADDRESS_JOINED");
                        }
                        
                        ModuleContext.Instance.CallManager.callSessions[0].hangUp();
                    }
                }
            }
            else if (response is MeetingStatusNotification)
            {
                if (response.IsOK())
                {
                    // The notification value is unwrapped into one concrete notification object;
                    // types other than the four handled below are ignored.
                    Object obj = ((MeetingStatusNotification)response).value.GetExplicitResponseObject();

                    if (obj is StageUpdateNotification)
                    {
                        StageUpdateNotificationValue stageUpdate = ((StageUpdateNotification)obj).value;
                        if (null != stageUpdate)
                        {
                            // A content stage update starts or stops content display. A menu
                            // update either shows the sidebar inside the web view or hides it and
                            // unchecks the detail menu so the toolbar matches.
                            if (stageUpdate.type.Equals(StageUpdateNotificationValue.TYPE_CONTENT))
                            {
                                DoContent(stageUpdate.isShow);
                            }
                            else if (stageUpdate.type.Equals(StageUpdateNotificationValue.TYPE_MENU))
                            {
                                if (stageUpdate.isShow)
                                {
                                    ViewUtils.ShowSidebarInWebview();
                                }
                                else
                                {
                                    ViewUtils.ShowSidebar(false);
                                    ViewUtils.WPFWindow().talkingtoolbar.detailMenu.IsChecked = false;
                                }
                            }
                        }

                    }
                    else if (obj is PresentationRightsNotification)
                    {
                        WPFWindow win = ViewUtils.WPFWindow();
                        // The presentation-rights message is shown only when group chat and roster
                        // are supported and the user is not already looking at the Participants
                        // web view with the detail menu checked.
                        if (App.CallCommand.SupportGroupChatAndRoster && (!win.talkingtoolbar.detailMenu.IsChecked.GetValueOrDefault(false) || ViewUtils._RpwsWebViewType != ViewUtils.RpwsWebViewType.Participants))
                        {
                            win.talkingtoolbar.ViewModel.RPWSCallMessage = String.Format(StringUtils.GetString("RPD_TOOLBAR_RPWSCALL_PRESENTATION_RIGHT"), ((PresentationRightsNotification)obj).value.participant);
                            win.talkingtoolbar.ViewModel.RPWSPresentationRightMessage = true;
                            win.sideViewToolbar.ViewModel.RPWSPresentationRightMessage = true;
                        }
                        
                    }
                    else if (obj is PrivilegesNotification)
                    {
                        PrivilegesNotificationValue value = ((PrivilegesNotification)obj).value;
                        // The end-meeting privilege goes to the call command, and the
                        // content-sharing privilege goes to both toolbars so they show the same
                        // state.
                        App.CallCommand.EndMeeting = value.EndMeeting;
                        
                        WPFWindow win = ViewUtils.WPFWindow();
                        win.sideViewToolbar.ViewModel.IsSupportRpwsContent = value.ShareContent;
                        win.talkingtoolbar.ViewModel.IsSupportRpwsContent = value.ShareContent;
                    }
                    else if (obj is MuteNotification)
                    {
                        MuteNotificationValue value = ((MuteNotification)obj).value;
                        WPFWindow win = ViewUtils.WPFWindow();
                        // The meeting's mute status is written to both toolbars so they stay in
                        // step.
                        win.sideViewToolbar.ViewModel.RPWSAudioInputMuted = value.status;
                        win.talkingtoolbar.ViewModel.RPWSAudioInputMuted = value.status;
                    }
                }

            }
        }

        public void DoContent(bool isShowContent)
        {
            // Without HTML5 content support, both show and hide requests are ignored.
            if (!App.CallCommand.SupportHTML5Content)
                return;

            // Dispatcher.CurrentDispatcher belongs to the calling thread, so the delegate runs
            // synchronously on that same thread.
            Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
            {
                if (isShowContent)
                {
                    WPFWindow win = ViewUtils.WPFWindow();

                    // _isReceivingContent makes showing idempotent: a repeated show while content
                    // is already received skips the view change and the panel move. The flag is
                    // set here so that the hide branch knows to undo this layout.
                    if (ViewUtils._isIEVersionOK && !ViewUtils._isReceivingContent)
                    {
                        ViewUtils._isReceivingContent = true;

                        if (ViewUtils.IsSiderbarVisible() && ViewUtils._RpwsWebViewType != ViewUtils.RpwsWebViewType.UnKnown)
                        {
                            DoSetView("stagewithsidebar");
                            
                            // With the sidebar open and a known web view type, the sidebar's first
                            // column collapses to zero width and the outer grid's second column
                            // takes the width of the sidebar's second column.
                            win.siderBar.sideBarInCallView.rootGrid.ColumnDefinitions[0].Width = new GridLength(0);
                            win.rootLayoutGrid.ColumnDefinitions[1].Width = win.siderBar.sideBarInCallView.rootGrid.ColumnDefinitions[1].Width;
                        }
                        else
                        {
                            DoSetView("stageonly");
                        }

                        if (!App.IsContentOnlyRpwsCall())
                        {
                            if (win.rpwsDisconnectingView.Visibility != Visibility.Visible)
                            {
                                // Add throws if the panel still has another visual parent, so the
                                // sidebar removal must come first. The whole move is skipped while
                                // the disconnecting view is visible.
                                win.siderBar.sideBarInCallView.RemoveWebView();
                                win.videoGridCell.Children.Add(ViewUtils._RpwsWebViewPanel);
                                ViewUtils._RpwsWebViewPanel.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else if (!ViewUtils._isIEVersionOK)
                    {
                        //Only show IE prompt info, don't enter content only mode.
                        win.iePromptView.Visibility = Visibility.Visible;
                        // For audio-only calls, the audio-only view is hidden while the IE prompt
                        // shows; the hide branch reverses both steps.
                        if (App.CallCommand.IsAudioOnly)
                            win.audioOnly.Visibility = Visibility.Hidden;
                    }

                    //Show preview window when receive content.
                    if (!App.CallCommand.IsAudioOnly && !App.IsContentOnlyRpwsCall())
                    {
                        // The preview window is created lazily once and reused across show and
                        // hide cycles. It is shown, pinned bottom-left and reset to normal only
                        // when it is not already visible and no disconnect view is showing.
                        if (null == ViewUtils._ecsPreviewWindow)
                        {
                            ViewUtils._ecsPreviewWindow = new ECSPreviewWindow(ViewUtils.WPFWindow(), ViewUtils.WPFWindow().videoGridCell);
                        }

                        if (!ViewUtils.IsECSPreviewWindowVisible())
                        {
                            if (win.rpwsDisconnectingView.Visibility != Visibility.Visible)
                            {
                                ViewUtils._ecsPreviewWindow.ShowAndStartAutoPin();
                                ViewUtils._ecsPreviewWindow.ResetPinLocation(PinLocation.BottomLeft);
                                ViewUtils._ecsPreviewWindow.ResetWindowToNormalState();
                            }

                        }
                    }

                }
                else if (!App.IsContentOnlyRpwsCall())
                {
                    WPFWindow win = ViewUtils.WPFWindow();

                    // Hiding mirrors showing: it acts only if content was being received. It
                    // clears the flag, switches back to sidebaronly and takes the panel out of the
                    // video grid.
                    if (ViewUtils._isIEVersionOK && ViewUtils._isReceivingContent)
                    {
                        ViewUtils._isReceivingContent = false;
                        DoSetView("sidebaronly");

                        win.videoGridCell.Children.Remove(ViewUtils._RpwsWebViewPanel);

                        if (ViewUtils.IsSiderbarVisible() && ViewUtils._RpwsWebViewType != ViewUtils.RpwsWebViewType.UnKnown)
                        {
                            // The fixed widths 260 and 324 replace the collapsed widths set by the
                            // show branch; the panel is then shown in the sidebar again.
                            win.siderBar.sideBarInCallView.rootGrid.ColumnDefinitions[0].Width = new GridLength(260);
                            win.rootLayoutGrid.ColumnDefinitions[1].Width = new GridLength(324);

                            ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.RpwsWebView.ToString(), true);
                        }                        
                    }
                    else if (!ViewUtils._isIEVersionOK && !App.IsContentOnlyRpwsCall())
                    {
                        //Only show IE prompt info, don't exit content only mode.
                        win.iePromptView.Visibility = Visibility.Hidden;
                        if (App.CallCommand.IsAudioOnly)
                            win.audioOnly.Visibility = Visibility.Visible;
                    }

                    //Hide preview window when no content.
                    if (!App.CallCommand.IsAudioOnly && !App.IsContentOnlyRpwsCall())
                    {
                        // The preview window is hidden only if it has been created at some point.
                        if (null != ViewUtils._ecsPreviewWindow)
                            ViewUtils._ecsPreviewWindow.HideAndStopAutoPin();
                    }
                }
                else
                {
                    WPFWindow win = ViewUtils.WPFWindow();
                    // In a content-only call, a hide request makes no layout change; it only makes
                    // sure the detail menu is checked.
                    if (!win.talkingtoolbar.detailMenu.IsChecked.GetValueOrDefault(false))
                        win.talkingtoolbar.detailMenu.IsChecked = true;
                }
            }));
        }
    }
}
