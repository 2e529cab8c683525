/*
 * Defines room-control connection states; disconnected shares value 0 with idle, so both compare
 * equal.
 */
namespace RealPresenceDesktop.ViewModel.PPCIP
{
    public enum RoomControlStatus
    {
        RoomControl_STAT_IDLE = 0,
        RoomControl_STAT_CONNECTING = 1,
        RoomControl_STAT_CONNECTED = 2,
        RoomControl_STAT_DISCONNECTING = 3,
        RoomControl_STAT_DISCONNECTED = RoomControl_STAT_IDLE,
    }
}
