using System.Windows.Controls;
using RealPresenceDesktop.ViewModel;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Microphone level bar of the in-call toolbar; the toolbar starts and stops its view model.
    /// </summary>
    public partial class MicVolumeMeter : UserControl
    {
        private readonly MicVolumeMeterViewModel _viewModel = new MicVolumeMeterViewModel();

        public MicVolumeMeter()
        {
            InitializeComponent();
            this.DataContext = _viewModel;
            this.Unloaded += (s, e) => _viewModel.Stop();
        }

        public MicVolumeMeterViewModel ViewModel
        {
            get { return _viewModel; }
        }
    }
}
