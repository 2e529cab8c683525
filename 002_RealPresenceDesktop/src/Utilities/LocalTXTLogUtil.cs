using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// A plain text trace of the start of the native engines (port map, ports handed to call
    /// control and the media processor, waits for their server ports), kept apart from the main
    /// log: LocalTXTLog.txt in the "log" folder under the user's app-data folder. Lines are
    /// appended, each with time and thread id.
    /// Open and close calls are counted, because the engine threads and the UI thread open and
    /// close the file independently: the file is closed when the last opener closes it. A line
    /// written while the file is not open is appended on its own. The file is shared for reading
    /// and writing, so it never blocks other readers or writers.
    /// </summary>
    public static class LocalTXTLogUtil
    {
        private const string LOG_FILE_NAME = "LocalTXTLog.txt";

        private static readonly object _lock = new object();
        private static StreamWriter _writer;
        private static int _openCount = 0;

        public static void OpenLogFile()
        {
            lock (_lock)
            {
                _openCount++;
                if (_writer == null)
                {
                    _writer = CreateWriter();
                }
            }
        }

        public static void WriteLog(string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, text);
            lock (_lock)
            {
                if (_writer != null)
                {
                    try
                    {
                        _writer.WriteLine(line);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("LocalTXTLogUtil::WriteLog failed: " + e.Message);
                    }
                }
                else
                {
                    using (StreamWriter writer = CreateWriter())
                    {
                        if (writer != null)
                        {
                            writer.WriteLine(line);
                        }
                    }
                }
            }
        }

        public static void CloseLogFile()
        {
            lock (_lock)
            {
                if (_openCount > 0)
                {
                    _openCount--;
                }
                if (_openCount == 0 && _writer != null)
                {
                    try
                    {
                        _writer.Dispose();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("LocalTXTLogUtil::CloseLogFile failed: " + e.Message);
                    }
                    _writer = null;
                }
            }
        }

        private static StreamWriter CreateWriter()
        {
            try
            {
                return LogManager.CreateLogFileWriter(LOG_FILE_NAME);
            }
            catch (Exception e)
            {
                Trace.WriteLine("LocalTXTLogUtil could not open the file: " + e.Message);
                return null;
            }
        }
    }
}
