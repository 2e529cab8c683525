/*
 * Delegate type for an audio change, with a flag telling whether the Telstar device is selected.
 */
namespace RealPresenceDesktop.View.Setting
{
    public delegate void OnAudioChangedEventHandler(bool isTelstarSelected);
}
