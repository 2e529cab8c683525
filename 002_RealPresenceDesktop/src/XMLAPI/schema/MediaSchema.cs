using System;

namespace RealPresenceDesktop.XMLAPI.schema
{
    /// <summary>
    /// Content (second video stream) state of a call. CONTENT_STATUS_UNDEFINED is the state before
    /// the engine reports any; STOPPED, RECEIVING and NA mean the local side is not sending.
    /// </summary>
    public enum ContentStatus
    {
        CONTENT_STATUS_UNDEFINED,
        CONTENT_STATUS_NA,
        CONTENT_STATUS_STOPPED,
        CONTENT_STATUS_PENDING,
        CONTENT_STATUS_SENDING,
        CONTENT_STATUS_RECEIVING
    }

    /// <summary>
    /// Video window of the media engine.
    /// </summary>
    public enum WindowId
    {
        NONE_ID,
        LOCALPEOPLE_ID,
        REMOTEPEOPLE_ID,
        LOCALCONTENT_ID,
        REMOTECONTENT_ID,
        REMOTEPIPVIDEO_ID
    }

    /// <summary>
    /// Display state of a video window.
    /// </summary>
    public enum WindowState
    {
        WINDOW_PREVIEW,
        WINDOW_HIDDEN
    }

    /// <summary>
    /// Sound the media engine plays on a speaker.
    /// </summary>
    public enum SpeakerType
    {
    }

    /// <summary>
    /// Key of the in-call DTMF keypad.
    /// </summary>
    public enum DTMFKey
    {
        DTMF_0,
        DTMF_1,
        DTMF_2,
        DTMF_3,
        DTMF_4,
        DTMF_5,
        DTMF_6,
        DTMF_7,
        DTMF_8,
        DTMF_9,
        DTMF_STAR,
        DTMF_POUND
    }

    /// <summary>
    /// Far-end camera control key.
    /// </summary>
    public enum FECCKey
    {
        Up,
        Down,
        Left,
        Right,
        ZoomIn,
        ZoomOut
    }

    /// <summary>
    /// Far-end camera control key action: first press, then repeats while held.
    /// </summary>
    public enum FECCAction
    {
        START,
        CONTINUE
    }

    /// <summary>
    /// Acoustic echo canceller state.
    /// </summary>
    public enum AECStatus
    {
        OK,
        FAILED
    }

    /// <summary>
    /// Device whose system mute state changed.
    /// </summary>
    public enum SystemMuteDevice
    {
        MUTE_DEV_AUDIO_IN,
        MUTE_DEV_AUDIO_OUT
    }

    /// <summary>
    /// Microphone as the media engine lists it; serializable because the selection is stored in
    /// the preferences.
    /// </summary>
    [Serializable]
    public class AudioInputDevice
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Speaker as the media engine lists it; serializable like AudioInputDevice.
    /// </summary>
    [Serializable]
    public class AudioOutputDevice
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Camera as the media engine lists it; serializable like AudioInputDevice.
    /// </summary>
    [Serializable]
    public class VideoInputDevice
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Monitor that can be shared as content.
    /// </summary>
    public class Monitor
    {
    }

    /// <summary>
    /// Parameters of one SVC video channel.
    /// </summary>
    public class SvcVideoChannelParam
    {
    }

    /// <summary>
    /// Statistics of one media channel as the media engine reports them, every value as text.
    /// channelName is one of ATX, ARX, PVTX, PVRX, CVTX, CVRX.
    /// </summary>
    public class MediaStatistics
    {
        public string channelName { get; set; }
        public string strParticipantName { get; set; }
        public string strSSRC { get; set; }
        public string strCSRC { get; set; }
        public string packetLoss { get; set; }
        public string errorConcealment { get; set; }
        public string audioProtocol { get; set; }
        public string audioRate { get; set; }
        public string audioPacketsLost { get; set; }
        public string audioJitter { get; set; }
        public string audioEncrypt { get; set; }
        public string videoProtocol { get; set; }
        public string videoRate { get; set; }
        public string videoRateUsed { get; set; }
        public string videoFrameRate { get; set; }
        public string videoPacketsLost { get; set; }
        public string videoJitter { get; set; }
        public string videoFormat { get; set; }
        public string videoEncrypt { get; set; }
    }
}
