/*
 * Lists three room-device authentication outcomes, with fixed values 0 to 2.
 */
namespace RealPresenceDesktop.Model.RoomControlManager
{
    public enum RoomDeviceAuthenticationStatus
    {
        Success = 0,
        Need = 1,
        Failure = 2,
    }
}
