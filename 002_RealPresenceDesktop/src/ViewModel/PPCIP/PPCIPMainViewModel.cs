using System;
using System.Windows;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// The room-pairing tab: the pairing panel shown in it (null for the choice between content
    /// sharing and room control) and the tab's title.
    /// </summary>
    public class PPCIPMainViewModel : ViewModelBase
    {
        private UIElement _element = null;
        private UIElement _currentPanel = null;
        private string _mainPanelTitle = StringUtils.GetString("RPD_PPCIP_PANELTITLE");

        public PPCIPMainViewModel(UIElement element)
        {
            _element = element;
        }

        public UIElement CurrentPanel
        {
            get { return _currentPanel; }
            set
            {
                if (_currentPanel != value)
                {
                    _currentPanel = value;
                    OnPropertyChanged("CurrentPanel");
                }
            }
        }

        public string MainPanelTitle
        {
            get { return _mainPanelTitle; }
            set
            {
                if (_mainPanelTitle != value)
                {
                    _mainPanelTitle = value;
                    OnPropertyChanged("MainPanelTitle");
                }
            }
        }
    }
}
