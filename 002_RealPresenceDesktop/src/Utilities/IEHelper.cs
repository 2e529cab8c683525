using System;
using Microsoft.Win32;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Internet Explorer settings the embedded WebBrowser of the pairing web page depends on: the
    /// installed IE version, the control's document mode for this program, and the zones the
    /// pairing site is put in. Settings are written for the current user only; a failure is
    /// logged and leaves the setting as it was.
    /// </summary>
    public static class IEHelper
    {
        private const string IE_KEY = @"SOFTWARE\Microsoft\Internet Explorer";
        private const string BROWSER_EMULATION_KEY = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        private const string ZONE_MAP_DOMAINS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";

        private const int LOCAL_INTRANET_ZONE = 1;
        private const int TRUSTED_SITES_ZONE = 2;

        /// <summary>
        /// The major version of the installed Internet Explorer, 0 when it cannot be read. IE 10
        /// and later keep their version in "svcVersion" ("Version" then reads 9.x).
        /// </summary>
        public static int GetIEMajorVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(IE_KEY))
                {
                    if (key == null)
                    {
                        return 0;
                    }
                    string version = key.GetValue("svcVersion") as string;
                    if (string.IsNullOrEmpty(version))
                    {
                        version = key.GetValue("Version") as string;
                    }
                    if (string.IsNullOrEmpty(version))
                    {
                        return 0;
                    }
                    int major;
                    string majorText = version.Split('.')[0];
                    return int.TryParse(majorText, out major) ? major : 0;
                }
            }
            catch (Exception e)
            {
                LogManager.Error("IEHelper::GetIEMajorVersion failed: {0}", e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Makes the WebBrowser control in the program named appName (the exe file name) use the
        /// given document mode.
        /// </summary>
        public static bool SetBrowserEmulationVersion(string appName, BrowserEmulationVersion version)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BROWSER_EMULATION_KEY))
                {
                    key.SetValue(appName, (int)version, RegistryValueKind.DWord);
                }
                LogManager.Info("IEHelper::SetBrowserEmulationVersion {0} = {1}", appName, (int)version);
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error("IEHelper::SetBrowserEmulationVersion failed: {0}", e.Message);
                return false;
            }
        }

        public static bool AddTrustedSite(string url)
        {
            return AddSiteToZone(url, TRUSTED_SITES_ZONE);
        }

        public static bool AddLocalIntranet(string url)
        {
            return AddSiteToZone(url, LOCAL_INTRANET_ZONE);
        }

        /// <summary>
        /// Maps the url's host, for its scheme, to the zone, e.g. "https://pod.example.com/x" sets
        /// ZoneMap\Domains\pod.example.com "https" = zone. A url without a scheme is read as https.
        /// A host and scheme are in one zone only, so of two calls for the same url the later
        /// one decides.
        /// </summary>
        private static bool AddSiteToZone(string url, int zone)
        {
            if (string.IsNullOrEmpty(url))
            {
                LogManager.Warn("IEHelper::AddSiteToZone -- no url for zone " + zone);
                return false;
            }

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
            {
                if (!Uri.TryCreate(Uri.UriSchemeHttps + "://" + url, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
                {
                    LogManager.Warn("IEHelper::AddSiteToZone -- not a url: " + url);
                    return false;
                }
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ZONE_MAP_DOMAINS_KEY + @"\" + uri.Host))
                {
                    key.SetValue(uri.Scheme, zone, RegistryValueKind.DWord);
                }
                LogManager.Info("IEHelper::AddSiteToZone {0}://{1} -> zone {2}", uri.Scheme, uri.Host, zone);
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error("IEHelper::AddSiteToZone failed: {0}", e.Message);
                return false;
            }
        }
    }
}
