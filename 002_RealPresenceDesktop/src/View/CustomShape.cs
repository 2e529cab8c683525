/*
 * Lists drawable shapes: rectangle, ellipse and arrow. The enum is internal to the assembly.
 */
using System.Windows;

namespace RealPresenceDesktop.View
{
    enum CustomShape
    {
        Rectangle,
        Ellipse,
        Arrow
    }
}
