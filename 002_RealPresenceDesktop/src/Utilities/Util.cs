using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Small helpers: objects stored in a preference value as text (the chosen audio and video
    /// devices), Base64 checks for device names, the UI-thread check and the restart of the
    /// client.
    /// </summary>
    public static class Util
    {
        private static readonly Regex _base64Pattern = new Regex(@"^[A-Za-z0-9+/]*={0,2}$", RegexOptions.Compiled);

        /// <summary>
        /// Writes obj as Base64 text of its binary serialization (obj's type must be
        /// [Serializable]); str is null and false is returned when that fails.
        /// </summary>
        public static bool SerializeObjToStr(object obj, out string str)
        {
            str = null;
            if (obj == null)
            {
                return false;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, obj);
                    str = Convert.ToBase64String(stream.ToArray());
                }
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error("Util::SerializeObjToStr failed for {0}: {1}", obj.GetType().FullName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads back what SerializeObjToStr wrote; obj is null and false is returned for an empty
        /// or foreign value (for example a device name stored as plain text).
        /// </summary>
        public static bool DeserializeStrToObj(string str, out object obj)
        {
            obj = null;
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            try
            {
                byte[] data = Convert.FromBase64String(str);
                using (MemoryStream stream = new MemoryStream(data))
                {
                    obj = new BinaryFormatter().Deserialize(stream);
                }
                return obj != null;
            }
            catch (Exception e)
            {
                LogManager.Debug("Util::DeserializeStrToObj failed: {0}", e.Message);
                obj = null;
                return false;
            }
        }

        /// <summary>
        /// True when str is Base64 (only Base64 characters, length a multiple of 4, correct
        /// padding) of UTF-8 text, the form Base64Encoder.Encode gives; such names are decoded
        /// with Base64Encoder.Decode.
        /// </summary>
        public static bool IsBase64String(string str)
        {
            if (string.IsNullOrEmpty(str) || str.Length % 4 != 0 || !_base64Pattern.IsMatch(str))
            {
                return false;
            }
            try
            {
                byte[] data = Convert.FromBase64String(str);
                new UTF8Encoding(false, true).GetString(data);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                // Invalid UTF-8 (DecoderFallbackException is an ArgumentException).
                return false;
            }
        }

        /// <summary>
        /// True on the thread of the application's dispatcher (the UI thread).
        /// </summary>
        public static bool IsMainThread()
        {
            Application app = Application.Current;
            return app != null && app.Dispatcher.CheckAccess();
        }

        /// <summary>
        /// Closes the client the way its Exit menu does and starts it again once it has shut down.
        /// </summary>
        public static void RestartRPD()
        {
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            LogManager.Info("Util::RestartRPD -- restarting {0}", exePath);

            Application.Current.Exit += delegate(object sender, ExitEventArgs e)
            {
                try
                {
                    Process.Start(exePath);
                }
                catch (Exception ex)
                {
                    LogManager.Exception(ex);
                }
            };
            ViewUtils.WPFWindow().ExitWPFWindow();
        }
    }
}
