/*
 * Declares the events through which media-layer changes reach subscribers. They cover resolution,
 * content status and cover, video and audio device changes, the monitor list and render info. They
 * also cover the FECC flag, audio-only mode, SVC layout refresh and active speaker, channel,
 * system mute and AEC status, room-device commands, MP2UI messages and you-are-muted notices.
 */
using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface IMediaEventDispatcher
    {
        event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;

        event EventHandler<ContentStatusChangedEventArgs> ContentStatusChanged;

        /// <summary>
        /// AppContentFileClosed is the only event here declared with plain EventHandler, so it
        /// carries no payload beyond the sender.
        /// </summary>
        event EventHandler AppContentFileClosed;

        event EventHandler<VideoSourceChangedEventArgs> VideoInputChanged;

        event EventHandler<AudioInputSourceChangedEventArgs> AudioInputChanged;

        event EventHandler<AudioOutputSourceChangedEventArgs> AudioOutputChanged;

        event EventHandler<MonitorInputsChangedEventArgs> MonitorInputsChanged;

        event EventHandler<VideoRenderInfoChangedEventArgs> VideoRenderInfoChanged;

        event EventHandler<FeccFlagChangedEventArgs> FeccFlagChanged;

        event EventHandler<AudioOnlyChangedEventArgs> AudioOnlyChanged;

        event EventHandler<SVCRefreshLayoutEventArgs> SVCRefreshLayoutEvent;

        event EventHandler<SVCActivespeakerChangedEventArgs> SVCActivespeakerChanged;

        event EventHandler<ChannelStatusChangedEventArgs> ChannelStatusChanged;

        event EventHandler<SystemMuteStatusChangedEventArgs> SystemMutedStatusChanged;

        event EventHandler<AECStatusChangedEventArgs> AECStatusChanged;

        event EventHandler<ContentChangedEventArgs> ContentCoverChanged;

        /// <summary>
        /// IRoomControlEventDispatcher declares an event with this same name and args type, so a
        /// class implementing both interfaces can satisfy both with one public event.
        /// </summary>
        event EventHandler<RoomDeviceCommandReceivedEventArgs> RoomDeviceCommandReceived;

        event EventHandler<MP2UIEventArgs> MP2UIReceived;

        event EventHandler<YouAreMutedChangedEventArgs> YouAreMutedNotifyRecieved;

    }
}
