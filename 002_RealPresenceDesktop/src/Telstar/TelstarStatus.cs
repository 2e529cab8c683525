/*
 * Lists device connection states; Connected comes first and so is the default value.
 */
namespace RealPresenceDesktop.Telstar
{
    public enum TelstarStatus
    {
        Connected,
        Disconnected
    }
}
