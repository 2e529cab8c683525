/*
 * Turns the paired room system's call state into the connecting screen's caption and its answer
 * and hang-up buttons. The constructor subscribes to RoomDeviceCallStatusChanged on the shared
 * smart-pairing UI manager. Each status event sets IsIncomingCall and ConnectingInfo. Both
 * commands are created on first read and read that flag: Accept is enabled only while it is true,
 * and Hang up sends reject for an incoming call and hangup for any other. The commands act through
 * the manager's RoomControl.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// The screen shown while the paired room system places or receives a call: who is called or
    /// calling, and the buttons to answer (incoming only) and to hang up, sent to the room system.
    /// </summary>
    public class PPCIPConnectingViewModel : ViewModelBase
    {
        private UIElement _element = null;
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        private string _connectingInfo = string.Empty;
        private bool _isIncomingCall = false;
        private ICommand _acceptCommand;
        private ICommand _hangupCommand;

        public PPCIPConnectingViewModel(UIElement element)
        {
            _element = element;
            // Removing the handler before adding it means this instance is attached only once to
            // the shared manager, even if the same handler was already registered.
            smartPairingUIMgr.RoomDeviceCallStatusChanged -= smartPairingUIMgr_RoomDeviceCallStatusChanged;
            smartPairingUIMgr.RoomDeviceCallStatusChanged += smartPairingUIMgr_RoomDeviceCallStatusChanged;
        }

        private void smartPairingUIMgr_RoomDeviceCallStatusChanged(object sender, RoomDeviceCallStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                // Ringing is the outgoing case: the caption is the localized connecting text, one
                // space, then OutgoingCallAddress, and IsIncomingCall false disables Accept.
                case RoomDeviceCallStatus.Ringing:
                    IsIncomingCall = false;
                    ConnectingInfo = string.Format("{0} {1}", StringUtils.GetString("RPD_TOOLBAR_CONNECTING"),
                        smartPairingUIMgr.SmartPairingManager.RoomControl.OutgoingCallAddress);
                    break;
                // An incoming call shows the incoming-call text with IncomingCallAddress and turns
                // on the flag that enables Accept and makes Hang up send a reject.
                case RoomDeviceCallStatus.Incoming:
                    IsIncomingCall = true;
                    ConnectingInfo = string.Format("{0} {1}", StringUtils.GetString("RPD_TOOLBAR_INCOMINGCALL"),
                        smartPairingUIMgr.SmartPairingManager.RoomControl.IncomingCallAddress);
                    break;
                // Once the call is up or gone, the caption is cleared and the flag reset, so Hang
                // up then sends a plain hangup. Any other status leaves both values as they were.
                case RoomDeviceCallStatus.Connected:
                case RoomDeviceCallStatus.Disconnected:
                    IsIncomingCall = false;
                    ConnectingInfo = string.Empty;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Answers the call ringing on the room system.
        /// </summary>
        public ICommand AcceptCommand
        {
            get
            {
                if (_acceptCommand == null)
                {
                    // The second lambda is the can-execute check; it reads IsIncomingCall each
                    // time it is queried.
                    _acceptCommand = new RelayCommand(
                        param => smartPairingUIMgr.SmartPairingManager.RoomControl.sendAnswerIncomingCallCommand(),
                        param => IsIncomingCall);
                }
                return _acceptCommand;
            }
        }

        /// <summary>
        /// Declines the room system's incoming call, or ends its call.
        /// </summary>
        public ICommand HangupCommand
        {
            get
            {
                if (_hangupCommand == null)
                {
                    // No can-execute check is given, so Hang up stays enabled. The
                    // reject-or-hangup choice is made when it runs, not when it is created.
                    _hangupCommand = new RelayCommand(param =>
                    {
                        if (IsIncomingCall)
                            smartPairingUIMgr.SmartPairingManager.RoomControl.sendRejectIncomingCallCommand();
                        else
                            smartPairingUIMgr.SmartPairingManager.RoomControl.sendHangupCommand();
                    });
                }
                return _hangupCommand;
            }
        }

        public string ConnectingInfo
        {
            get { return _connectingInfo; }
            set
            {
                // Notifies only on a real change, so a repeated status with the same address
                // raises nothing.
                if (_connectingInfo != value)
                {
                    _connectingInfo = value;
                    OnPropertyChanged("ConnectingInfo");
                }
            }
        }

        public bool IsIncomingCall
        {
            get { return _isIncomingCall; }
            set
            {
                if (_isIncomingCall != value)
                {
                    _isIncomingCall = value;
                    OnPropertyChanged("IsIncomingCall");
                }
            }
        }
    }
}
