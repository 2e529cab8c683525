/*
 * Lists recording states: Idle at zero, then Recording and Stopped. The enum is internal to the
 * assembly.
 */
namespace RealPresenceDesktop.ViewModel
{
    enum WaveInStatus
    {
        Idle,
        Recording,
        Stopped
    }

}
