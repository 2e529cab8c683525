/*
 * Declares starting and stopping room-device discovery, and sending a room-device command as a
 * type and value string pair.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    interface IRoomControlEngine
    {
        void StartRoomDeviceDiscover();

        void StopRoomDeviceDiscover();

        void SendRoomDeviceCommand(String type, String value);
    }
}
