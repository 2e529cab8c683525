/*
 * Defines ten room-device status kinds, numbered 0 through 9, from audio settings to connection
 * and authentication.
 */
namespace RealPresenceDesktop.Model.RoomControlManager
{
    public enum RoomDeviceStatusType
    {
        Mute = 0,
        Volume = 1,
        DeviceName = 2,
        Autoanswer = 3,
        InCall = 4,
        Connect = 5,
        Connecting = 6,
        Disconnecting = 7,
        Disconnect = 8,
        Authentication = 9,
    }
}
