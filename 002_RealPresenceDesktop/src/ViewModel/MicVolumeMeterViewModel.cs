/*
 * Drives a live microphone level meter. Start opens a recording device as 8 kHz, 16-bit mono in
 * 100 ms buffers. Each buffer's callback finds the largest sample magnitude and sets Level on the
 * UI thread. Stop closes the device and drops Level to 0. _status keeps Start and Stop from acting
 * twice, and a device that fails to open leaves the meter not recording.
 */
using System;
using NAudio.Wave;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// Level of the microphone for the in-call meter: records the default input while started and
    /// publishes the loudest sample of each buffer as Level, 0 to 100.
    /// </summary>
    public class MicVolumeMeterViewModel : ViewModelBase
    {
        private WaveInEvent _waveIn;
        /// <summary>
        /// Only Recording matters to Start and Stop. A failed Start leaves this at Idle or Stopped,
        /// so Stop does nothing and a later Start tries again.
        /// </summary>
        private WaveInStatus _status = WaveInStatus.Idle;
        private double _level = 0;

        public double Level
        {
            get { return _level; }
            private set
            {
                // A change is announced only when the value differs, so a run of silent buffers at
                // 0 raises nothing.
                if (_level != value)
                {
                    _level = value;
                    OnPropertyChanged("Level");
                }
            }
        }

        public void Start()
        {
            if (_status == WaveInStatus.Recording)
            {
                return;
            }
            try
            {
                _waveIn = new WaveInEvent();
                // At 8000 Hz, 16 bits and one channel, each 100 ms buffer holds up to 800 samples,
                // or 1600 bytes.
                _waveIn.WaveFormat = new WaveFormat(8000, 16, 1);
                _waveIn.BufferMilliseconds = 100;
                _waveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                _waveIn.StartRecording();
                _status = WaveInStatus.Recording;
            }
            catch (Exception e)
            {
                // No microphone (or it is in exclusive use): the meter stays at zero.
                LogManager.Exception(e);
                // Releases whatever was created before the failure; _status is not set, so the
                // meter stays off.
                DisposeWaveIn();
            }
        }

        public void Stop()
        {
            if (_status != WaveInStatus.Recording)
            {
                return;
            }
            try
            {
                // A failure to stop is only logged; the device is still disposed and the state
                // reset below.
                _waveIn.StopRecording();
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }
            DisposeWaveIn();
            _status = WaveInStatus.Stopped;
            // Drops the meter to 0 so it does not keep showing the last buffer's level.
            Level = 0;
        }

        private void DisposeWaveIn()
        {
            if (_waveIn != null)
            {
                // A new delegate for the same method and instance compares equal, so this removes
                // the handler added in Start.
                _waveIn.DataAvailable -= new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                _waveIn.Dispose();
                _waveIn = null;
            }
        }

        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            float min = 0;
            float max = 0;
            // Two bytes make one little-endian sample, and index + 1 < BytesRecorded skips a
            // trailing odd byte; min and max start at 0, so an empty buffer gives Level 0.
            for (int index = 0; index + 1 < e.BytesRecorded; index += 2)
            {
                // The cast to short restores the sign, and dividing by 32768 gives -1 up to just
                // under 1: bytes 0x00,0x40 give 16384, or 0.5, and 0x00,0x80 give -32768, or -1.0.
                float sample = (short)(e.Buffer[index] | (e.Buffer[index + 1] << 8)) / 32768f;
                min = Math.Min(min, sample);
                max = Math.Max(max, sample);
            }

            MaxSampleEventArgs args = new MaxSampleEventArgs(min, max);
            // DataAvailable arrives on the recording thread, so Level is set through
            // RunOnUIThread.
            RunOnUIThread(() =>
            {
                // Takes the larger magnitude times 100: a min of -0.3 and a max of 0.5 give 50,
                // and a full negative swing of -1.0 gives 100.
                Level = Math.Max(Math.Abs(args.MinSample), Math.Abs(args.MaxSample)) * 100d;
            });
        }
    }
}
