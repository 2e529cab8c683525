/*
 * Binds the CCE meeting toolbar to the shared CCEMeetingToolbarViewModel instance and forwards
 * each button click to one of its methods. Tooltips are built in code: each gets the same style,
 * and its button's MouseEnter and MouseLeave handlers open and close it, instead of WPF's own
 * tooltip timing. The record and mic tooltips get their text from the view model through
 * converters; volume and hang-up use fixed localized strings. When the toolbar goes from visible
 * to hidden, the view model is told to reset for leaving the meeting.
 */
using System.Windows;
using System.Windows.Data;

namespace RealPresenceDesktop.View.CCE
{
    /// <summary>
    /// The toolbar of a CCE meeting: recording, microphone mute, the room's volume and hang-up,
    /// each with its tooltip. Its view model is the shared CCEMeetingToolbarViewModel.
    /// </summary>
    public partial class CCEMeetingToolbar
    {
        /// <summary>
        /// The same Instance that CCEBackground uses for its volume slider, so state changed here
        /// is shared with it.
        /// </summary>
        private RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel vm;

        /// <summary>
        /// One ToolTip per toolbar control, created with the toolbar. InitializeTooltip sets up the
        /// record, mic, volume and hang-up ones.
        /// </summary>
        System.Windows.Controls.ToolTip tooltipRecord = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipDTMF = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipMicphone = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipVolume = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipHangup = new System.Windows.Controls.ToolTip();
        System.Windows.Controls.ToolTip tooltipMenu = new System.Windows.Controls.ToolTip();

        public CCEMeetingToolbar()
        {
            this.InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            InitializeTooltip();

            vm = RealPresenceDesktop.ViewModel.CCE.CCEMeetingToolbarViewModel.Instance;
            this.DataContext = vm;

            this.IsVisibleChanged += CCEMeetingToolbar_IsVisibleChanged;

            this.recordButton.IsVisibleChanged += recordButton_IsVisibleChanged;
        }

        void recordButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Width 0 once the button is not visible, 64 when it is. A Hidden element otherwise
            // keeps its space, so this stops a hidden record button from leaving a gap.
            if (!(bool)e.NewValue)
            {
                ((FrameworkElement)sender).Width = 0;
            }
            else
            {
                ((FrameworkElement)sender).Width = 64;
            }
        }

        void CCEMeetingToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change from visible to not visible counts. IsVisible also turns false when an
            // ancestor is hidden or collapsed.
            if ((bool)e.OldValue && !(bool)e.NewValue)
            {
                vm.ResetForUnjoining();
            }
        }

        private void InitializeTooltip()
        {
            this.SetToolTipStyle(tooltipRecord);
            // These bindings have no Source, so IsRecording and IsMicMute are read from the
            // tooltip's DataContext. The converters turn each bool into the tooltip text.
            Binding tooltipRecordBinding = new Binding();
            tooltipRecordBinding.Path = new System.Windows.PropertyPath("IsRecording");
            tooltipRecordBinding.Converter = new RealPresenceDesktop.ViewModel.Converter.CCE.CCERecordingStateToStringConverter();
            tooltipRecord.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, tooltipRecordBinding);
            // Placement Top positions the tip above this target.
            tooltipRecord.PlacementTarget = this.recordButton;

            this.SetToolTipStyle(tooltipMicphone);
            Binding tooltipMicphoneBinding = new Binding();
            tooltipMicphoneBinding.Path = new System.Windows.PropertyPath("IsMicMute");
            tooltipMicphoneBinding.Converter = new RealPresenceDesktop.ViewModel.Converter.CCE.CCEMicMuteToStringConverter();
            tooltipMicphone.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, tooltipMicphoneBinding);
            tooltipMicphone.PlacementTarget = this.micButton;

            this.SetToolTipStyle(tooltipVolume);
            // Fixed localized text, looked up once here.
            tooltipVolume.Content = RealPresenceDesktop.Utilities.StringUtils.GetString("RPD_CCE_TOOLBAR_VOLUME");
            tooltipVolume.PlacementTarget = this.volumeSliderGrid;

            this.SetToolTipStyle(tooltipHangup);
            tooltipHangup.Content = RealPresenceDesktop.Utilities.StringUtils.GetString("RPD_CCE_HANGUP");
            tooltipHangup.PlacementTarget = this.hangupButton;
        }

        private void SetToolTipStyle(System.Windows.Controls.ToolTip tip)
        {
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            // The as cast yields null when ToolTipStyle is not a Style, which leaves the default
            // style.
            tip.Style = this.FindResource("ToolTipStyle") as System.Windows.Style;
            tip.FontSize = 12;
            tip.HasDropShadow = true;
            tip.IsOpen = false;
            // StaysOpen keeps an open tip from closing on a click elsewhere, so the Leave handlers
            // below are what close it.
            tip.StaysOpen = true;
        }

        private void RecordButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipRecord.IsOpen = true;
        }

        private void RecordButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipRecord.IsOpen = false;
        }

        private void DTMFButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipDTMF.IsOpen = true;
        }

        private void DTMFButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipDTMF.IsOpen = false;
        }

        private void MicButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipMicphone.IsOpen = true;
        }

        private void MicButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipMicphone.IsOpen = false;
        }

        private void VolumeButtonButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipVolume.IsOpen = true;
        }

        private void VolumeButtonButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipVolume.IsOpen = false;
        }

        private void HangupButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipHangup.IsOpen = true;
        }

        private void HangupButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipHangup.IsOpen = false;
        }

        private void DetailMenu_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipMenu.IsOpen = true;
        }

        private void DetailMenu_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipMenu.IsOpen = false;
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicks only forward to the shared view model. Recording and mute state live there
            // and reach the tooltips through the bindings above.
            vm.ToggleRecording();
        }

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ToggleMuteMicphone();
        }

        private void VolumeButtonButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ToggleVolume();
        }

        private void HangupButton_Click(object sender, RoutedEventArgs e)
        {
            vm.HangUp();
        }

        private void volumeBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The volume is applied once, at drag end, as in CCEBackground.
            vm.SetVolume();
        }
    }
}
