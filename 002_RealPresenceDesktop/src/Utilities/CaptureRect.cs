/*
 * Holds a capture rectangle as four int edges rather than as an origin and a size.
 */
namespace RealPresenceDesktop.Utilities
{
    public struct CaptureRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
