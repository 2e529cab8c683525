using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// The client's log. Lines go to RealPresenceDesktop.log in the "log" folder under the user's
    /// app-data folder (see SpecialFolderExtention). Start also opens the log server: the UDP port
    /// "LoggingServer" of NetworkUtil's port map, which call control and the media processor are
    /// given at start and send their own log lines to; those lines go into the same file. Writing
    /// works before Start and after Stop as well, the file being opened on demand. Messages below
    /// the threshold (INFO until SetThreshold is called) are dropped.
    /// </summary>
    public static class LogManager
    {
        public enum LEVEL
        {
            DEBUG = 0,
            INFO = 1,
            WARN = 2,
            ERROR = 3
        }

        private const string LOG_FOLDER_NAME = "log";
        private const string LOG_FILE_NAME = "RealPresenceDesktop.log";
        private const string LOG_SERVER_PORT_NAME = "LoggingServer";

        // A file already larger than this at Start is moved aside to "<name>.bak", replacing the
        // previous one, so the log of at most two sessions is kept.
        private const long MAX_FILE_SIZE_AT_START = 10 * 1024 * 1024;

        private static readonly object _lock = new object();
        private static volatile LEVEL _threshold = LEVEL.INFO;
        private static StreamWriter _writer;
        private static bool _openFailed = false;

        private static UdpClient _logServer;
        private static Thread _logServerThread;

        private static string LogFolder
        {
            get
            {
                return Path.Combine(SpecialFolderExtention.UserAppDataFolder, LOG_FOLDER_NAME);
            }
        }

        private static string LogFilePath
        {
            get
            {
                return Path.Combine(LogFolder, LOG_FILE_NAME);
            }
        }

        public static void Start()
        {
            lock (_lock)
            {
                CloseFile();
                _openFailed = false;
                try
                {
                    FileInfo file = new FileInfo(LogFilePath);
                    if (file.Exists && file.Length > MAX_FILE_SIZE_AT_START)
                    {
                        string backup = file.FullName + ".bak";
                        if (File.Exists(backup))
                        {
                            File.Delete(backup);
                        }
                        file.MoveTo(backup);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("LogManager::Start could not move the old log aside: " + e.Message);
                }
                OpenFile();
            }

            Write(LEVEL.INFO, "LogManager::Start -- log started, " + GetVersionText());

            try
            {
                StartLogServer();
            }
            catch (Exception e)
            {
                // The client's own log goes on without the native engines' lines.
                Write(LEVEL.ERROR, "LogManager::Start -- log server not started: " + e.ToString());
            }
        }

        public static void Stop()
        {
            Write(LEVEL.INFO, "LogManager::Stop -- log stopped");
            StopLogServer();
            lock (_lock)
            {
                CloseFile();
            }
        }

        public static void SetThreshold(LEVEL level)
        {
            _threshold = level;
        }

        public static void Debug(string message)
        {
            Write(LEVEL.DEBUG, message);
        }

        public static void Debug(string format, params object[] args)
        {
            if (IsEnabled(LEVEL.DEBUG))
            {
                Write(LEVEL.DEBUG, FormatMessage(format, args));
            }
        }

        public static void Info(string message)
        {
            Write(LEVEL.INFO, message);
        }

        public static void Info(string format, params object[] args)
        {
            if (IsEnabled(LEVEL.INFO))
            {
                Write(LEVEL.INFO, FormatMessage(format, args));
            }
        }

        public static void Warn(string message)
        {
            Write(LEVEL.WARN, message);
        }

        public static void Warn(string format, params object[] args)
        {
            if (IsEnabled(LEVEL.WARN))
            {
                Write(LEVEL.WARN, FormatMessage(format, args));
            }
        }

        public static void Error(string message)
        {
            Write(LEVEL.ERROR, message);
        }

        public static void Error(string format, params object[] args)
        {
            if (IsEnabled(LEVEL.ERROR))
            {
                Write(LEVEL.ERROR, FormatMessage(format, args));
            }
        }

        /// <summary>
        /// An appending writer on the named file in the log folder (created when missing), flushed
        /// on every line and shared for reading, writing and deleting, so it never blocks other
        /// readers or writers. Throws when the file cannot be opened.
        /// </summary>
        internal static StreamWriter CreateLogFileWriter(string fileName)
        {
            string folder = LogFolder;
            Directory.CreateDirectory(folder);
            FileStream stream = new FileStream(Path.Combine(folder, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.AutoFlush = true;
            return writer;
        }

        /// <summary>
        /// Logged at ERROR with the type, message and stack trace of e and its inner exceptions.
        /// </summary>
        public static void Exception(Exception e)
        {
            Write(LEVEL.ERROR, e == null ? "Exception: (null)" : "Exception: " + e.ToString());
        }

        /// <summary>
        /// Logs "Class::Method Enter" for the method that calls it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DebugMethodEnter()
        {
            if (IsEnabled(LEVEL.DEBUG))
            {
                Write(LEVEL.DEBUG, GetCallerName() + " Enter");
            }
        }

        /// <summary>
        /// Logs "Class::Method Exit" for the method that calls it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DebugMethodExit()
        {
            if (IsEnabled(LEVEL.DEBUG))
            {
                Write(LEVEL.DEBUG, GetCallerName() + " Exit");
            }
        }

        #region private methods

        private static bool IsEnabled(LEVEL level)
        {
            return level >= _threshold;
        }

        /// <summary>
        /// The format is applied only when arguments are given, so a message that holds braces
        /// and no arguments is written as it is; a format that does not fit its arguments is
        /// written with the arguments appended.
        /// </summary>
        private static string FormatMessage(string format, object[] args)
        {
            if (format == null)
            {
                format = string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                string message = string.Format(format, args);
                // An exception passed beside a message that does not place it, as in
                // Error("... failed", ex), is appended.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] is System.Exception && format.IndexOf("{" + i, StringComparison.Ordinal) < 0)
                    {
                        message += " " + args[i];
                    }
                }
                return message;
            }
            catch (FormatException)
            {
                StringBuilder sb = new StringBuilder(format);
                foreach (object arg in args)
                {
                    sb.Append(" | ").Append(arg);
                }
                return sb.ToString();
            }
        }

        // Frame 0 is this method, 1 the DebugMethodEnter/Exit that called it, 2 their caller.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCallerName()
        {
            MethodBase method = new StackFrame(2, false).GetMethod();
            if (method == null)
            {
                return "(unknown)";
            }
            string typeName = method.DeclaringType != null ? method.DeclaringType.Name : string.Empty;
            return typeName + "::" + method.Name;
        }

        private static void Write(LEVEL level, string message)
        {
            if (!IsEnabled(level))
            {
                return;
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}",
                DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, message);
            WriteLine(line);
        }

        private static void WriteLine(string line)
        {
            lock (_lock)
            {
                if (_writer == null)
                {
                    OpenFile();
                }
                if (_writer != null)
                {
                    try
                    {
                        _writer.WriteLine(line);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("LogManager could not write the log: " + e.Message);
                        CloseFile();
                    }
                }
                else
                {
                    Trace.WriteLine(line);
                }
            }
        }

        // Called under _lock. After a failed open no retry is made until the next Start, so a
        // missing or read-only folder does not cost a failed open per line.
        private static void OpenFile()
        {
            if (_writer != null || _openFailed)
            {
                return;
            }
            try
            {
                _writer = CreateLogFileWriter(LOG_FILE_NAME);
            }
            catch (Exception e)
            {
                _openFailed = true;
                _writer = null;
                Trace.WriteLine("LogManager could not open the log file: " + e.Message);
            }
        }

        // Called under _lock.
        private static void CloseFile()
        {
            if (_writer != null)
            {
                try
                {
                    _writer.Dispose();
                }
                catch (Exception)
                {
                }
                _writer = null;
            }
        }

        private static string GetVersionText()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(LogManager).Assembly;
            return string.Format("{0} {1}", assembly.GetName().Name, assembly.GetName().Version);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartLogServer()
        {
            StopLogServer();

            int port = NetworkUtil.GetPortNumber(LOG_SERVER_PORT_NAME);
            if (port <= 0)
            {
                Write(LEVEL.WARN, "LogManager::StartLogServer -- no port for " + LOG_SERVER_PORT_NAME);
                return;
            }

            UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Thread thread = new Thread(ReceiveLoop);
            thread.Name = "LogServer";
            thread.IsBackground = true;
            _logServer = server;
            _logServerThread = thread;
            thread.Start(server);

            Write(LEVEL.INFO, "LogManager::StartLogServer -- listening on 127.0.0.1:" + port);
        }

        private static void StopLogServer()
        {
            UdpClient server = _logServer;
            Thread thread = _logServerThread;
            _logServer = null;
            _logServerThread = null;
            if (server != null)
            {
                // Closing the socket ends the blocking Receive, and with it the thread.
                server.Close();
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(1000);
            }
        }

        /// <summary>
        /// Each datagram is one or more log lines of a native engine, written as they come, without
        /// the threshold (the engines filter their own levels).
        /// </summary>
        private static void ReceiveLoop(object state)
        {
            UdpClient server = (UdpClient)state;
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = server.Receive(ref remote);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException e)
                {
                    if (_logServer != server)
                    {
                        return;
                    }
                    // A port that is not listening answers an earlier send with an ICMP error,
                    // which Windows reports on the next Receive; the server keeps going.
                    if (e.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        continue;
                    }
                    Write(LEVEL.ERROR, "LogManager::ReceiveLoop -- " + e.Message);
                    return;
                }

                string text = Encoding.UTF8.GetString(data).TrimEnd('\0', '\r', '\n');
                if (text.Length > 0)
                {
                    WriteLine(text);
                }
            }
        }

        #endregion
    }
}
