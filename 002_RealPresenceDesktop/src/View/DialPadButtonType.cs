/*
 * Lists the dial pad's buttons, from DialButton at zero to CCEButton at six.
 */
namespace RealPresenceDesktop.View
{
    public enum DialPadButtonType
    {
        DialButton,
        RecentButton,
        ContactButton,
        ChatButton,
        CalendarButton,
        PPCIPButton,
        CCEButton
    }
}
