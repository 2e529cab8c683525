/*
 * Delegate type with the standard sender and EventArgs shape of EventHandler.
 */
using System;
using System.Windows.Forms;

namespace RealPresenceDesktop.Utilities
{
    public delegate void XMLAPIEventHandler(object sender, EventArgs e);
}
