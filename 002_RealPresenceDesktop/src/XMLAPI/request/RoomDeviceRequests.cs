using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.XMLAPI.request
{
    /// <summary>
    /// Starts ("start") or stops ("stop") the discovery of room systems.
    /// </summary>
    public class RoomDeviceDiscoverReq
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Sends a command (type, value) to the paired room system.
    /// </summary>
    public class RoomDeviceCommandReq
    {
        public string type { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Notification: the room systems discovered.
    /// </summary>
    public class RoomDeviceArrayUpdateReq
    {
        public RoomDevice[] RoomDevice { get; set; }
    }

    /// <summary>
    /// Notification: the room system answered a command, for example type "connect" with value
    /// "success".
    /// </summary>
    public class RoomDeviceNotifyReq
    {
        public string type { get; set; }
        public string value { get; set; }
    }
}
