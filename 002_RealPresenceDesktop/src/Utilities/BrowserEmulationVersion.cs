namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Document modes of the WebBrowser control, by the values FEATURE_BROWSER_EMULATION takes:
    /// Version11 renders as Internet Explorer 11 does, honouring the page's !DOCTYPE.
    /// </summary>
    public enum BrowserEmulationVersion
    {
        Version11 = 11000
    }
}
