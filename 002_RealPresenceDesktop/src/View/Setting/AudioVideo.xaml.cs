/*
 * Code-behind for the audio and video settings view, which relies on an AVPanelViewModel supplied
 * as its DataContext. Each time the control's visibility changes, it takes that view model,
 * listens for its property changes and sets IsContentInOtherScreenVisible to Hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;

namespace RealPresenceDesktop.View.Setting {
    /// <summary>
    /// Interaction logic for AudioVideo
    /// </summary>
    public partial class AudioVideo : UserControl {

        private AVPanelViewModel vm = null;

        public AudioVideo() {
            InitializeComponent();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PreferencePanel_IsVisibleChanged);
        }

        private void PreferencePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // The cast yields null unless DataContext is an AVPanelViewModel, which must be in
            // place before the first visibility change. The handler runs on hiding as well as
            // showing, so the flag is reset both times.
            vm = this.DataContext as AVPanelViewModel;
            vm.PropertyChanged += Vm_PropertyChanged;
            vm.IsContentInOtherScreenVisible = System.Windows.Visibility.Hidden;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "AudioInput") {
            }
            if (e.PropertyName == "AudioOutput") {
            }
        }

        private void audioInputDevices_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        private void audioInputDevices_SourceUpdated(object sender, DataTransferEventArgs e) {
        }

        private void audioInputDevices_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }
    }
}
