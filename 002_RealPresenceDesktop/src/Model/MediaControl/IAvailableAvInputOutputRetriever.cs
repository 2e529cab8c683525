using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.MediaControl
{
    /// <summary>
    /// Read side of the audio/video device manager: the devices present, the system mute state,
    /// and the events that report changes to them.
    /// </summary>
    public interface IAvailableAvInputOutputRetriever
    {
        event EventHandler<AvailableIOSourceChangedEventArgs> AvailableIOSourceChanged;

        event EventHandler<AVMuteStatusChangedEventArgs> AVMuteStatusChanged;

        event EventHandler<AVAecStatusChangedEventArgs> AVAecStatusChanged;

        VideoInputDevice[] VideoInputs { get; }

        AudioInputDevice[] AudioInputs { get; }

        AudioOutputDevice[] AudioOutputs { get; }

        bool AudioInputMuted { get; }

        bool AudioOutputMuted { get; }
    }
}
