/*
 * Lists screen edges in the order left, top, right, bottom from zero, with None last at four.
 */
namespace RealPresenceDesktop.Utilities
{
    public enum ABEdge
    {
        Left = 0,
        Top,
        Right,
        Bottom,
        None
    }
}
