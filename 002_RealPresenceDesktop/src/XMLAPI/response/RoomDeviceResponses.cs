namespace RealPresenceDesktop.XMLAPI.response
{
    // Answers to the room device requests and acknowledgements of the room device notifications.

    /// <summary>
    /// Answer to RoomDeviceDiscoverReq; it carries no data.
    /// </summary>
    public class RoomDeviceDiscoverResp
    {
    }

    /// <summary>
    /// Answer to RoomDeviceCommandReq; it carries no data.
    /// </summary>
    public class RoomDeviceCommandResp
    {
    }

    /// <summary>
    /// Acknowledgement of RoomDeviceArrayUpdateReq; it carries no data.
    /// </summary>
    public class RoomDeviceArrayUpdateResp
    {
    }

    /// <summary>
    /// Acknowledgement of RoomDeviceNotifyReq; it carries no data.
    /// </summary>
    public class RoomDeviceNotifyResp
    {
    }
}
