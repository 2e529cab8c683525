/*
 * Event argument classes that carry smart pairing state: content playback status, the outcome of
 * room device authentication, room device connection status, and room device call status with its
 * direction. Each exposes settable properties backed by fields with defaults. The setters assign
 * only when the new value differs, which for these plain value fields gives the same result as an
 * unconditional assignment. The content playback args are internal; the others are public.
 */
using RealPresenceDesktop.XMLAPI.request;
using System;

namespace RealPresenceDesktop.Model.SmartPairing
{
    internal class PlayContentStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as None, so handlers see None unless the raiser sets a mode.
        /// </summary>
        private SmartPairingMode _smartPairingMode = SmartPairingMode.None;

        public SmartPairingMode SmartPairingMode
        {
            get { return _smartPairingMode; }
            set
            {
                if (_smartPairingMode != value)
                {
                    _smartPairingMode = value;
                }
            }
        }

        /// <summary>
        /// Starts as Stopped unless the raiser sets another status.
        /// </summary>
        private PlayContentStatus _playContentStatus = PlayContentStatus.Stopped;

        public PlayContentStatus PlayContentStatus
        {
            get { return _playContentStatus; }
            set
            {
                if (_playContentStatus != value)
                {
                    _playContentStatus = value;
                }
            }
        }
    }


    /// <summary>
    /// RoomDeviceConnectionAuthenticationEventArgs
    /// </summary>
    public class RoomDeviceConnectionAuthenticationEventArgs : EventArgs
    {
        #region Properties

        private SmartPairingMode _smartPairingMode = SmartPairingMode.None;

        public SmartPairingMode SmartPairingMode
        {
            get { return _smartPairingMode; }
            set
            {
                if (_smartPairingMode != value)
                {
                    _smartPairingMode = value;
                }
            }
        }

        /// <summary>
        /// Defaults to Success, so a failure reaches handlers only if the raiser sets it
        /// explicitly.
        /// </summary>
        private RoomDeviceAuthenticationStatus _authenticationStatus = RoomDeviceAuthenticationStatus.Success;

        public RoomDeviceAuthenticationStatus AuthenticationStatus
        {
            get { return _authenticationStatus; }
            set
            {
                if (_authenticationStatus != value)
                {
                    _authenticationStatus = value;
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// RoomDeviceConnectionStatusChangedEventArgs
    /// </summary>
    public class RoomDeviceConnectionStatusChangedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        private RoomDeviceConnectionStatus m_status;

        public RoomDeviceConnectionStatus Status
        {
            get { return m_status; }
            set
            {
                if (m_status != value)
                {
                    m_status = value;
                }
            }
        }

        private SmartPairingMode m_smartPairingMode = SmartPairingMode.None;

        public SmartPairingMode SmartPairingMode
        {
            get { return m_smartPairingMode; }
            set
            {
                if (m_smartPairingMode != value)
                {
                    m_smartPairingMode = value;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// RoomDeviceCallStatusChangedEventArgs
    /// </summary>
    public class RoomDeviceCallStatusChangedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        private RoomDeviceCallStatus m_status;

        public RoomDeviceCallStatus Status
        {
            get { return m_status; }
            set
            {
                if (m_status != value)
                {
                    m_status = value;
                }
            }
        }

        /// <summary>
        /// Starts false unless the raiser sets it.
        /// </summary>
        private bool m_isOutgoingCall;

        public bool IsOutgoingCall
        {
            get { return m_isOutgoingCall; }
            set
            {
                if (m_isOutgoingCall != value)
                {
                    m_isOutgoingCall = value;
                }
            }
        }

        #endregion
    }
}
