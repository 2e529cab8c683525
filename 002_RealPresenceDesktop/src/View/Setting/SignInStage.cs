/*
 * Lists sign-in stages in order: DetailState at zero, then EmailStage and ServerStatge.
 */
namespace RealPresenceDesktop.View.Setting
{
    public enum SignInStage
    {
        DetailState = 0,
        EmailStage,
        ServerStatge
    }
}
