/*
 * Holds the bound state of the room-pairing background and relays its buttons to the paired room
 * system. The constructor subscribes to five room-device events of the smart pairing UI manager.
 * Their handlers free buttons, track the mute state and call direction, and drive the password
 * box. Commands go out through the manager's RoomControl or SmartPairingManager, and mute, unmute
 * and hang-up free their own button at once only when RoomControl is not connected. The password
 * box works as a loop: an authentication request shows it, a submit sends the decrypted password,
 * and another request after a submit shows the error label.
 */
using System;
using System.Windows;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// State of the room-pairing background and its title bar: which control button is selected,
    /// the room system's mute state and call direction, which buttons are usable while a command
    /// is on its way, and the room password box. The buttons' commands go to the paired room
    /// system through the smart pairing manager.
    /// </summary>
    public class PPCIPBackgroundViewModel : ViewModelBase
    {
        /// <summary>
        /// The view this model belongs to; HookPasswordBox looks for the password box inside it.
        /// </summary>
        private UIElement _element = null;
        /// <summary>
        /// Every event this model follows comes from this manager, and every command goes out
        /// through its SmartPairingManager.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        private bool _isPPCIPBackgroundVisible = false;
        /// <summary>
        /// Starts on the add-call button.
        /// </summary>
        private CurrentSelectedButton _currentSelectedButton = CurrentSelectedButton.AddCallButton;
        private bool _isMuted = false;
        /// <summary>
        /// These three enabled flags start true, and the handlers and commands in this class set
        /// them to true.
        /// </summary>
        private bool _isMuteButtonEnabled = true;
        private bool _isHangupButtonEnabled = true;
        private bool _isDisconnectButtonEnabled = true;
        private bool _isShowVolumeBar = false;
        private bool _isShowDTMF = false;
        private bool _isOutgoingCall = false;
        /// <summary>
        /// Stays hidden until the content pairing asks for a password.
        /// </summary>
        private Visibility _ppcipPasswdInputBoxVisibility = Visibility.Hidden;
        private Visibility _ppcipPasswordErrLabelVisibility = Visibility.Hidden;
        /// <summary>
        /// Set in step with PPCIPPasswordErrLabelVisibility everywhere in this class.
        /// </summary>
        private bool _needShowIncorrectPasswordErr = false;
        /// <summary>
        /// True from a submit until the box is reset or hidden; it tells a repeated password
        /// request apart from the first one.
        /// </summary>
        private bool _passwordSubmitted = false;
        /// <summary>
        /// Keeps the box's event subscribed once, however many password requests arrive.
        /// </summary>
        private bool _passwordBoxHooked = false;

        public PPCIPBackgroundViewModel(UIElement element)
        {
            _element = element;
            registerEvents();
        }

        #region Events

        private void registerEvents()
        {
            // Each handler is removed before it is added, so a second call leaves one subscription
            // per event instead of two; removing a handler that is not there does nothing.
            smartPairingUIMgr.RoomDeviceConnected -= smartPairingUIMgr_RoomDeviceConnected;
            smartPairingUIMgr.RoomDeviceConnected += smartPairingUIMgr_RoomDeviceConnected;
            smartPairingUIMgr.RoomDeviceDisconnected -= smartPairingUIMgr_RoomDeviceDisconnected;
            smartPairingUIMgr.RoomDeviceDisconnected += smartPairingUIMgr_RoomDeviceDisconnected;
            smartPairingUIMgr.RoomDeviceCallStatusChanged -= smartPairingUIMgr_RoomDeviceCallStatusChanged;
            smartPairingUIMgr.RoomDeviceCallStatusChanged += smartPairingUIMgr_RoomDeviceCallStatusChanged;
            smartPairingUIMgr.RoomDeviceInfoChanged -= smartPairingUIMgr_RoomDeviceInfoChanged;
            smartPairingUIMgr.RoomDeviceInfoChanged += smartPairingUIMgr_RoomDeviceInfoChanged;
            smartPairingUIMgr.RoomDeviceConnectionAuthenticationChanged -= smartPairingUIMgr_RoomDeviceConnectionAuthenticationChanged;
            smartPairingUIMgr.RoomDeviceConnectionAuthenticationChanged += smartPairingUIMgr_RoomDeviceConnectionAuthenticationChanged;
        }

        /// <summary>
        /// The background's own password box reports a submit or a cancel; hooked once the box
        /// exists.
        /// </summary>
        private void HookPasswordBox()
        {
            if (_passwordBoxHooked)
            {
                return;
            }
            // If _element is not the background view, the cast gives null and the box stays
            // unhooked.
            View.PPCIP.PPCIPBackground background = _element as View.PPCIP.PPCIPBackground;
            // The box or its view model may not exist yet; in that case the flag stays false and
            // the next password request tries again.
            if (background != null && background.internalPPCIPPasswdInputBox != null && background.internalPPCIPPasswdInputBox.ViewModel != null)
            {
                background.internalPPCIPPasswdInputBox.ViewModel.PPCIPPasswdInputChanged += PasswordBox_PPCIPPasswdInputChanged;
                _passwordBoxHooked = true;
            }
        }

        private void PasswordBox_PPCIPPasswdInputChanged(object sender, PPCIPPasswdInputEventArgs e)
        {
            // IsSubmit false is a cancel, which hides the box and forgets any earlier submit.
            if (e.IsSubmit)
            {
                // The answer to this password decides whether the error is shown.
                _passwordSubmitted = true;
                // A previous error is cleared before the new attempt, so the label reappears only
                // if the room asks again.
                NeedShowIncorrectPasswordErr = false;
                PPCIPPasswordErrLabelVisibility = Visibility.Hidden;
                // The box hands the password over encrypted; the content pairing takes it plain.
                smartPairingUIMgr.SmartPairingManager.Authenticate(AESCryptoUtil.Decrypt(e.Password), SmartPairingMode.PPCIP);
            }
            else
            {
                ResetPasswordBox();
            }
        }

        /// <summary>
        /// The content pairing asks for the room's password: the box is shown, and when a password
        /// was already sent from it the error is shown too.
        /// </summary>
        private void smartPairingUIMgr_RoomDeviceConnectionAuthenticationChanged(object sender, RoomDeviceConnectionAuthenticationEventArgs e)
        {
            // Other pairing modes and a successful answer are left alone; the box is hidden by
            // ResetPasswordBox on connect, disconnect or cancel.
            if (e.SmartPairingMode != SmartPairingMode.PPCIP || e.AuthenticationStatus == RoomDeviceAuthenticationStatus.Success)
            {
                return;
            }
            // Runs on each request; once the box is hooked, the flag makes later calls return at
            // once.
            HookPasswordBox();
            PPCIPPasswdInputBoxVisibility = Visibility.Visible;
            // Trace: on the first request nothing has been submitted, so the box shows without an
            // error; the user submits, which sets the flag and clears the error; if the room asks
            // again, the flag is still set and the error shows.
            if (_passwordSubmitted)
            {
                NeedShowIncorrectPasswordErr = true;
                PPCIPPasswordErrLabelVisibility = Visibility.Visible;
            }
        }

        private void smartPairingUIMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            // Connecting clears the password state and makes the disconnect, mute and hang-up
            // buttons usable.
            ResetPasswordBox();
            IsDisconnectButtonEnabled = true;
            IsMuteButtonEnabled = true;
            IsHangupButtonEnabled = true;
        }

        private void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            ResetPasswordBox();
            IsDisconnectButtonEnabled = true;
            IsMuteButtonEnabled = true;
            IsHangupButtonEnabled = true;
            // A disconnect also returns the mute, call direction, volume bar and DTMF flags to
            // their start values.
            IsMuted = false;
            IsOutgoingCall = false;
            IsShowVolumeBar = false;
            IsShowDTMF = false;
        }

        /// <summary>
        /// The room system's call: its direction is kept for the disconnect text, and the hang-up
        /// button is usable again once the call is up or over.
        /// </summary>
        private void smartPairingUIMgr_RoomDeviceCallStatusChanged(object sender, RoomDeviceCallStatusChangedEventArgs e)
        {
            // Ringing marks the call as outgoing and Incoming as not outgoing; Connected and
            // Disconnected free the hang-up button; other statuses change nothing.
            switch (e.Status)
            {
                case RoomDeviceCallStatus.Ringing:
                    IsOutgoingCall = true;
                    break;
                case RoomDeviceCallStatus.Incoming:
                    IsOutgoingCall = false;
                    break;
                case RoomDeviceCallStatus.Connected:
                case RoomDeviceCallStatus.Disconnected:
                    IsHangupButtonEnabled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The room system reports its mute state, which also answers a mute command.
        /// </summary>
        private void smartPairingUIMgr_RoomDeviceInfoChanged(object sender, RoomDeviceInfoChangedEventArgs e)
        {
            // Other info types are ignored; a mute report sets the state and frees the mute
            // button, whether a mute or an unmute command came before it.
            if (e.Type == RoomDeviceInfoType.Mute)
            {
                IsMuted = e.BoolValue;
                IsMuteButtonEnabled = true;
            }
        }

        private void ResetPasswordBox()
        {
            // The flag is cleared first because hiding the box through its setter clears it only
            // when the box was visible.
            _passwordSubmitted = false;
            NeedShowIncorrectPasswordErr = false;
            PPCIPPasswordErrLabelVisibility = Visibility.Hidden;
            PPCIPPasswdInputBoxVisibility = Visibility.Hidden;
        }

        #endregion

        #region Commands to the room system

        public void SendMuteCommand()
        {
            LogManager.Debug("PPCIPBackgroundViewModel::SendMuteCommand");
            // IsMuted changes only when the room reports back through
            // smartPairingUIMgr_RoomDeviceInfoChanged, not through this call.
            smartPairingUIMgr.SmartPairingManager.RoomControl.SendMuteCommand();
            // Nothing reports back when the room is not under control, so the button is usable
            // again at once in that case.
            if (smartPairingUIMgr.SmartPairingManager.RoomControl.CurrentConnectionStatus != RoomDeviceConnectionStatus.Connected)
            {
                IsMuteButtonEnabled = true;
            }
        }

        public void SendUnmuteCommand()
        {
            LogManager.Debug("PPCIPBackgroundViewModel::SendUnmuteCommand");
            // Follows the same pattern as SendMuteCommand: the room's mute report, not this call,
            // sets IsMuted.
            smartPairingUIMgr.SmartPairingManager.RoomControl.SendUnmuteCommand();
            if (smartPairingUIMgr.SmartPairingManager.RoomControl.CurrentConnectionStatus != RoomDeviceConnectionStatus.Connected)
            {
                IsMuteButtonEnabled = true;
            }
        }

        public void SendSetVolumeCommand(int volume)
        {
            LogManager.Debug("PPCIPBackgroundViewModel::SendSetVolumeCommand - {0}", volume);
            // The volume is passed on unchanged, with no range check here, and no button state is
            // touched.
            smartPairingUIMgr.SmartPairingManager.RoomControl.SendSetVolumeCommand(volume);
        }

        public void SendHangupCommand()
        {
            LogManager.Debug("PPCIPBackgroundViewModel::SendHangupCommand");
            // The hang-up button is freed by a Connected or Disconnected call status, or at once
            // below when the room is not connected.
            smartPairingUIMgr.SmartPairingManager.RoomControl.sendHangupCommand();
            if (smartPairingUIMgr.SmartPairingManager.RoomControl.CurrentConnectionStatus != RoomDeviceConnectionStatus.Connected)
            {
                IsHangupButtonEnabled = true;
            }
        }

        /// <summary>
        /// Ends the pairing with the room system in the current mode; the button is usable again
        /// once the room reports the disconnection.
        /// </summary>
        public void SendDisconnectCommand()
        {
            LogManager.Debug("PPCIPBackgroundViewModel::SendDisconnectCommand");
            smartPairingUIMgr.SmartPairingManager.Disconnect();
            // If the status already reads Disconnected right after the call, the button is freed
            // here; otherwise smartPairingUIMgr_RoomDeviceDisconnected frees it.
            if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Disconnected)
            {
                IsDisconnectButtonEnabled = true;
            }
        }

        #endregion

        #region Properties

        public bool IsPPCIPBackgroundVisible
        {
            get { return _isPPCIPBackgroundVisible; }
            set
            {
                if (_isPPCIPBackgroundVisible != value)
                {
                    _isPPCIPBackgroundVisible = value;
                    OnPropertyChanged("IsPPCIPBackgroundVisible");
                }
            }
        }

        public CurrentSelectedButton CurrentSelectedButton
        {
            get { return _currentSelectedButton; }
            set
            {
                // Raised even for the same button, so selecting it again reapplies its state.
                _currentSelectedButton = value;
                OnPropertyChanged("CurrentSelectedButton");
            }
        }

        public bool IsMuted
        {
            get { return _isMuted; }
            set
            {
                // In this class only the room's mute report and a disconnect change this, never
                // the mute commands themselves.
                if (_isMuted != value)
                {
                    _isMuted = value;
                    OnPropertyChanged("IsMuted");
                }
            }
        }

        public bool IsMuteButtonEnabled
        {
            get { return _isMuteButtonEnabled; }
            set
            {
                if (_isMuteButtonEnabled != value)
                {
                    _isMuteButtonEnabled = value;
                    OnPropertyChanged("IsMuteButtonEnabled");
                }
            }
        }

        public bool IsHangupButtonEnabled
        {
            get { return _isHangupButtonEnabled; }
            set
            {
                if (_isHangupButtonEnabled != value)
                {
                    _isHangupButtonEnabled = value;
                    OnPropertyChanged("IsHangupButtonEnabled");
                }
            }
        }

        public bool IsDisconnectButtonEnabled
        {
            get { return _isDisconnectButtonEnabled; }
            set
            {
                if (_isDisconnectButtonEnabled != value)
                {
                    _isDisconnectButtonEnabled = value;
                    OnPropertyChanged("IsDisconnectButtonEnabled");
                }
            }
        }

        public bool IsShowVolumeBar
        {
            get { return _isShowVolumeBar; }
            set
            {
                if (_isShowVolumeBar != value)
                {
                    _isShowVolumeBar = value;
                    OnPropertyChanged("IsShowVolumeBar");
                }
            }
        }

        public bool IsShowDTMF
        {
            get { return _isShowDTMF; }
            set
            {
                if (_isShowDTMF != value)
                {
                    _isShowDTMF = value;
                    OnPropertyChanged("IsShowDTMF");
                }
            }
        }

        /// <summary>
        /// The room system's call was placed by it rather than received.
        /// </summary>
        public bool IsOutgoingCall
        {
            get { return _isOutgoingCall; }
            set
            {
                if (_isOutgoingCall != value)
                {
                    _isOutgoingCall = value;
                    OnPropertyChanged("IsOutgoingCall");
                }
            }
        }

        public Visibility PPCIPPasswdInputBoxVisibility
        {
            get { return _ppcipPasswdInputBoxVisibility; }
            set
            {
                if (_ppcipPasswdInputBoxVisibility != value)
                {
                    _ppcipPasswdInputBoxVisibility = value;
                    // Hiding the box by any path also forgets a submitted password, so the next
                    // request starts without the error.
                    if (value != Visibility.Visible)
                    {
                        _passwordSubmitted = false;
                    }
                    OnPropertyChanged("PPCIPPasswdInputBoxVisibility");
                }
            }
        }

        public Visibility PPCIPPasswordErrLabelVisibility
        {
            get { return _ppcipPasswordErrLabelVisibility; }
            set
            {
                if (_ppcipPasswordErrLabelVisibility != value)
                {
                    _ppcipPasswordErrLabelVisibility = value;
                    OnPropertyChanged("PPCIPPasswordErrLabelVisibility");
                }
            }
        }

        /// <summary>
        /// The room refused the password sent from the box.
        /// </summary>
        public bool NeedShowIncorrectPasswordErr
        {
            get { return _needShowIncorrectPasswordErr; }
            set
            {
                if (_needShowIncorrectPasswordErr != value)
                {
                    _needShowIncorrectPasswordErr = value;
                    OnPropertyChanged("NeedShowIncorrectPasswordErr");
                }
            }
        }

        #endregion
    }
}
