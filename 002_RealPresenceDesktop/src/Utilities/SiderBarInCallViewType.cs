/*
 * Lists the views the in-call sidebar can show, with UnKnown at zero as the default.
 */
namespace RealPresenceDesktop.Utilities
{
    public enum SiderBarInCallViewType
    {
        UnKnown = 0,
        SendDTMFView,
        SendFECCView,
        ShareAppsView,
        SettingInCallView,
        ChatView,
        ChatInputView,
        ChatSelectView,
        MusicView,
        RpwsWebView,
        IEPromtView
    }
}
