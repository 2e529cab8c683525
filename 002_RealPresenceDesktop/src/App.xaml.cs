using System;
using System.Reflection;
using System.Windows;

namespace RealPresenceDesktop
{
    /// <summary>
    /// The program's start: one running instance, its arguments, and the start-up sequence.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// This program's version, as the web client's latest version is compared with it.
        /// </summary>
        public static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
