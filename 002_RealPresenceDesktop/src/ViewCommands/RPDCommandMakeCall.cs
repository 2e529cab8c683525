/*
 * Turns a dialed string into an outgoing call, or into a room-device call or a meeting join when
 * the app is paired. CanExecute enables dialing when no call session exists and at least one of
 * H.323 or SIP is enabled, and also whenever the main window is in pairing mode. Execute tries
 * three paths in order. A connected room-control pairing forwards the string to the room device.
 * An active or pending CCE pairing joins a meeting by a code taken from the string. Otherwise the
 * string is checked for reserved codes and protocol prefixes before PlaceCallAssistant places the
 * call.
 */
using System;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;
using RealPresenceDesktop.ViewModel.Calendar;
using RealPresenceDesktop.XMLAPI.schema;
using System.Collections.Generic;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Model.CCE;
using System.Windows;

namespace RealPresenceDesktop.ViewCommands {
    public class RPDCommandMakeCall : ICommand {
        /// <summary>
        /// Fetched once when the command is built; Execute reads its pairing mode and connection
        /// states again on every run.
        /// </summary>
        private ISmartPairingManager smartPairingMgr = SmartPairingManager.SharedInstance();

        public bool CanExecute(object parameter)
        {
            // Without network information the command is disabled before any call state is read.
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                LogManager.Info("RPDCommandMakeCall::CanExecute - NetworkConnectionInfo is null");
                return false;
            }
            bool bCanExec = false;
            try
            {
                Dictionary<string, object> callInfoDictionary = parameter as Dictionary<string, object>;

                int callSessionCount = ModuleContext.Instance.CallManager.callSessions.Count;
                // An existing call session blocks a new call, since bCanExec stays false unless
                // pairing mode sets it below.
                if (callSessionCount == 0)
                {
                    bCanExec = true;
                }

                // With both protocols disabled, dialing is blocked even when no call exists.
                if (!ModuleContext.Instance.PlaceCallAssistant.IsCallTypeEnable(CallType.H323) &&
                    !ModuleContext.Instance.PlaceCallAssistant.IsCallTypeEnable(CallType.SIP))
                {
                    LogManager.Debug("RPDCommandMakeCall::CanExecute - H323 and SIP both disabled");
                    bCanExec = false;
                }

                // Checked last so that pairing mode overrides both checks above: a paired window
                // can dial during a call or with both protocols off.
                if (ViewUtils.WPFWindow().IsPairingMode())
                {
                    bCanExec = true;
                }
            }
            catch (Exception e)
            {
                // An exception returns whatever bCanExec held when it was thrown, which is false
                // if it came before the session count check.
                LogManager.Error("RPDCommandMakeCall::CanExexute errored");
                LogManager.Exception(e);
            }
            LogManager.Debug("RPDCommandMakeCall::CanExexute - {0}", bCanExec);
            return bCanExec;
        }

