/*
 * Derives a provisioning serial number from a user name: the name is lower-cased, prefixed with a
 * fixed tag, Base64-encoded and hashed with MD5, and the hex digest is split by dashes into an
 * 8-4-4-4-12 layout. GetPreferMacAddress picks one network adapter's physical address, preferring
 * a wireless one.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

using RealPresenceDesktop.Utilities;


namespace RealPresenceDesktop.Model.CMAIntegration
{
    /// <summary>
    /// this class is to calculate the provisioning guid
    /// </summary>
    class ProvisionGuidGenerator
    {
        private static string GetPreferMacAddress()
        {
            string mac = "";

            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            if (nis.Length == 0)
                return "";

            NetworkInterface netWork = null;
            // The loop does not break, so the last wireless interface in the list wins.
            foreach (NetworkInterface ni in nis)
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    netWork = ni;
                }
            }

            if (netWork == null)
            {
                // Fallback picks the last interface that is not unknown, loopback or tunnel.
                foreach (NetworkInterface ni in nis)
                {
                    if (ni.NetworkInterfaceType != NetworkInterfaceType.Unknown &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        netWork = ni;
                    }
                }
            }

            if (netWork != null)
            {
                // PhysicalAddress.ToString gives hex digits with no separators; with no matching
                // interface the result stays empty.
                mac += netWork.GetPhysicalAddress().ToString();
            }

            return mac;
        }

        public static string GetSerialNumber(string userName)
        {
            string temp = "";
            temp += "RealPresence_Desktop_";
            temp += userName.ToLower();
            string base64Temp = Base64Encoder.Encode(temp);
            string serialNumber = MD5Encode(base64Temp);
            // BitConverter renders the 16 hash bytes as 47 characters like "AB-CD-..."; removing
            // dashes leaves 32 hex digits.
            serialNumber = serialNumber.Replace("-", "");
            // Inserting from the highest index down keeps earlier positions valid: dashes at 20,
            // 16, 12 and 8 give groups of 8, 4, 4, 4 and 12, 36 characters in all.
            serialNumber = serialNumber.Insert(20, "-");
            serialNumber = serialNumber.Insert(16, "-");
            serialNumber = serialNumber.Insert(12, "-");
            serialNumber = serialNumber.Insert(8, "-");
            LogManager.Info("provision serial number is " + serialNumber);
            return serialNumber;
        }

        public static string MD5Encode(string original)
        {
            MD5 getMd5 = new MD5CryptoServiceProvider();
            byte[] source;
            // Encoding.Default depends on the machine's code page, so the bytes hashed follow that
            // setting.
            source = System.Text.Encoding.Default.GetBytes(original);
            byte[] getHash = getMd5.ComputeHash(source);
            // Returns upper-case hex pairs joined by '-', which GetSerialNumber strips.
            return BitConverter.ToString(getHash);
        }
        
    }
}
