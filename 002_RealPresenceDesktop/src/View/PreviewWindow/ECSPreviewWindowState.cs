namespace RealPresenceDesktop.View.PreviewWindow
{
    /// <summary>
    /// Normal is the default, so a new preview window starts in its normal state.
    /// </summary>
    public enum ECSPreviewWindowState
    {
        /// <summary>
        /// 窗口的正常状态
        /// </summary>
        Normal,

        /// <summary>
        /// 窗口的全屏状态
        /// </summary>
        Maximized,

        /// <summary>
        /// 窗口的最小状态
        /// </summary>
        Minimized
    }
}
