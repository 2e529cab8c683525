/*
 * In-call sidebar for choosing video input, audio input and audio output devices and for switching
 * closed captions. The constructor installs a new SettingInCallViewModel, and its settings are
 * reloaded each time the control becomes visible. Each device pick passes the clicked item's
 * DataContext to the view model. After an audio input change, the toolbar's mute state decides
 * whether mute is reapplied to the first call session or the mic volume meter is restarted. The
 * closed-caption checkbox saves all its settings on every click.
 */
using System.Windows;
using System.Windows.Controls;

using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ViewModel.SideBarInCall;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.SideBarInCall
{
    /// <summary>
    /// SettingInCall.xaml 的交互逻辑
    /// </summary>
    public partial class SettingInCall : UserControl
    {
        public SettingInCall()
        {
            InitializeComponent();

            this.DataContext = new SettingInCallViewModel();

            this.IsVisibleChanged += SettingInCall_IsVisibleChanged;
            // The checkbox gets its own DataContext, separate from the panel's
            // SettingInCallViewModel.
            ccCheckbox.DataContext = AdvanceSettingsViewModel.GetCloseCaptionSettingsViewModel();
            ccCheckbox.Click += ccCheckbox_Click;
        }

        /// <summary>
        /// If checkbox is clicked, it will save setting
        /// </summary>
        private void ccCheckbox_Click(object sender, RoutedEventArgs e)
        {
            AdvanceSettingsViewModel.GetCloseCaptionSettingsViewModel().SaveAll();
        }

        private void SettingInCall_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Settings reload only when the control becomes visible; hiding does nothing.
            // ViewModel is null only when DataContext is null.
            if ((bool)e.NewValue == true)
            {
                if(ViewModel != null)
                {
                    ViewModel.ReloadSettings();
                }
            }
        }

        void VideoInputComboBoxItemMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                object datact = border.DataContext;
                ViewModel.ChangeVideoInputDevice(datact);
            }
        }

        void AudioInputComboBoxItemMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                object datact = border.DataContext;
                ViewModel.ChangeAudioInputDevice(datact);
                // If the toolbar shows the mic as muted, mute is reapplied on callSessions[0],
                // which requires at least one call session. Otherwise the mic volume meter is
                // stopped and started again.
                TalkingViewToolbar ttoolbar = ViewUtils.WPFWindow().talkingtoolbar;
                if (ttoolbar.ViewModel.IsMicMute == true)
                {
                    ModuleContext.Instance.CallManager.callSessions[0].mediaSession.MuteCall(true);
                }
                else
                {
                    RestartMicVolumeMeter();
                }
            }
        }

        void AudioOutputComboBoxItemMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                object datact = border.DataContext;
                ViewModel.ChangeAudioOutputDevice(datact);
            }
        }

        private void RestartMicVolumeMeter()
        {
            TalkingViewToolbar ttoolbar = ViewUtils.WPFWindow().talkingtoolbar;
            ttoolbar.stopMicVolumeMeter();
            ttoolbar.startMicVolumeMeter();
        }

        public SettingInCallViewModel ViewModel
        {
            // This is a direct cast: a DataContext of another type throws InvalidCastException,
            // while null passes through.
            get { return (SettingInCallViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
