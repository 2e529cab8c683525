/*
 * Supplies the two callbacks a native DLL calls during a mutual-TLS handshake: one judges a server
 * certificate chain passed in as length-prefixed DER blobs, the other returns the client
 * certificate file path and its decoded password. RegisterMutualTLSCallbacks hands both over as
 * function pointers made from static delegate fields, which keep the delegates reachable while the
 * class is loaded. Verification builds an X509Chain from the received certificates. It accepts a
 * chain that builds, or one whose leaf is already in the current user's TrustedPeople store.
 * Otherwise it asks the user, and a Yes adds the leaf to that store so the next check passes
 * through the store lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Windows;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.Utilities
{
    public class MutualTLSUtil
    {
        // verify ret
        public const int SUCCEED = 1;
        /// <summary>
        /// Return codes handed back to the native caller; system_verify_certificate only ever
        /// returns one of these two values.
        /// </summary>
        public const int FAILED = 0;

        // ssl verification from
        public const int LDAP_VERIFY_CERT = 1;
        /// <summary>
        /// Values of sslVerificationFrom naming which feature's setting decides whether the
        /// certificate is checked at all; any other value skips both early exits and goes straight
        /// to full verification.
        /// </summary>
        public const int SIP_VERIFY_CERT = 2;
		
        /// <summary>
        /// When true, every certificate is accepted before any setting is read or any byte is
        /// copied.
        /// </summary>
        public static bool isPassServerCertForAutomation = false;
        
        /// <summary>
        /// Held in a static field because native code keeps only the function pointer; if the
        /// delegate were collected, that pointer would no longer lead anywhere valid.
        /// </summary>
        private static unsafe Delegate_system_verify_certificate systemVerifyCallback = new Delegate_system_verify_certificate(system_verify_certificate);
        /// <summary>
        /// verify server certificate
        /// </summary>
        /// <param name="cert_der">server certificate in der</param>
        /// <param name="length">der length</param>
        /// <param name="isShowCertAlert">if you need to show cert alert, 1 means yes, 0 means no</param>
        /// <returns>verify the cert succesfully or not</returns>
        public static unsafe int system_verify_certificate(byte* cert_der, int length, int isShowCertAlert, int sslVerificationFrom)
        {   
            // Short-circuits with 1, the SUCCEED value, while the static pass flag is set.
            if(isPassServerCertForAutomation) return 1;
            Console.WriteLine("##########now time:" + DateTime.Now);
            LogManager.Debug("##########now time:" + DateTime.Now);
            // cert verify besed on the switch
            bool isSipCertVerifyOn = false;
            bool isLdapCertVerifyOn = false;
            // bool.Parse throws unless the stored preference is a boolean string such as "True" or
            // "false", so this preference must always hold one.
            string sipCertSetting = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.SIP_VERIFY_CERT);
            isSipCertVerifyOn = bool.Parse(sipCertSetting);
            // Without an LDAP configuration the LDAP switch stays false, so an LDAP-originated
            // check then returns SUCCEED right away.
            if(ModuleContext.Instance.LDAPManager.CurrentConfig != null)
            {
                isLdapCertVerifyOn = ModuleContext.Instance.LDAPManager.CurrentConfig.bUsingSSL;
            }

            // A certificate is only examined when the switch for its origin is on; e.g.
            // sslVerificationFrom = 2 with SIP verification off returns SUCCEED without touching
            // cert_der.
            if (sslVerificationFrom == LDAP_VERIFY_CERT && !isLdapCertVerifyOn)
            {
                return SUCCEED;
            }
            else if(sslVerificationFrom == SIP_VERIFY_CERT && !isSipCertVerifyOn)
            {
                return SUCCEED;
            }

            LogManager.Debug("the system_verify_cert is called in C#");
            int ret = FAILED;

            // goto the unmanaged memorty by cert_der pointer
            byte[] byteArray = new byte[length];
            // Copies exactly length bytes out of native memory; from here on only the managed
            // array is used.
            Marshal.Copy((IntPtr)cert_der, byteArray, 0, length);
            

            // Convert certificate store chin into the certificate object
            X509Certificate2Collection x509ss = GetCertificateList(byteArray);
            X509Certificate2 certFromSvr = new X509Certificate2(x509ss[0]);

            // Create certificate chain to check the validity
            X509Chain x509Ch = new X509Chain(false);
            // Intermediates sent by the server go into ExtraStore so Build can link through them
            // without their being installed locally.
            x509Ch.ChainPolicy.ExtraStore.AddRange(x509ss);
            
            // Revocation is not checked, so revocation status never decides the result here.
            x509Ch.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			x509Ch.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
			

			// A 10 ms retrieval timeout leaves almost no time to fetch missing issuers over the
			// network, so the chain is effectively built from local stores and ExtraStore.
			x509Ch.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromMilliseconds(10);
            x509Ch.ChainPolicy.VerificationTime = DateTime.Now;
            Console.WriteLine("##########begin to biuld chain, now time:" + DateTime.Now);
            LogManager.Debug("##########begin to biuld chain, now time:" + DateTime.Now);
			// Build returns true only when the chain reaches a trusted root with no errors under
			// this policy; ChainStatus then lists each problem found.
			bool chainIsValid = x509Ch.Build(certFromSvr);
            Console.WriteLine("##########build chain finished, now time:" + DateTime.Now);
            LogManager.Debug("##########build chain finished, now time:" + DateTime.Now);
            if (!chainIsValid)
            {
				if (x509Ch.ChainStatus.Length > 0)
                {
					foreach(X509ChainStatus chainStat in x509Ch.ChainStatus)
					{
						LogManager.Debug(string.Format("Server side certificate verification status: {0}", chainStat.StatusInformation));
					}
				}
			}

            // A NotTimeValid status fails at once, before the TrustedPeople lookup or the prompt,
            // so a user is never offered an expired or not-yet-valid certificate.
            var expiredStat = x509Ch.ChainStatus.Where(stat => stat.Status == X509ChainStatusFlags.NotTimeValid);
            if(expiredStat.Count() > 0)
            {
                foreach (var stat in expiredStat)
                {
                    Console.WriteLine(stat.StatusInformation);
                }
                LogManager.Info("the Server side certificate is not time valid!");
                return FAILED;
            }

            // Second chance: VerifyCertificate passes when every status is in its tolerated list
            // and the leaf's thumbprint is already in TrustedPeople.
            bool haveChain = VerifyCertificate(x509Ch);
            if(chainIsValid || haveChain)
            {
                ret = SUCCEED;
            }
            else
            {
                LogManager.Debug("for the first time the certification veriy failed, since there's no related chain member in x509store");
                // Any error as the first status, not only PartialChain, leads on to the trust
                // prompt.
                if (x509Ch.ChainStatus[0].Status != X509ChainStatusFlags.NoError)
                {
                    LogManager.Debug("the error stat is partialChain, so go on");
                    // Blocks on a modal Yes/No dialog; on Yes the leaf is added to TrustedPeople
                    // so VerifyCertificate finds it next time, and SUCCEED is returned whatever
                    // AddCertToStore reports.
                    if (ShowMsgBoxIfProcess(certFromSvr))
                    {
                        // add server cert to selfTrustedStore, so we can verify it successfully at the second time.
                        LogManager.Debug("##########add cert to store start, now time:" + DateTime.Now);
                        bool success = AddCertToStore(StoreName.TrustedPeople, certFromSvr);
                        LogManager.Debug("##########add cert to store end, now time:" + DateTime.Now);
                        return SUCCEED;
                    }
                }
                LogManager.Debug("the system_verify_cert is called in C#");
                // Reached when the user declines or the first status is NoError.
                ret = FAILED;
            }

            return ret;
        }

        /// <summary>
        /// Convert byte array to certificate object list
        /// </summary>
        /// <param name="derBytes">der byte array of the server certificate</param>
        /// <returns>the certificate object list</returns>
        private static X509Certificate2Collection GetCertificateList(byte[] derBytes)
        {
            // Parses a sequence of records, each a 4-byte length in machine byte order followed by
            // that many DER bytes. E.g. 1200 bytes laid out as [700][700 bytes][492][492 bytes]
            // yield two certificates while i moves 0, 4, 704, 708, 1200.
            X509Certificate2Collection x509ss = new X509Certificate2Collection();
            int totalBytesLen = derBytes.Length;

            for (int i = 0; i < totalBytesLen; )
            {
                // A truncated record or a length past the end makes ToInt32 or Array.Copy throw,
                // and nothing in this method catches it.
                int ubLen = BitConverter.ToInt32(derBytes, i);
                i += 4;
                byte[] ubBytes = new byte[ubLen];
                Array.Copy(derBytes, i, ubBytes, 0, ubLen);
                // Each record must be something the X509Certificate2 constructor can parse.
                X509Certificate2 ss = new X509Certificate2(ubBytes);
                x509ss.Add(ss);
                i += ubLen;
            }
            return x509ss;
        }


        /// <summary>
        /// show message box to the end user
        /// </summary>
        /// <param name="certFromSvr">cert from outside server</param>
        /// <returns>the user trusts the cert or not</returns>
        private static bool ShowMsgBoxIfProcess(X509Certificate2 certFromSvr)
        {
                // Lists subject, issuer, version and validity under localized labels;
                // RPD_CERTIFICATE_TIME is formatted with NotBefore and NotAfter as arguments 0 and
                // 1.
                StringBuilder sb = new StringBuilder();
                // detail cert info
                sb.Append(StringUtils.GetString("RPD_CERTIFICATE_SUBJECT"));
                sb.Append(" ");
                sb.Append(certFromSvr.Subject);
                sb.Append("\n\n");
                sb.Append(StringUtils.GetString("RPD_CERTIFICATE_ISSUER"));
                sb.Append(" ");
                sb.Append(certFromSvr.Issuer);
                sb.Append("\n\n");
                sb.Append(StringUtils.GetString("RPD_CERTIFICATE_VERSION"));
                sb.Append(" ");
                sb.Append(certFromSvr.Version);
                sb.Append("\n\n");
                sb.Append(String.Format(StringUtils.GetString("RPD_CERTIFICATE_TIME"), certFromSvr.NotBefore, certFromSvr.NotAfter));
                sb.Append("\n");
                
                // The dialog defaults to Yes, and the method returns true only when the user
                // actually picks Yes; it blocks the calling thread until answered.
                return MessageBox.Show(String.Format("{0}\n\n {1} \n\n {2}", StringUtils.GetString("RPD_CERTIFICATE_SERVER_CERT_MSG"), sb.ToString(), StringUtils.GetString("RPD_CERTIFICATE_CERT_TRUST_MSG")),
                    StringUtils.GetString("RPD_CERTIFICATE_SERVER_CERT"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// verify the server cert 
        /// </summary>
        /// <param name="ch">cert chain object</param>
        /// <returns>the verification result</returns>
        private static bool VerifyCertificate(X509Chain ch)
        {
            LogManager.Debug("VerifyCertificate [Enter]");
            // Tolerated statuses are PartialChain, OfflineRevocation, UntrustedRoot,
            // NoIssuanceChainPolicy, RevocationStatusUnknown and NoError; any other, such as
            // NotSignatureValid, rejects the chain whatever the store holds.
            X509ChainStatus[] chainStat = ch.ChainStatus;
            X509ChainStatus? firstErr = null;
            bool chainIsInvalid = false;
            foreach( X509ChainStatus stat in chainStat )
            {
                if (stat.Status != X509ChainStatusFlags.PartialChain 
                    && stat.Status != X509ChainStatusFlags.OfflineRevocation
                    && stat.Status != X509ChainStatusFlags.UntrustedRoot
                    && stat.Status != X509ChainStatusFlags.NoIssuanceChainPolicy
                    && stat.Status != X509ChainStatusFlags.RevocationStatusUnknown
                    && stat.Status != X509ChainStatusFlags.NoError)
                {
                    LogManager.Debug(stat.StatusInformation);
                    chainIsInvalid = true;
                }

                if (stat.Status == X509ChainStatusFlags.PartialChain)
                {
                    firstErr = stat;
                }
            }

            if (chainIsInvalid)
            {
                LogManager.Debug("VerifyCertificate -- some error rather than PartialChain happen, return false!!");
                return false;
            }

            // lastCert is ChainElements[0], the certificate Build started from, which is the
            // server's leaf, so trust is tied to that exact certificate.
            X509ChainElement lastCert = ch.ChainElements[0];
            X509Store trustedPeopleStore = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
            trustedPeopleStore.Open(OpenFlags.MaxAllowed);
            Console.WriteLine("########## find cert in trusted people, now time:" + DateTime.Now);
            LogManager.Debug("########## find cert in trusted people, now time:" + DateTime.Now);
            // Matching by thumbprint, a hash of the whole DER encoding, means only the identical
            // certificate counts; validOnly false accepts it even if the stored copy would not
            // validate on its own.
            X509Certificate2Collection certColl = trustedPeopleStore.Certificates.Find(X509FindType.FindByThumbprint, lastCert.Certificate.Thumbprint, false);
            if (certColl != null && certColl.Count > 0)
            {
                LogManager.Debug("the cert who has the same tumbprint has been found in truste people store");
                Console.WriteLine(certColl[0].SubjectName);
                Console.WriteLine("##########finish find cert in trusted people, now time:" + DateTime.Now);
                LogManager.Debug("##########finish find cert in trusted people, now time:" + DateTime.Now);
                LogManager.Debug("VerifyCertificate [Exit]");
                return true;
            }
            LogManager.Debug("VerifyCertificate [Exit]");
            return false;
        }

        /// <summary>
        /// install the cert to the store
        /// </summary>
        /// <param name="storeName">store name</param>
        /// <param name="cert">cert to be installed</param>
        /// <returns>install successfully or not</returns>
        private static bool AddCertToStore(StoreName storeName, X509Certificate2 cert)
        {
            try
            {
                LogManager.Debug("try to install the certificate");
                // Works in the current user's store, so no machine-wide rights are needed;
                // Contains skips the add when an equal certificate is already present.
                X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                store.Open(OpenFlags.MaxAllowed);
                if (!store.Certificates.Contains(cert))
                {
                    store.Add(cert);
                }
                store.Close();
            }
            catch (Exception ex)
            {
                // Any failure to open or write the store is logged and reported as false.
                LogManager.Exception(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Kept static for the same reason as systemVerifyCallback: native code holds only the
        /// function pointer.
        /// </summary>
        private static Delegate_getSelfCertificatePathAndKeyPWD getSelfCertPathCallback = new Delegate_getSelfCertificatePathAndKeyPWD(getSelfCertificatePathAndKeyPWD);
        /// <summary>
        /// get the client cert file path and password. they are used for mutual tls.
        /// </summary>
        /// <param name="pPath">client cert file path</param>
        /// <param name="pPwd">client cert's password</param>
        /// <returns>1 for success, 0 for failed</returns>
        public static int getSelfCertificatePathAndKeyPWD(StringBuilder pPath, StringBuilder pPwd)
        {
            LogManager.Debug("getSelfCertificatePathAndKeyPWD [Enter]");
            // Both files are looked for in the user's app-data folder, and the callback succeeds
            // only when Client.p12 and Client.pwd both exist.
            string clientCert = "Client.p12";
            string certPwdFile = "Client.pwd";
            string clientCertPath = SpecialFolderExtention.GetUserAppDataPath(App.Current) + "\\" + clientCert;
            string certPwdPath = SpecialFolderExtention.GetUserAppDataPath(App.Current) + "\\" + certPwdFile;
            try
            {
                if (!File.Exists(clientCertPath) || !File.Exists(certPwdPath))
                {
                    LogManager.Info("Cert file or password file not found!");
                    return 0;
                }

                // get the cert file path.
                pPath.Clear();
                // The StringBuilders are the caller's buffers; clearing them first keeps earlier
                // content from prefixing the result.
                pPath.Append(clientCertPath);

                // get the cert password.
                StreamReader sReader = new StreamReader(certPwdPath);
                using (sReader)
                {
                    string encryptedPwd = sReader.ReadToEnd();
                    pPwd.Clear();
                    // The whole content of the password file goes through Base64Encoder.Decode,
                    // and the result is handed back as the key password.
                    pPwd.Append(Base64Encoder.Decode(encryptedPwd));
                }
                LogManager.Debug("client cert file and pwd file found");
            }
            catch (Exception e)
            {

                // Any exception yields 0, the same as missing files, even though pPath may already
                // hold the certificate path.
                LogManager.Error("Get client cert file and pwd file failed");
                LogManager.Exception(e);
                LogManager.Debug("getSelfCertificatePathAndKeyPWD [Exit]");
                return 0;
            }

            LogManager.Debug("getSelfCertificatePathAndKeyPWD [Exit]");
            return 1;
        }

        /// <summary>
        /// StdCall must match how the DLL declares these registration functions.
        /// </summary>
        [DllImport("CallControl.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void RegisterSystemVerifyCallback(IntPtr callback);

        [DllImport("CallControl.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void RegisterGetSelfCallback(IntPtr callback);

        /// <summary>
        /// register callbacks for mutual tls
        /// </summary>
        public static void RegisterMutualTLSCallbacks()
        {
            // register the system verify callback
            IntPtr systemVerify = Marshal.GetFunctionPointerForDelegate(systemVerifyCallback);
            // The pointers come from the static delegate fields, not temporaries, so they stay
            // valid after this method returns.
            RegisterSystemVerifyCallback(systemVerify);

            // register the getSelfcertpath callback
            IntPtr getSelfCertPath = Marshal.GetFunctionPointerForDelegate(getSelfCertPathCallback);
            RegisterGetSelfCallback(getSelfCertPath);
        }
    }
}
