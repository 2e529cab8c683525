/*
 * Music mode settings view that forwards to the MusicVM of the MusicModePanelViewModel in its
 * DataContext. It starts DBFS monitoring while the view is visible and stops it when the view is
 * hidden. The noise floor button asks MusicVM to calibrate the noise floor.
 */
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// MusicModePanel.xaml 的交互逻辑
    /// </summary>
    public partial class MusicModePanel : UserControl
    {
        public MusicModePanel()
        {
            InitializeComponent();
            Initialize();
        }

        #region "Init"

        private void Initialize()
        {
            Loaded += new RoutedEventHandler(MusicModePanel_Loaded);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(MusicModePanel_IsVisibleChanged);
        }

        void MusicModePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MusicModePanelViewModel vm = DataContext as MusicModePanelViewModel;
            // NewValue is the new IsVisible value, so monitoring follows actual visibility,
            // including a change in a parent's visibility.
            if ((bool)e.NewValue) //如果item可见则开始监听DBFS值，否則停止监听
            {
                vm.MusicVM.StartDBFS();
            }
            else
            {
                vm.MusicVM.StopDBFS();
            }
        }

        void MusicModePanel_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// 背景噪音校准点击事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void noiseFloor_Click(object sender, RoutedEventArgs e)
        {
            // Reads the view model at click time, so it uses whatever DataContext is current.
            MusicModePanelViewModel vm = DataContext as MusicModePanelViewModel;
            vm.MusicVM.CalibrateNoiseFloor();
        }
    }
}
