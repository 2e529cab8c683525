/*
 * Plain mutable holder for a microphone boost range, step size and current value.
 */
namespace RealPresenceDesktop.Model.MediaControl
{
    public class MicBoostInfo
    {
        public int Min { get; set; }

        public int Max { get; set; }

        public int Step { get; set; }

        public int CurrentValue { get; set; }
    }
}
