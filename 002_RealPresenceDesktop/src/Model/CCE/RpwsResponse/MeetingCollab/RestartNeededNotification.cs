/*
 * Carries only the fixed type "RestartNeeded" and has no value object.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class RestartNeededNotification
    {
        public string type = "RestartNeeded";
        public RestartNeededNotification()
        {
            
        }
    }
}
