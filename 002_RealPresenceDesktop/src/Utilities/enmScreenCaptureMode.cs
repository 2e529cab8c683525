/*
 * Lists capture targets: the whole screen, the topmost window, or one chosen window.
 */
namespace RealPresenceDesktop.Utilities
{
    public enum enmScreenCaptureMode
    {
        Screen,
        TopMostWindow,
        SpecialWindow
    }
}
