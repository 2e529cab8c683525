/*
 * Internal delegate type taking a sender and LayoutPropertyChangedEventArgs, in the EventHandler
 * shape.
 */
namespace RealPresenceDesktop.ViewModel
{
    internal delegate void LayoutPropertyChangedHandler(object sender, LayoutPropertyChangedEventArgs e);
}
