/*
 * Lists channel quality levels, each in a plain and an encrypted variant, with GOOD first.
 */
namespace RealPresenceDesktop.ViewModel
{
    public enum EChannelStat
    {
        GOOD,
        GOOD_ENCRYPT,
        COMMON,
        COMMON_ENCRYPT,
        WORSE,
        WORSE_ENCRYPT
    }
}
