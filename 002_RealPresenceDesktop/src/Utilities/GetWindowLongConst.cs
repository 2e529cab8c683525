/*
 * Lists GetWindowLong index values; they are negative offsets, such as -16 for the window style.
 */
namespace RealPresenceDesktop.Utilities
{
    public enum GetWindowLongConst : int
    {
        GWL_WNDPROC = (-4),
        GWL_HINSTANCE = (-6),
        GWL_HWNDPARENT = (-8),
        GWL_STYLE = (-16),
        GWL_EXSTYLE = (-20),
        GWL_USERDATA = (-21),
        GWL_ID = (-12)
    }
}
