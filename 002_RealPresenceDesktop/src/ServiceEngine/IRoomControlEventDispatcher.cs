/*
 * Declares events that report an updated room-device array and commands received from a room
 * device.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    interface IRoomControlEventDispatcher
    {
        event EventHandler<RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdateReceived;

        event EventHandler<RoomDeviceCommandReceivedEventArgs> RoomDeviceCommandReceived;
    }
}
