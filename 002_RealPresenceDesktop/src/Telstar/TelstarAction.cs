/*
 * Lists device actions; Invalid is zero, so a default-initialised value means no action.
 */
namespace RealPresenceDesktop.Telstar
{
    public enum TelstarAction
    {
        Invalid = 0,
        Accept,
        Hangup,
        Mute,
        Unmute,
        VolumeUp,
        VolumeDown
    }
}
