namespace RealPresenceDesktop.View.PreviewWindow
{
    /// <summary>
    /// ECS视频的状态
    /// </summary>
    public enum ECSVideoState
    {
        /// <summary>
        /// 显示在WPF窗口中
        /// </summary>
        WPFWindow,

        /// <summary>
        /// 显示在独立的预览窗口
        /// </summary>
        PreviewWindow
    }
}
