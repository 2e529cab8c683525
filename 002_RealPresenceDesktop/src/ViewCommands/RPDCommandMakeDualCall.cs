/*
 * WPF command that places a call to a chosen address of a contact. CanExecute allows it only while
 * network connection info exists, no call session is active, and H.323 or SIP calling is enabled.
 * Its CanExecuteChanged rides on CommandManager.RequerySuggested, so WPF re-evaluates it whenever
 * commands are re-queried. Execute either hands the address's IP to a connected room system in
 * room-control mode, or places the call locally by LDAP user name. In the local case it then
 * closes the contact's devices pop-up and bumps its dial count, refreshing the dial pad's
 * frequent-contacts list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using RealPresenceDesktop.Utilities;

using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.XMLAPI.schema;

using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.ViewModel.Calendar;

using RealPresenceDesktop.Model.LDAP;

using RealPresenceDesktop.View;

namespace RealPresenceDesktop.ViewCommands
{
    //http://msdn.microsoft.com/en-us/magazine/dd419663.aspx#id0070035
    public class RPDCommandMakeDualCall : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Taken once per command instance from the shared smart-pairing manager and read on every
        /// Execute.
        /// </summary>
        ISmartPairingManager smartPairingMgr = SmartPairingManager.SharedInstance();

        public bool CanExecute(object parameter)
        {
            if (ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo == null)
            {
                return false;
            }
            
            bool toEvaluate = false;

            Dictionary<string, object> addressInfos = parameter as Dictionary<string, object>;
            
            // Can make a call if there are no calls.
            int count = ModuleContext.Instance.CallManager.callSessions.Count;
            if (count == 0)
            {
                toEvaluate = true;
            }

            // Even with no sessions, the command stays disabled unless at least one of H.323 and
            // SIP is enabled. The result is true only when both checks pass.
            if ((ModuleContext.Instance.PlaceCallAssistant.IsCallTypeEnable(CallType.H323) || ModuleContext.Instance.PlaceCallAssistant.IsCallTypeEnable(CallType.SIP)) == false)
			{
				toEvaluate = false;
			}

            return toEvaluate;
        }

        public void Execute(object parameter)
        {
            LogManager.Debug("RPDCommandMakeDualCall::Execute - Enter...");

            // The parameter must be a List<Object> of exactly two entries, with the address first
            // and the contact second. Any other shape, or an address that is not an AddressInfos,
            // makes Execute do nothing beyond logging.
            List<Object> paramList = parameter as List<Object>;

            if (paramList != null && paramList.Count == 2)
            {
                AddressInfos info = paramList[0] as AddressInfos;
                ContactInfo contact = paramList[1] as ContactInfo;

                // Something we can do with this information?
                if (info != null)
                {
                    // The room system is used only when the pairing mode is RoomControl and the
                    // room device is connected. Otherwise the call goes through the local
                    // place-call path.
                    if ((smartPairingMgr.CurrentSmartPairingMode == SmartPairingMode.RoomControl) && (smartPairingMgr.ConnectionStatus == RoomDeviceConnectionStatus.Connected))
                    {
                        // An active or pending PPCIP connection is dropped before the room system
                        // is told to dial.
                        if (smartPairingMgr.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected || smartPairingMgr.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connecting)
                        {
                            smartPairingMgr.PPCIP.Disconnect();
                        }

                        // Initiate the call via the room systems
                        smartPairingMgr.RoomControl.sendCallCommand(info.IPAddress);
                    }
                    else
                    {
                        // The local path needs the contact because the call is placed by its LDAP
                        // user name and its pop-up and dial count are updated afterwards. The room
                        // path uses only the address's IP and ignores the contact.
                        if (contact != null)
                        {
							//IEX-2156, using name to place call
                            CallType callType = ViewUtils.GetCallType();
                            bool requestRecall = ViewUtils.GetIfNeedRecall();
                            ModuleContext.Instance.PlaceCallAssistant.PlaceCall(callType, info, contact.LDAPUserName, requestRecall);

                            // Close the ldap pop-up
                            contact.IsDevicesPopupOpen = false;

                            // Increase the contact's dial count
                            IncreaseLocalDialCount(contact);
                        }
                    }

                }
            }

            LogManager.Debug("RPDCommandMakeDualCall::Execute - Exit...");
        }

        /// <summary>
        /// Records one more dial for the contact through the LDAP manager, then refreshes the dial
        /// pad's frequent-contacts list. The refresh therefore runs after the stored count has
        /// changed.
        /// </summary>
        private void IncreaseLocalDialCount(ContactInfo contact)
        {
            LogManager.DebugMethodEnter();
            // Update the XML file
            ModuleContext.Instance.LDAPManager.IncreaseLocalDialCount(contact);

            // Get the UI things
            WPFWindow wpfWindow = ViewUtils.WPFWindow();
            // The dial pad view is reached through the main window's side bar panel.
            DialPadView dialpadView = wpfWindow.siderBar.MainPanel;

            // Refresh the frequent contact's list
            dialpadView.ldapView.updateLocalFrequentContacts();
            LogManager.DebugMethodExit();
        }
    }
}
