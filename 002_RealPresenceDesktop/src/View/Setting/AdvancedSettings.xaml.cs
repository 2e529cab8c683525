/*
 * Advanced settings view whose data context is the closed caption settings view model from
 * AdvanceSettingsViewModel.GetCloseCaptionSettingsViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// AdvancedSettings.xaml 的交互逻辑
    /// </summary>
    /// <remarks>高级设置界面</remarks>
    public partial class AdvancedSettings : UserControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public AdvancedSettings()
        {
            InitializeComponent();
            //控制使用遥控字幕设置
            this.DataContext = AdvanceSettingsViewModel.GetCloseCaptionSettingsViewModel();
        }
    }
}