        public void Execute(object parameter)
        {
            LogManager.Debug("RPDCommandMakeCall::Execute - Enter...");
            string number = parameter as string;
            // A null, empty or non-string parameter skips every path and only logs the exit.
            if (!String.IsNullOrEmpty(number))
            {
                number = number.Trim();
                // Room-control path: the string is sent to the paired room device instead of being
                // placed locally.
                if ( smartPairingMgr.CurrentSmartPairingMode == SmartPairingMode.RoomControl && smartPairingMgr.ConnectionStatus == RoomDeviceConnectionStatus.Connected )
                {
                    // Any PPCIP link that is up or still connecting is dropped before the call
                    // command goes to the room device.
                    if ( smartPairingMgr.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected || smartPairingMgr.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connecting )
                    {
                        smartPairingMgr.PPCIP.Disconnect();
                    }
                    smartPairingMgr.RoomControl.sendCallCommand(number);
                }
                else{
                    // CCE path: the dial string is reduced to a meeting code, so "sip:1234@host"
                    // loses "sip:" at the first colon and "@host" at the first '@', leaving
                    // "1234".
                    if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.PAIRING || ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.PAIRED)
                    {
                        string vmrCode = number;
                        int splitIdx = vmrCode.IndexOf(':');
                        if (splitIdx != -1)
                        {
                            vmrCode = vmrCode.Substring(splitIdx + 1);
                        }

                        splitIdx = vmrCode.IndexOf('@');
                        if (splitIdx != -1)
                        {
                            vmrCode = vmrCode.Substring(0, splitIdx);
                        }

                        MessageBoxResult ret = MessageBoxResult.Yes;
                        // Confirmation is asked only when a different meeting is under way; with
                        // no meeting, or the same code, ret stays Yes and the join goes ahead.
                        if (ModuleContext.Instance.CalendarManager.HasOnGoingMeeting &&
                            ModuleContext.Instance.CalendarManager.OnGoingMeetingNum != vmrCode)
                        {
                            ret = CustomMessageBoxHelper.Show(StringUtils.GetString("RPD_CCE_JOIN_CONFIRM_MESSAGE"), StringUtils.GetString("RPD_CCE_DIALOUT_JOIN_CONFIRM_CAPTION"), MessageBoxButton.YesNo);
                        }
                        if (ret == MessageBoxResult.Yes)
                        {
                            // Joins with both the code and the full trimmed string. The meeting
                            // name then comes from the first calendar entry with this code and a
                            // real name, skipping the localized in-progress placeholder, and stays
                            // empty when none matches.
                            ModuleContext.Instance.CCEManager.JoinMeeting(vmrCode, string.Empty, number, string.Empty);
                            CalendarPanelViewModel viewModel = ViewUtils.WPFWindow().siderBar.MainPanel.calendarPanel.DataContext as CalendarPanelViewModel;
                            string meetingName = string.Empty;
                            foreach (CalendarInformationListItem item in viewModel.InfoList)
                            {
                                if (vmrCode.Equals(item.VmrCode) && !string.IsNullOrEmpty(item.MeetingName) && !StringUtils.GetString("RPD_CALENDAR_CONFERENCE_IN_PROGRESS").Equals(item.MeetingName))
                                {
                                    meetingName = item.MeetingName;
                                    break;
                                }
                            }
                            ModuleContext.Instance.CCEManager.CurrentMeetingName = meetingName;
                        }
                    }
                    else
                    {
                        // Direct-call path: the default type comes from the view and is replaced
                        // when the string carries a protocol prefix.
                        CallType callType = ViewUtils.GetCallType();

                        if(number!=null){
                            number = number.Trim();
                        }
                        // This reserved string turns on the cloud feature in the side bar and the
                        // settings panel and places no call.
                        if (number == "##800.01#")
                        {
                            ViewUtils.WPFWindow().siderBar.MainPanel.EnableCloudFeature();
                            ViewUtils.WPFWindow().settingPanel.EnableCloudFeature();
                            return;
                        }


                        // This string is swallowed without placing a call.
                        if (number == "#001#")
                        {
                            return;
                        }

                        //sip h323 prefix
                        if (number.Length > 4)
                        {
                            // The prefix match ignores case and needs at least one character after
                            // it, so "SIP: 1234" becomes a SIP call to "1234" with recall off. A
                            // bare "sip:" falls through to the default path unchanged.
                            if (number.Substring(0, 4).ToLower().Equals("sip:"))
                            {
                                callType = CallType.SIP;
                                number = number.Substring(4, number.Length - 4).Trim();
                                ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, number, "", false);
                                return;
                            }
                        }
                        if (number.Length > 5)
                        {
                            if (number.Substring(0, 5).ToLower().Equals("h323:"))
                            {
                                callType = CallType.H323;
                                number = number.Substring(5, number.Length - 5).Trim();
                                ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, number, "", false);
                                return;
                            }
                        }
                        if (number.Length > 6)
                        {
                            if (number.Substring(0, 6).ToLower().Equals("h.323:"))
                            {
                                callType = CallType.H323;
                                number = number.Substring(6, number.Length - 6).Trim();
                                ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, number, "", false);
                                return;
                            }
                        }
                        // Only unprefixed strings use the view's recall setting; the prefixed
                        // calls above always pass false.
                        bool ifNeedRecall = ViewUtils.GetIfNeedRecall();
                        ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, number, "", ifNeedRecall);
                    }
                 }
           }
           LogManager.Debug("RPDCommandMakeCall::Execute - Exit...");
        }

        public event EventHandler CanExecuteChanged
        {
            // Tied to WPF's RequerySuggested, so bound controls re-check CanExecute whenever WPF
            // raises a requery, for example after user input.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

    }

 }
