/*
 * Drives the connecting screen for outgoing and incoming calls. On each call status change it sets
 * the headline text, font size and the cancel or decline label. It then lets the base class update
 * CallStatus and raises change notices for properties computed from it. It also tracks whether a
 * room device is connected while smart pairing is in room-control mode, using events from the
 * shared smart pairing UI manager. Answer and hang-up actions are the shared commands from
 * RPDCommandManager.
 */
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.ViewModel.PPCIP;
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace RealPresenceDesktop.ViewModel
{
    public class ConnectingViewModel : CallSessionViewModelBase
    {
        /// <summary>
        /// Placeholder shown until the first dialPending, ringing or incomingCall status replaces
        /// it.
        /// </summary>
        private string connectingInfo = "Connection Information.";
        private double connectingInfoFontSize = 22;
        private string ignoreString;
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();
        private bool _isRoomControlConnected = false;

        public ConnectingViewModel()
        {
            registerEvents();
        }

        #region event implemention
        private void unregisterEvents()
        {
            smartPairingUIMgr.RoomDeviceConnected -= smartPairingUIMgr_RoomDeviceConnected;
            smartPairingUIMgr.RoomDeviceDisconnected -= smartPairingUIMgr_RoomDeviceDisconnected;
        }

        /// <summary>
        /// Removing the handlers first keeps them from being attached twice if this runs again;
        /// removing a handler that was never added does nothing. Delegates for the same method and
        /// target compare equal, so the -= in unregisterEvents matches handlers built here with new
        /// EventHandler.
        /// </summary>
        private void registerEvents()
        {
            unregisterEvents();

            smartPairingUIMgr.RoomDeviceConnected += new EventHandler(smartPairingUIMgr_RoomDeviceConnected);
            smartPairingUIMgr.RoomDeviceDisconnected += new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);

            base.registerEvents();
        }

        /// <summary>
        /// Ignored unless the current pairing mode is RoomControl, so a disconnect in another mode
        /// leaves IsRoomControlConnected as it was.
        /// </summary>
        void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
            {
                IsRoomControlConnected = false;
            }
        }

        /// <summary>
        /// Same mode check as the disconnect handler; outside RoomControl a device connection does
        /// not change the flag.
        /// </summary>
        void smartPairingUIMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
            {
                IsRoomControlConnected = true;
            }
        }

        protected override void onCallStatusChanged(ICallSession session)
        {
            LogManager.Debug("ConnectingViewModel::onCallStatusChanged enter");
            // this.CallStatus still holds the previous status here, because
            // base.onCallStatusChanged has not run yet.
            LogManager.Debug("current call status:{0}, next call status:{1}", this.CallStatus, session.callStatus);

            CallStatus currentStatus = session.callStatus;
            String remoteName = ViewUtils.RemoteNameFromCallSession(session);

            // Only the two outgoing states and incomingCall are handled; for every other status
            // the text and label keep their previous values.
            switch (currentStatus)
            {
                case CallStatus.dialPending:
                case CallStatus.ringing:
                    // The size is 22 in both cases, and the setter skips the notice when the value
                    // does not change.
                    ConnectingInfoFontSize = 22;
                    ConnectingInfo = StringUtils.GetString("RPD_TOOLBAR_CONNECTING") + " " + remoteName;
                    // The stored label is replaced whenever IgnoreString is read, since the getter
                    // recomputes it from CallStatus.
                    IgnoreString = StringUtils.GetString("RPD_CONTACTDETAIL_CANCELBUTTONCONTENT");
                    break;

                case CallStatus.incomingCall:
                    ConnectingInfoFontSize = 22;
                    ConnectingInfo = StringUtils.GetString("RPD_TOOLBAR_INCOMINGCALL") + " " + remoteName;
                    IgnoreString = StringUtils.GetString("RPD_CONN_DECLINE");
                    break;
            }

            base.onCallStatusChanged(session);
            OnPropertyChanged("CallIndicatorVisibility");
            // IgnoreString is computed from CallStatus too, which the base class has only now set.
            OnPropertyChanged("IgnoreString");
            LogManager.Debug("ConnectingViewModel::onCallStatusChanged exit");
        }
        #endregion
        #region visual attribute

        public string ConnectingInfo
        {
            get
            {
                return connectingInfo;
            }
            set
            {
                if (connectingInfo != value)
                {
                    connectingInfo = value;

                    OnPropertyChanged("ConnectingInfo");
                }
            }
        }

        public double ConnectingInfoFontSize
        {
            get
            {
                return connectingInfoFontSize;
            }
            set
            {
                if (connectingInfoFontSize == value)
                {
                    return;
                }

                connectingInfoFontSize = value;
                OnPropertyChanged("ConnectingInfoFontSize");
            }
        }

        /// <summary>
        /// Visible only while an outgoing call is dialing or ringing; collapsed for incoming calls
        /// and every other status.
        /// </summary>
        public Visibility CallIndicatorVisibility
        {
            get
            {
                if (CallStatus == CallStatus.dialPending || CallStatus == CallStatus.ringing)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string AnswerString
        {
            get
            {
                return StringUtils.GetString("RPD_CONN_ANSWER");
            }
        }

        public string IgnoreString
        {
            get
            {
                // The getter writes the field on each read: cancel text for dialPending or
                // ringing, decline text for every other status, including incomingCall.
                if (CallStatus == CallStatus.dialPending || CallStatus == CallStatus.ringing)
                {
                    ignoreString = StringUtils.GetString("RPD_CONTACTDETAIL_CANCELBUTTONCONTENT");
                }
                else
                {
                    ignoreString = StringUtils.GetString("RPD_CONN_DECLINE");
                }
                return ignoreString;
            }
            set
            {
                ignoreString = value;
                OnPropertyChanged("IgnoreString");
            }
        }
        public bool IsRoomControlConnected
        {
            get
            {
                return _isRoomControlConnected;
            }
            set
            {
                if (_isRoomControlConnected != value)
                {
                    _isRoomControlConnected = value;
                    OnPropertyChanged("IsRoomControlConnected");
                }
            }
        }
        #endregion
        #region command attribute

        /// <summary>
        /// Returns whatever command RPDCommandManager.Instance holds when read; this view model
        /// keeps no command of its own.
        /// </summary>
        public System.Windows.Input.ICommand AcceptIncomingCall
        {
            get
            {
                return RPDCommandManager.Instance.AcceptIncomingCall;
            }
        }

        public ICommand HangUp
        {
            get
            {
                return RPDCommandManager.Instance.HangUp;
            }
        }
        #endregion
    }
}
