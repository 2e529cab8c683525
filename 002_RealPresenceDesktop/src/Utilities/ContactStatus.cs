/*
 * Lists contact presence states; UnKnown is zero and so is the default value.
 */
namespace RealPresenceDesktop.Utilities
{
    public enum ContactStatus
    {
        UnKnown,

        Offline,

        Away,

        Available,

        Busy
    }
}
