/*
 * Polls microphone level, volume and boost from the media controller on a background thread and
 * publishes each reading as a MicSettingsChanged event. StartDBFSMonitor launches the loop and
 * StopDBFSMonitor requests cancellation. The worker hands every snapshot through ReportProgress to
 * the progress handler, which raises the event.
 */
using System;
using System.ComponentModel;
using System.Threading;
using RealPresenceDesktop.Model.MediaControl;

namespace RealPresenceDesktop.Model.MusicMode
{
    internal class MusicModeManager : IMusicModeManager
    {
        public event EventHandler<MicSettingsChangedEventArgs> MicSettingsChanged;

        private BackgroundWorker backWorker;

        public MusicModeManager()
        {
            backWorker = new BackgroundWorker();
            // Progress reporting carries the snapshots, and cancellation lets StopDBFSMonitor end
            // the loop; without either flag, ReportProgress or CancelAsync throws
            // InvalidOperationException.
            backWorker.WorkerReportsProgress = true;
            backWorker.WorkerSupportsCancellation = true;
            backWorker.DoWork += new DoWorkEventHandler(backWorker_DoWork);
            backWorker.ProgressChanged += new ProgressChangedEventHandler(backWorker_ProgressChanged);
        }

        /// <summary>
        /// BackgroundWorker raises ProgressChanged through the synchronization context captured
        /// when RunWorkerAsync was called, so starting the monitor from the UI thread runs handlers
        /// there.
        /// </summary>
        void backWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (MicSettingsChanged != null)
                MicSettingsChanged(this, new MicSettingsChangedEventArgs((MicSettings)e.UserState));
        }

        void backWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // Cancellation is checked once per pass, so stopping takes effect after at most
                // one 40 ms sleep plus the three reads.
                if (backWorker.CancellationPending)
                {
                    return;
                }
                MicSettings settings = new MicSettings();
                settings.DBFS = MediaController.Instance().GetMicDBFSFromMP();
                settings.Volume = MediaController.Instance().GetAudioMeterMicVol();
                settings.BoostValue = MediaController.Instance().GetMicBoostFromMP().CurrentValue;
                backWorker.ReportProgress(0, settings);
                // Gives about 25 readings per second.
                Thread.Sleep(40);
            }
        }

        public void StartDBFSMonitor()
        {
            // RunWorkerAsync throws while the worker is busy, hence this guard. IsBusy stays true
            // until the loop notices cancellation, so calling Start right after Stop does nothing.
            if (!backWorker.IsBusy)
            {
                backWorker.RunWorkerAsync();
            }
        }

        public void StopDBFSMonitor()
        {
            if (backWorker.IsBusy)
            {
                backWorker.CancelAsync();
            }
        }
    }
}
