using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// One call: its identity and status, the media session of the call, and the actions a user
    /// can take on it.
    /// </summary>
    public interface ICallSession
    {
        string callId { get; }

        string terminalId { get; }

        CallType callType { get; }

        int callRate { get; }

        CallStatus callStatus { get; }

        RemoteAddressInfo remoteAddressInfo { get; }

        IMediaSession mediaSession { get; }

        /// <summary>
        /// Why the call ended; null when the error table has no entry for the cause.
        /// </summary>
        Model.ErrorManager.ErrorMessage DisconnectCause { get; }

        /// <summary>
        /// Raised on every status assignment, with the session as sender and null arguments.
        /// </summary>
        event EventHandler callStatusChanged;

        event EventHandler BadSpeakerNotifyRecieved;

        void acceptCall();

        void declineCall();

        void hangUp();

        /// <summary>
        /// Hangs up a running call on shutdown, without changing the status.
        /// </summary>
        void close();

        void HandleSpeakerBadNotify();
    }
}
