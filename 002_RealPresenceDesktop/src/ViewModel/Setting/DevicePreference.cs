using System;
using System.Collections.Generic;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// How a chosen camera, microphone or speaker is kept in the preferences: the device object
    /// serialized to text, the name "AUTO" standing for "the first device available". Device names
    /// may come Base64-encoded or plain, so they are compared decoded.
    /// </summary>
    internal static class DevicePreference
    {
        /// <summary>
        /// The stored name meaning "pick the first available device".
        /// </summary>
        public const string AUTO_SELECT = "AUTO";

        public static string Serialize(object device)
        {
            string text;
            Util.SerializeObjToStr(device, out text);
            return text;
        }

        /// <summary>
        /// The stored device, or null when the text is empty or not a device of that type.
        /// </summary>
        public static T Deserialize<T>(string text) where T : class
        {
            object obj;
            if (Util.DeserializeStrToObj(text, out obj))
            {
                return obj as T;
            }
            return null;
        }

        public static string DecodeName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            return Util.IsBase64String(name) ? Base64Encoder.Decode(name) : name;
        }

        public static bool SameName(string left, string right)
        {
            return DecodeName(left).Equals(DecodeName(right));
        }

        /// <summary>
        /// The listed device with the stored name, else the first one (also for "AUTO"); null
        /// when the list is empty.
        /// </summary>
        public static T Pick<T>(IList<T> devices, string storedName, Func<T, string> nameOf) where T : class
        {
            if (!String.IsNullOrEmpty(storedName) && storedName != AUTO_SELECT)
            {
                foreach (T device in devices)
                {
                    if (SameName(nameOf(device), storedName))
                    {
                        return device;
                    }
                }
            }
            return devices.Count > 0 ? devices[0] : null;
        }
    }
}
