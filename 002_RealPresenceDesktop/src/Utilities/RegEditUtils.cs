/*
 * Registers or removes per-user URL protocol handlers for callto, h323 and sip under HKCU
 * Software\Classes according to three user preferences, and reads the tablet-mode flag. Enabling
 * returns early when the open command already points at the executable; otherwise it writes the
 * protocol's description, EditFlags, URL Protocol marker, icon and command. Disabling deletes the
 * whole protocol key, but only when its command still points at this executable, so a handler
 * registered by another program is left in place.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using Microsoft.Win32;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.Utilities
{
    public class RegEditUtils
    {
        //IEXPLOREBASE
        public static void SetAutoLinksCheck()
        {
            // BaseDirectory ends with a separator, so appending the executable name gives a full
            // path.
            string str = System.AppDomain.CurrentDomain.BaseDirectory;
            ISettingRetriever usrPrefRetriever = ModuleContext.Instance.UserPreferenceRetriever;
            // Each preference must be a boolean string; bool.Parse throws otherwise, and the
            // protocols after it are then not processed.
            string value = usrPrefRetriever.GetPreferenceValue(PreferenceKey.AUTO_CHECK_CALLTO_LINK);
            bool bValue = bool.Parse(value);
            if (bool.Parse(value))
            {
                EnableProtocolSupportInRegistry("callto", str + "RealPresenceDesktop.exe");
            }
            else
            {
                DisableProtocolSupportInRegistry("callto");
            }

            value = usrPrefRetriever.GetPreferenceValue(PreferenceKey.AUTO_CHECK_H323_LINK);
            if (bool.Parse(value))
            {
                EnableProtocolSupportInRegistry("h323", str + "RealPresenceDesktop.exe");
            }
            else
            {
                DisableProtocolSupportInRegistry("h323");
            }

            value = usrPrefRetriever.GetPreferenceValue(PreferenceKey.AUTO_CHECK_SIP_LINK);
            if (bool.Parse(value))
            {
                EnableProtocolSupportInRegistry("sip", str + "RealPresenceDesktop.exe");
            }
            else
            {
                DisableProtocolSupportInRegistry("sip");
            }

        }

        private static void EnableProtocolSupportInRegistry(string protocol, string command)
        {
            // If the open command already equals "\"<exe>\" \"%1\"", nothing is rewritten; the
            // shell substitutes the clicked URL for %1.
            string sKey = "Software\\Classes\\" + protocol + "\\shell\\open\\command";
            string name = "";
            string value = "\"" + command + "\" \"%1\"";
            if (CheckCurrentRegString(Registry.CurrentUser, sKey, name, value))
                return;
            sKey = "Software\\Classes\\" + protocol;
            name = "";
            // The default value describes the key, e.g. "URL:sip Protocol" for sip.
            value = "URL:" + protocol + " Protocol";
            if (
                !GenericRegWriteString(Registry.CurrentUser, sKey, name, value))
            {
                LogManager.Debug("EnableProtocolSupportInRegistry -- Protocol:{0} Registry key:{1} set fails", protocol, name);
            }

            name = "EditFlags";
            // EditFlags is written as a 4-byte binary value with only the first byte set.
            byte[] bytes = new byte[4];
            bytes[0] = 0x02;
            byte[] lpData = bytes;
            if (
                !GenericRegWriteBinary(Registry.CurrentUser, sKey, name, lpData))
            {
                LogManager.Debug("EnableProtocolSupportInRegistry -- Protocol:{0} Registry key:{1} set fails", protocol, name);
            }

            name = "URL Protocol";
            // An empty "URL Protocol" value is what marks the key as a URL protocol handler for
            // the shell.
            value = "";
            if (
                !GenericRegWriteString(Registry.CurrentUser, sKey, name, value))
            {
                LogManager.Debug("EnableProtocolSupportInRegistry -- Protocol:{0} Registry key:{1} set fails", protocol, name);
            }

            sKey = "Software\\Classes\\" + protocol + "\\DefaultIcon";
            name = "";
            // Icon index 0 of the executable.
            value = "\"" + command + "\",0";
            if (
                !GenericRegWriteString(Registry.CurrentUser, sKey, name, value))
            {
                LogManager.Debug("EnableProtocolSupportInRegistry -- Protocol:{0} Registry key:{1} set fails", protocol, name);
            }

            // The command is written last, so the early-exit check above only matches once a run
            // has reached this step.
            sKey = "Software\\Classes\\" + protocol + "\\shell\\open\\command";
            name = "";
            value = "\"" + command + "\" \"%1\"";
            if (
                !GenericRegWriteString(Registry.CurrentUser, sKey, name, value))
            {
                LogManager.Debug("EnableProtocolSupportInRegistry -- Protocol:{0} Registry key:{1} set fails", protocol, name);
            }
        }

        public static void DisableProtocolSupportInRegistry(string protocol)
        {
            string sKey = "Software\\Classes\\" + protocol + "\\shell\\open\\command";
            string name = "";
            // Builds the same command string Enable writes, so only a registration pointing at
            // this install matches.
            string value = "\"" + System.AppDomain.CurrentDomain.BaseDirectory + "RealPresenceDesktop.exe\" \"%1\"";
            if (CheckCurrentRegString(Registry.CurrentUser, sKey, name, value))
            {
                RegistryKey reg = Registry.CurrentUser;
                // DeleteSubKeyTree removes the protocol key and everything below it; the check
                // above confirms the key exists first.
                reg.DeleteSubKeyTree("Software\\Classes\\" + protocol);
            }
        }
        //Win8 tablet mode 
        //HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell
        #region win8
        public static int GetTabletModeFlagInRegistry()
        {
            int flag = 0;
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell");
            if (subKey != null)
            {
                // The value is unboxed as int, so it must be stored as a DWORD; a missing key or
                // value gives 0.
                flag = (int)subKey.GetValue("TabletMode", 0); 
                subKey.Close();
            }
            return flag;
        }
        #endregion

        /// <summary>
        /// check current reg string value
        /// </summary>
        /// <param name="hKey"></param>
        /// <param name="subkey"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        /// <returns></returns>

        static bool CheckCurrentRegString(RegistryKey hKey, string subkey, string valueName, string value)
        {
            // bChanged ends true only when the value exists as a string kind and equals the
            // expected text; a missing key, another kind or any caught exception gives false.
            bool bChanged = false;
            RegistryKey openedKey = hKey.OpenSubKey(subkey, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.QueryValues);
            if (openedKey == null)
                return bChanged;

            // GetValue returns null for a missing value, and GetValueKind then throws IOException,
            // which is caught and leaves false.
            string valueWH = (string)openedKey.GetValue(valueName);
            try
            {
                RegistryValueKind kind = openedKey.GetValueKind(valueName);
                bChanged = ((kind == RegistryValueKind.String) && value.Equals(valueWH));

            }
            catch (System.UnauthorizedAccessException ex)
            {
                LogManager.Error("UnauthorizedAccessException: {0}", ex);
            }
            catch (System.Security.SecurityException ex)
            {
                LogManager.Error("failed to get register item.");
                LogManager.Error("SecurityException: {0}", ex);
            }
            catch (System.ObjectDisposedException ex)
            {
                LogManager.Error("ObjectDisposedException: {0}", ex);
            }
            catch (System.IO.IOException ex)
            {
                LogManager.Error("ObjectDisposedException: {0}", ex);
            }
            catch (Exception ex)
            {
                LogManager.Error("Unknown Exception : {0}", ex);
            }

            return bChanged;

        }

        /// <summary>
        /// generic write string
        /// </summary>
        /// <param name="hKey"></param>
        /// <param name="subkey"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        static bool GenericRegWriteString(RegistryKey hKey, string subkey, string valueName, string value)
        {
            // Null inputs and an empty subkey are rejected, but an empty valueName is allowed and
            // writes the key's default value.
            if ((hKey == null) || string.IsNullOrEmpty(subkey) || (valueName == null) || (value == null))
                return false;

            // CreateSubKey opens the key if present, or creates it together with any missing
            // parents.
            RegistryKey key = hKey.CreateSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            try
            {
                if (key != null) 
                {
                    // Only UnauthorizedAccessException from SetValue is turned into false.
                    key.SetValue(valueName, value, RegistryValueKind.String);
                }
            }
            catch (UnauthorizedAccessException )
            {
                LogManager.Debug("GenericRegWriteString -- Registry SetValue exception");
                return false;
            }

            return true;
        }

        static bool GenericRegWriteBinary(RegistryKey hKey, string subkey, string valueName, byte[] lpData)
        {
            // An empty byte array returns false without touching the registry.
            if ((hKey == null) || string.IsNullOrEmpty(subkey) || (valueName == null) || (lpData.Length <= 0))
                return false;
            RegistryKey key = hKey.CreateSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            try
            {
                if (key != null)
                {                   
                    // Stored as REG_BINARY, byte for byte as given.
                    key.SetValue(valueName, lpData, RegistryValueKind.Binary);
                }
            }
            catch (UnauthorizedAccessException )
            {
                LogManager.Debug("GenericRegWriteBinary -- Registry SetValue exception");
                return false;
            }

            return true;
        }
    }
}
