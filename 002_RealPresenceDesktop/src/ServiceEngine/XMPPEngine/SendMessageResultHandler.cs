/*
 * Delegate type reporting a sent message's outcome: text, message id, target JID and an int
 * result.
 */
namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    public delegate void SendMessageResultHandler(string message, int msgId, string jid, int result);
}
