/*
 * Carries audio sample data to event handlers: either a minimum and maximum sample pair, or an
 * array of NAudio complex values holding an FFT result.
 */
using System;
using System.Diagnostics;
using NAudio.Dsp;

namespace RealPresenceDesktop.ViewModel
{
    public class MaxSampleEventArgs : EventArgs
    {
        [DebuggerStepThrough]
        public MaxSampleEventArgs(float minValue, float maxValue)
        {
            // The parameter order is min then max, the reverse of the property order below.
            this.MaxSample = maxValue;
            this.MinSample = minValue;
        }
        public float MaxSample { get; private set; }
        public float MinSample { get; private set; }
    }

    public class FftEventArgs : EventArgs
    {
        [DebuggerStepThrough]
        public FftEventArgs(Complex[] result)
        {
            // The array reference is stored as given and not copied, so the code that raises the
            // event and its handlers share one array.
            this.Result = result;
        }
        public Complex[] Result { get; private set; }
    }
}
