/*
 * Lists sign-in modes; Nothing is zero, meaning no mode has been chosen.
 */
using System.Windows;

namespace RealPresenceDesktop.View
{
    enum LoginMode
    {
        Nothing = 0,
        Enterprise,
        Individual,
        Cloud
    }
}
