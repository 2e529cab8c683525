/*
 * Kind of content source: monitor is 0 and application is 1.
 */
namespace RealPresenceDesktop.ServiceEngine
{
    public enum ContentType
    {
        CONTENT_TYPE_MONITOR = 0,

        CONTENT_TYPE_APPLICATION
    }
}
