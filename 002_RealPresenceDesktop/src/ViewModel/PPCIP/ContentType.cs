/*
 * Distinguishes monitor content from application content; the implicit values are 0 and 1.
 */
namespace RealPresenceDesktop.ViewModel.PPCIP
{
    public enum ContentType:int
    {
        CONTENT_TYPE_MONITOR,
        CONTENT_TYPE_APPLICATION,
    }
}
