/*
 * Downloads an update package on a background worker, starts it, and shows its progress in this
 * window. When the window has loaded it builds an RPDUpdater, either from a given uri or from the
 * app version and the configured description file, hooks its PercentChanged event and starts the
 * worker. The worker downloads with a client certificate read from the user app-data folder and
 * runs the new package if the download succeeds. The completion handler closes the window on
 * success, or resets the progress and shows a failure text. Closing or cancelling first asks the
 * updater to stop, and only then cancels the worker.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Configuration;
using RealPresenceDesktop.UpdateModule;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public delegate void WorkerDelegate();
        private BackgroundWorker backgroundWorker;
        private RPDUpdater updaterHelper;
        /// <summary>
        /// An empty string means no uri was given, so Loaded builds the updater from the app
        /// version and the description file named in the settings.
        /// </summary>
        string _uri = "";
        public UpdateWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(UpdateWindow_Loaded);
            InitializeBackgroundwork();
        }

        /// <summary>
        /// Chains to the default constructor, so the components, the Loaded hookup and the worker
        /// are set up before the uri is stored, and all of that happens before Loaded fires.
        /// </summary>
        public UpdateWindow(string uri) :this()
        {
            _uri = uri;
        }

        void UpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_uri != "")
                updaterHelper = new RPDUpdater(_uri);
            else
            {
                string desFilename = ConfigurationManager.AppSettings["DescriptionFile"];
                updaterHelper = new RPDUpdater(App.AppVersion, desFilename);
            }

            updaterHelper.PercentChanged += this.updateProgressBar_ValueChanged;
            // The worker starts only after PercentChanged is hooked, so the first progress reports
            // reach the UI.
            backgroundWorker.RunWorkerAsync();
            txtDownloadPath.Text = updaterHelper.GetDownloadPath();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // IsBusy can only be true after Loaded has created updaterHelper. The worker is
            // cancelled only when the updater reports that it stopped the download.
            if (backgroundWorker.IsBusy)
            {
                if (updaterHelper.CancelDownload())
                    backgroundWorker.CancelAsync();
            }
            base.OnClosing(e);
        }

        private void InitializeBackgroundwork()
        {
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork +=
                new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Returns null if client.pwd is missing, or if reading it or loading client.p12 throws
        /// (the message is logged). DownloadPackage receives that null unchanged.
        /// </summary>
        private X509Certificate2 GetCertificate()
        {
			X509Certificate2 certificate = null;
			string certPass = "";

			FileStream fs = null;
			StreamReader sr = null;

            string appDataPath = String.Format("{0}{1}", Application.Current.GetUserAppDataPath(), Path.DirectorySeparatorChar);

			try
			{
				// retrieve the certificate password (this is not the actual certificate password)
				string passFile = appDataPath + "client.pwd";

				if (File.Exists(passFile))
				{
					fs = new FileStream(passFile,
						 FileMode.Open);
					sr = new StreamReader(fs);
					// Only the first line of the file is used as the value passed to
					// Base64Encoder.Decode.
					certPass = sr.ReadLine();
				}
				else
				{
					return certificate;
				}

				// instantiate certificate
				certificate = new X509Certificate2(appDataPath + "client.p12", Utilities.Base64Encoder.Decode(certPass));            
			}
			catch(Exception ex)
			{
				LogManager.Debug(ex.Message);
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
					sr.Dispose();
				}
				if (fs != null)
				{
					fs.Close();
					fs.Dispose();
				}
				sr = null;
				fs = null;
			}

			return certificate;
        }

        /// <summary>
        /// Runs on a worker thread. Result is true only when the download succeeded and
        /// ExecNewPackage has been called; the completion handler reads it.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LogManager.Debug("start to download new package");
            // Do not access the form's BackgroundWorker reference directly. 
            // Instead, use the reference provided by the sender parameter.
            if (updaterHelper.DownloadPackage(GetCertificate()))
            {
                LogManager.Debug("finished downloading new package");
                updaterHelper.ExecNewPackage();
                e.Result = true;
            }
            else
                e.Result = false;
        }

        // This event handler deals with the results of the background operation.
        void backgroundWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // True closes the window. False zeroes the label and the bar and shows the localized
            // RPD_UPDATE_UPDATEFAILED text.
            if ((bool)e.Result)
                Close();
            else
            {
                LogManager.Debug("update work is abort by some reason");
                percentageLabel.Content = string.Format("{0:0%}", 0);
                updateProgressBar.Value = 0;
                errorLabel.Content = this.FindResource("RPD_UPDATE_UPDATEFAILED").ToString();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (!backgroundWorker.IsBusy)
                Close();
            else
            {
                // The window closes either way. The worker gets a cancel request only if the
                // updater accepted the cancellation.
                if(updaterHelper.CancelDownload())
                    backgroundWorker.CancelAsync();
                Close();
            }
        }

        /// <summary>
        /// PercentChanged is raised off the UI thread, so the work is marshalled with
        /// Dispatcher.Invoke, which blocks the caller until the UI has been updated.
        /// </summary>
        private void updateProgressBar_ValueChanged(int percent)
        {
            //can not update UI on unkown thread.
            this.Dispatcher.Invoke(new WorkerDelegate(delegate
            {
                // After cancellation has been requested, late progress reports are dropped, so the
                // UI is no longer touched.
                if (backgroundWorker.CancellationPending)
                    return;
            
                // Example: percent 45 becomes 0.45, which the "0%" format shows as "45%", while
                // the bar gets the raw 45.
                double percentage = (double)percent / 100;
                percentageLabel.Content = string.Format("{0:0%}", percentage);
                updateProgressBar.Value = percent;
                
              

            }));                
        }

        
    }
}
