/*
 * Holds a single sender string, which the constructor sets and a settable property exposes.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class ChatNotificationValue
    {
        private string sender_;
        public string sender { get { return sender_; } set { sender_ = value; } }
        public ChatNotificationValue(string value)
        {
            sender = value;
        }
    }
}
