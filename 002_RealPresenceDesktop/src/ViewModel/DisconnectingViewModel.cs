/*
 * Builds the message for the disconnect screen from the call's status sequence. It notes when the
 * call connected, measures the talk time when it disconnects, and on close composes the reason
 * plus duration. The hang-up info panel follows whether that message is empty, except that
 * room-control pairing mode always shows it.
 */
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.PPCIP;
using System;
using System.Text;
using System.Windows;

namespace RealPresenceDesktop.ViewModel
{
    public class DisconnectingViewModel : CallSessionViewModelBase
    {
        private DateTime talkingTimeStart;
        private string connectingInfo = "";
        /// <summary>
        /// Whole-second talk time computed at the disconnected status.
        /// </summary>
        private TimeSpan talkingDuration = TimeSpan.FromSeconds(0);
        /// <summary>
        /// Set on connected and cleared after each closed status, so a call that never connected
        /// shows only the reason.
        /// </summary>
        private bool isDurationValid = false;
        private string callPlaced = string.Empty;
        private Visibility hangupInfoVisibility = Visibility.Hidden;

        public DisconnectingViewModel()
        {
            registerEvents();
        }

        #region event implementation
        private void unregisterEvents()
        {

        }

        private void registerEvents()
        {
            unregisterEvents();
            base.registerEvents();
        }

        protected override void onCallStatusChanged(ICallSession session)
        {
            switch (session.callStatus)
            {
                case CallStatus.connected:
                    talkingTimeStart = DateTime.Now;
                    isDurationValid = true;
                    break;
                case CallStatus.disconnected:
                    // Truncates to whole seconds: 65.8 seconds becomes 65, which TimeSpan prints
                    // as 00:01:05.
                    talkingDuration = DateTime.Now.Subtract(talkingTimeStart);
                    talkingDuration = TimeSpan.FromSeconds((int)talkingDuration.TotalSeconds);
                    break;
                // Reason priority is the fixed default, then the session's DisconnectCause message
                // when present, then a non-empty App.CallCommand.DisconnectReason, which wins over
                // both. The duration line uses talkingDuration as last computed at disconnected.
                case CallStatus.closed:
                    String disconnectReason = "Unkown disconnect cause";
                    if (session.DisconnectCause != null)
                    {
                        disconnectReason = session.DisconnectCause.BreifMessage;
                    }
                    if (App.CallCommand != null && !String.IsNullOrEmpty(App.CallCommand.DisconnectReason))
                    {
                        LogManager.Debug("Using App.CallCommand.DisconnectReason!!!");
                        disconnectReason = App.CallCommand.DisconnectReason;
                    }
                    if (isDurationValid)
                    {
                        ConnectingInfo = disconnectReason + "\n" + StringUtils.GetString("RPD_DISCONNECT_DURATION") + " " + talkingDuration.ToString();
                    }
                    else
                    {
                        ConnectingInfo = disconnectReason;
                    }
                    isDurationValid = false;
                    break;
            }

            base.onCallStatusChanged(session);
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
                // HangupInfoVisibility is updated before the ConnectingInfo notice, and only when
                // the text actually changes.
                if (connectingInfo != value)
                {
                    connectingInfo = value;

                    if (string.IsNullOrEmpty(connectingInfo))
                    {
                        HangupInfoVisibility = Visibility.Hidden;
                    }
                    else
                    {
                        HangupInfoVisibility = Visibility.Visible;
                    }

                    OnPropertyChanged("ConnectingInfo");
                }
            }
        }

        public string CallPlaced {
            get { return callPlaced; }
            set
            {
                // Raises its notice even when the same value is assigned again.
                callPlaced =value;
                OnPropertyChanged("CallPlaced");
            }
        }

        public Visibility HangupInfoVisibility
        {
            get
            {
                // In RoomControl mode the getter reports Visible whatever was stored, so the
                // setter's value only matters in other modes.
                Visibility visibility = hangupInfoVisibility;
                if (SmartPairingUIManager.SharedInstance().SmartPairingManager.CurrentSmartPairingMode == Model.SmartPairing.SmartPairingMode.RoomControl)
                {
                    visibility = Visibility.Visible;
                }
                return visibility;
            }
            set
            {
                hangupInfoVisibility = value;
                OnPropertyChanged("HangupInfoVisibility");
            }
        }
        #endregion
        #region command attribute

        #endregion
    }
}
