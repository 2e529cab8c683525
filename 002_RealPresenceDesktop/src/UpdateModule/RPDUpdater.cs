using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.UpdateModule
{
    /// <summary>
    /// Downloads a new client package to the temporary folder, reporting the progress in percent,
    /// and starts its installer. The package is given by its address, or found in an update
    /// description (an XML file or address with a Version and a Url element) when that version is
    /// newer than the running one.
    /// </summary>
    public class RPDUpdater
    {
        public delegate void PercentChangedHandler(int percent);

        /// <summary>
        /// Raised on the downloading thread.
        /// </summary>
        public event PercentChangedHandler PercentChanged;

        private const string DEFAULT_PACKAGE_NAME = "RealPresenceDesktopSetup.exe";

        private string _packageUri = string.Empty;
        private string _downloadPath;
        private volatile bool _cancelRequested = false;
        private volatile bool _downloading = false;

        public RPDUpdater(string uri)
        {
            SetPackage(uri);
        }

        public RPDUpdater(string currentVersion, string descriptionFile)
        {
            try
            {
                XDocument description = XDocument.Load(descriptionFile);
                XElement versionElement = description.Descendants("Version").FirstOrDefault();
                XElement urlElement = description.Descendants("Url").FirstOrDefault();
                if (versionElement != null && urlElement != null
                    && new Version(versionElement.Value.Trim()).CompareTo(new Version(currentVersion)) > 0)
                {
                    SetPackage(urlElement.Value.Trim());
                    return;
                }
                LogManager.Info("RPDUpdater::no newer version in {0}", descriptionFile);
            }
            catch (Exception e)
            {
                LogManager.Error("RPDUpdater::cannot read the update description {0}: {1}", descriptionFile, e.Message);
            }
            SetPackage(string.Empty);
        }

        private void SetPackage(string uri)
        {
            _packageUri = uri ?? string.Empty;
            string fileName = DEFAULT_PACKAGE_NAME;
            Uri parsed;
            if (Uri.TryCreate(_packageUri, UriKind.Absolute, out parsed))
            {
                string name = Path.GetFileName(parsed.LocalPath);
                if (!string.IsNullOrEmpty(name))
                {
                    fileName = name;
                }
            }
            _downloadPath = Path.Combine(Path.GetTempPath(), fileName);
        }

        public string GetDownloadPath()
        {
            return _downloadPath;
        }

        /// <summary>
        /// Asks a running download to stop; the partly downloaded file is removed. False when no
        /// download is running (none started, or it has already ended).
        /// </summary>
        public bool CancelDownload()
        {
            _cancelRequested = true;
            return _downloading;
        }

        /// <summary>
        /// Downloads the package, with the client certificate when one is given. False when there
        /// is no package, on error or when cancelled.
        /// </summary>
        public bool DownloadPackage(X509Certificate2 clientCertificate)
        {
            if (string.IsNullOrEmpty(_packageUri))
            {
                return false;
            }

            _cancelRequested = false;
            _downloading = true;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_packageUri);
                if (clientCertificate != null)
                {
                    request.ClientCertificates.Add(clientCertificate);
                }

                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(_downloadPath, FileMode.Create, FileAccess.Write))
                {
                    long total = response.ContentLength;
                    long received = 0;
                    int lastPercent = -1;
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (_cancelRequested)
                        {
                            break;
                        }
                        output.Write(buffer, 0, read);
                        received += read;
                        if (total > 0)
                        {
                            int percent = (int)(received * 100 / total);
                            if (percent != lastPercent && PercentChanged != null)
                            {
                                lastPercent = percent;
                                PercentChanged(percent);
                            }
                        }
                    }
                }

                if (_cancelRequested)
                {
                    LogManager.Info("RPDUpdater::download cancelled");
                    File.Delete(_downloadPath);
                    return false;
                }
                if (PercentChanged != null)
                {
                    PercentChanged(100);
                }
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error("RPDUpdater::download of {0} failed: {1}", _packageUri, e.Message);
                return false;
            }
            finally
            {
                _downloading = false;
            }
        }

        /// <summary>
        /// Starts the installer of the downloaded package.
        /// </summary>
        public void ExecNewPackage()
        {
            if (string.Equals(Path.GetExtension(_downloadPath), ".msi", StringComparison.OrdinalIgnoreCase))
            {
                Process.Start("msiexec.exe", string.Format("/i \"{0}\"", _downloadPath));
            }
            else
            {
                Process.Start(_downloadPath);
            }
        }
    }
}
