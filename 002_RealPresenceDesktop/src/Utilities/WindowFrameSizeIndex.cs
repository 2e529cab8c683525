/*
 * Names indexes from zero for the four window borders, followed by the caption bar.
 */
namespace RealPresenceDesktop.Utilities
{
    public enum WindowFrameSizeIndex
    {
        LeftBorder = 0,
        TopBorder,
        RightBorder,
        BottomBorder,
        CaptionBar
    }
}
