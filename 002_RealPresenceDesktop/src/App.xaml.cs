using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using RealPresenceDesktop.MigrateTool;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.Startup;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;
using RealPresenceDesktop.View.RPWS;
using RealPresenceDesktop.View.TalkingToolbar;

namespace RealPresenceDesktop
{
    /// <summary>
    /// The program's start: one running instance, its arguments, and the start-up sequence.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The web client's call command, decoded from a "drataviawsc:" argument; null when the
        /// client was not launched to join a web meeting.
        /// </summary>
        public static RPWSCallCommandJWT CallCommand;

        /// <summary>
        /// The floating toolbar of the content being shared, while there is one.
        /// </summary>
        public static ShareContentToolBar ToolBar;

        public static string strRPWSDisplayName;

        public static bool IsRPWSJoined;

        /// <summary>
        /// This program's version, as the web client's latest version is compared with it.
        /// </summary>
        public static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// The key shared with the web client: it checks the call command's signature and signs
        /// this endpoint. It is a setting of the program (RealPresenceDesktop.exe.config).
        /// </summary>
        public static string RPWSCallStrShareKey = ConfigurationManager.AppSettings["RPWSCallStrShareKey"] ?? string.Empty;

        private const string WEB_CLIENT_PREFIX = "drataviawsc";

        private static Mutex _instanceMutex;

        /// <summary>
        /// Started by the auto-start entry (/startRPD); cleared on the first connected call.
        /// </summary>
        public bool IsAutoStartup { get; set; }

        private bool _isExiting = false;

        private bool _isStarted = false;

        public static bool IsContentOnlyRpwsCall()
        {
            return CallCommand != null && CallCommand.IsContentOnly;
        }

        /// <summary>
        /// A web meeting is joined without the management server: its call rate and noise
        /// blocking come from the call command, and SIP calls go straight to its access point.
        /// The values go to the merged settings the call-server monitor and call placing read
        /// (the user's own stored settings stay as they are); the noise blocker is set on the
        /// media engine. The monitor then rewrites the call-control engine's provisioning file
        /// (with the command's tunnel, which is no preference) and restarts the connection, also
        /// when no value changed.
        /// </summary>
        public static void SetRPWSCallControlConfig()
        {
            if (CallCommand == null)
            {
                return;
            }
            SetPreference(PreferenceKey.ENABLE_SIP, "True");
            SetPreference(PreferenceKey.SIP_SERVER_REGISTRATION, "False");
            if (!string.IsNullOrEmpty(CallCommand.DefaultCallRate))
            {
                SetPreference(PreferenceKey.DEFAULT_CALL_RATE, "CALLRATE" + CallCommand.DefaultCallRate);
            }
            MediaController.Instance().EnableNoiseBlocker(CallCommand.NoiseBlock);
            ModuleContext.Instance.CallServerConnectionMonitor.FiniCallServerConnection();
            ModuleContext.Instance.CallServerConnectionMonitor.InitCallServerConnection();
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();
        }

        private static void SetPreference(PreferenceKey key, string value)
        {
            ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(key).ChangeValueAndNotify(value, null);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string argument = e.Args.Length > 0 ? e.Args[0] : string.Empty;

            bool isFirstInstance;
            _instanceMutex = new Mutex(true, "RealPresenceDesktop_" + Environment.UserName, out isFirstInstance);
            if (!isFirstInstance)
            {
                // The running instance owns the mutex: OnExit releases only one this instance owns.
                _instanceMutex = null;
                HandOnToRunningInstance(argument);
                Shutdown();
                return;
            }

            string callString = string.Empty;
            if (argument.Equals("/startRPD", StringComparison.OrdinalIgnoreCase))
            {
                IsAutoStartup = true;
            }
            else if (argument.StartsWith(WEB_CLIENT_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    CallCommand = RPWSCallCommandJWT.Decode(argument.Substring(WEB_CLIENT_PREFIX.Length + 1), RPWSCallStrShareKey);
                }
                catch (Exception ex)
                {
                    LogManager.Error("App::OnStartup, the web client's call command is not valid");
                    LogManager.Exception(ex);
                }
            }
            else
            {
                callString = argument;
            }

            string cmadVersion;
            if (Migrator.IsNeedMerge() && Migrator.CheckCMADConfig(out cmadVersion))
            {
                MigrationDialog migrationDialog = new MigrationDialog();
                migrationDialog.CMADVersion = cmadVersion;
                migrationDialog.ShowDialog();
                if (_isExiting)
                {
                    // The migrate tool was started; it starts this client again when it is done.
                    return;
                }
            }

            ModuleContext.Instance.Initialize();
            ModuleContext.Instance.UIDispatcher = Dispatcher;
            _isStarted = true;

            SplashWindow splashWindow = new SplashWindow();
            splashWindow.Show();
            StartupManager.Instance().Startup();
            if (StartupManager.Instance().Status != StartupStatus.Success)
            {
                splashWindow.Close();
                MessageBox.Show(StartupManager.Instance().LastError, NativeMethods.processWindowName, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            WPFWindow window = new WPFWindow();
            window.CallString = callString;
            window.SplashWindow = splashWindow;
            MainWindow = window;
            window.Show();

            // Runs once the window is up: sign-in, call servers, licence and devices.
            Dispatcher.BeginInvoke(new Action(() => StartupManager.Instance().PostStartup()));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _isExiting = true;
            if (_isStarted)
            {
                StartupManager.Instance().ShutDown();
            }
            // Released before the Exit handlers run, so a restart started from one is not taken
            // for a second instance.
            if (_instanceMutex != null)
            {
                _instanceMutex.ReleaseMutex();
                _instanceMutex = null;
            }
            base.OnExit(e);
        }

        /// <summary>
        /// A second start hands its call string to the running client's window (WM_COPYDATA),
        /// or, without one, asks it to show itself (WM_SHOWME).
        /// </summary>
        private static void HandOnToRunningInstance(string argument)
        {
            IntPtr window = NativeMethods.FindWindow(null, NativeMethods.processWindowName);
            if (window == IntPtr.Zero || string.IsNullOrEmpty(argument) || argument.Equals("/startRPD", StringComparison.OrdinalIgnoreCase))
            {
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                return;
            }

            NativeMethods.COPYDATASTRUCT data = new NativeMethods.COPYDATASTRUCT();
            // The ANSI bytes with their terminating NUL, which the receiver reads up to.
            data.cbData = Encoding.Default.GetByteCount(argument) + 1;
            data.lpData = Marshal.StringToHGlobalAnsi(argument);
            IntPtr dataPointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            try
            {
                Marshal.StructureToPtr(data, dataPointer, false);
                NativeMethods.SendMessage(window, NativeMethods.WM_COPYDATA, IntPtr.Zero, dataPointer);
            }
            finally
            {
                Marshal.FreeHGlobal(dataPointer);
                Marshal.FreeHGlobal(data.lpData);
            }
        }
    }
}
