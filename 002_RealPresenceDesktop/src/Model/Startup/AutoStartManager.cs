/*
 * Keeps the current user's Windows Run registry entry in step with the auto-start preference.
 * CheckAutoStartState applies the stored value once and then subscribes to that preference item,
 * so later changes go through setAutoStartup too. setAutoStartup writes only when the stored
 * command differs from this executable's quoted path plus /startRPD, and deletes only when the
 * entry exists.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Startup
{
    class AutoStartManager
    {
        public bool CheckAutoStartState()
        {
            PreferenceItem item = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.AUTO_START_PROGRAM);
            // bool.Parse accepts only "true" or "false" in any case, so any other stored value
            // throws here.
            setAutoStartup(bool.Parse(item.Value));

            // Each call adds another handler to the same item, so calling this twice applies every
            // later change twice.
            item.PreferenceItemChanged += OnAutoStartSettingChanged;

            return true;
        }

        void OnAutoStartSettingChanged(object sender, EventArgs args)
        {
            setAutoStartup(bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.AUTO_START_PROGRAM)));
        }

        private bool IsStartupItem()
        {
            RegistryKey pReg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (pReg.GetValue("RealPresenceDesktop") == null)
                return false;
            else
                return true;
        }


        /*Get the Run Item Value whether it actural exist*/
        private bool IsNeedtoUpdateRunValue()
        {
            RegistryKey pReg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            string path = "RealPresenceDesktop";

            object runvalue = pReg.GetValue(path, null);

            if (runvalue == null)
            {
                return true;
            }

            string runvalueStr = runvalue as string;
            // A value stored with a non-string registry type is logged and reported as not needing
            // an update, so it is left in place.
            if (runvalueStr == null)
            {
                LogManager.Error("AutoStartManager::IsNeedtoUpdateRunValue runvalueStr is null.");
                return false;
            }

            String newRunValue = String.Format("\"{0}\" /startRPD", Application.ExecutablePath.ToString());

            // Comparison ignores case, as Windows paths do; a stored "C:\APP\X.EXE" /startRPD
            // matches a current path of C:\App\x.exe and is not rewritten.
            if (!runvalueStr.Equals(newRunValue, System.StringComparison.OrdinalIgnoreCase))
                return true;
            else
                return false;
        }

        private void setAutoStartup(bool bAutoStart)
        {
            RegistryKey pReg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            string path = "RealPresenceDesktop";

            // Only UnauthorizedAccessException is caught; the registry then stays as it was and
            // the failure is only logged.
            try
            {
                if (bAutoStart)
                {
                    // If the run value is not the current file path of Realpresenc Desktop client
                    //  we need to change the run value to the current file path of the client.
                    if (IsNeedtoUpdateRunValue())
                    {
                        String runValue = String.Format("\"{0}\" /startRPD", Application.ExecutablePath.ToString());
                        pReg.SetValue(path, runValue);
                    }
                }
                else
                {
                    if (IsStartupItem())
                        pReg.DeleteValue(path, false);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Error("failed to set register item.");
                LogManager.Debug("UnauthorizedAccessException: {0}", ex);
            }
        }
    }
}
