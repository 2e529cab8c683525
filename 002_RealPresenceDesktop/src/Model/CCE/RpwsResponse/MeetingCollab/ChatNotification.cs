/*
 * Wraps a chat event as the fixed type tag "Chat" plus a value object built in the constructor
 * from the given string.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class ChatNotification
    {
        private ChatNotificationValue _value;

        public ChatNotificationValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string type = "Chat";

        public ChatNotification(string chatValue)
        {
            this.value = new ChatNotificationValue(chatValue);
        }
    }
}
