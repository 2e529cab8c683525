namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// 所选中的按钮类型
    /// </summary>
    public enum CurrentSelectedButton
    {
        /// <summary>
        /// 添加呼叫
        /// </summary>
        AddCallButton = 0, 

        /// <summary>
        /// 呼叫内容
        /// </summary>
        ContentButton,

        /// <summary>
        /// 小键盘
        /// </summary>
        DTMFButton,

        /// <summary>
        /// 静音
        /// </summary>
        MuteButton,

        /// <summary>
        /// 音量
        /// </summary>
        VolumeButton
    }
}
