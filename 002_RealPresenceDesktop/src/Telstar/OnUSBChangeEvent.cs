/*
 * Delegate type for a USB device change notification; it carries no details.
 */
namespace RealPresenceDesktop.Telstar
{
    public delegate void OnUSBChangeEvent();
}
