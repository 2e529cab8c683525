namespace System.Windows.Controls
{
    /// <summary>
    /// Only named: the CCE engine keeps a field of this type, which the engine factory and the
    /// event dispatcher load. No browser is created in the tests.
    /// </summary>
    public class WebBrowser
    {
    }
}
