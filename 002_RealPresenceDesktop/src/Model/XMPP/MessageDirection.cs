/*
 * Marks a chat message as sent (0) or received (1).
 */
namespace RealPresenceDesktop.Model.XMPP
{
    public enum MessageDirection
    {
        Send = 0,
        Receive = 1
    }
}
