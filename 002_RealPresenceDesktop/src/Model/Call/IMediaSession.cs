using System;
using System.Collections.ObjectModel;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// Media side of one call: video streams, mute and self-view state, content sharing, DTMF and
    /// far-end camera control.
    /// </summary>
    public interface IMediaSession
    {
        event EventHandler SendContentChanged;

        event EventHandler CallMuteStatusChanged;

        event EventHandler LocalViewHideStatusStatusChanged;

        event EventHandler AppContentFileChanged;

        /// <summary>
        /// Raised when the content status, the far-end camera flag or the audio-only flag changes.
        /// </summary>
        event EventHandler CommandStatusChanged;

        event EventHandler AudioOnlyChanged;

        event EventHandler<ContentChangedEventArgs> ContentCoverChanged;

        ObservableCollection<VideoStream> streams { get; }

        bool IsMute { get; }

        bool IsLocalViewHide { get; }

        bool IsSendingContent { get; }

        ContentStatus CurrentContentStatus { get; }

        bool FECCFlag { get; }

        bool AudioOnlyFlag { get; }

        bool MuteCall(bool mute);

        bool SetLocalViewHide(bool LocalViewHide);

        /// <summary>
        /// Starts sharing the given monitor or windows, or stops sharing when isSend is false.
        /// </summary>
        void SendContent(bool isSend, string monitorName, string windowIds);

        void SendDTMF(DTMFKey key);

        void SendFECC(FECCKey key, FECCAction action);
    }
}
