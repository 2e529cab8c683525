namespace System.Windows
{
    /// <summary>
    /// No application object runs in the tests: Current is null.
    /// </summary>
    public class Application
    {
        public static Application Current
        {
            get { return null; }
        }
    }
}
