/*
 * Defines six room-device call states, explicitly numbered 0 through 5.
 */
namespace RealPresenceDesktop.Model.RoomControlManager
{
    public enum RoomDeviceCallStatus
    {
        Ringing = 0,
        Incoming = 1,
        Connecting = 2,
        Connected = 3,
        Disconnecting = 4,
        Disconnected = 5,
    }
}
