/*
 * Lists the four corners, top left first, where a preview can be pinned.
 */
namespace RealPresenceDesktop.View.PreviewWindow
{
    public enum PinLocation
    {
        TopLeft,
        BottomLeft,
        TopRight,
        BottomRight
    }
}
