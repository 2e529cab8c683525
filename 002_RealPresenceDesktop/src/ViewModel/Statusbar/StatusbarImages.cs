namespace RealPresenceDesktop.ViewModel.Statusbar
{
    /// <summary>
    /// Image index of a status-bar button: 0 normal, 1 under the mouse, 2 pressed.
    /// </summary>
    public enum StatusbarButtonImage
    {
        Normal = 0,
        Mouse_Over = 1,
        Selected = 2
    }

    /// <summary>
    /// Image index of the connection indicator: 0 every required server connected, 1 a required
    /// server not connected, 2 neither H.323 nor SIP enabled, 3 no network.
    /// </summary>
    public enum StatusbarIndicatorImage
    {
        Normal = 0,
        Problem = 1,
        New = 2,
        Failed = 3
    }
}
