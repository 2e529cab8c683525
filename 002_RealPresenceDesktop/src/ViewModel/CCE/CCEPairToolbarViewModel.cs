/*
 * Exposes whether the side bar's main panel is visible, read from the window on each get, with no
 * change notification raised.
 */
using System.Windows;
using RealPresenceDesktop.Utilities;

using RealPresenceDesktop.Model.CCE;

namespace RealPresenceDesktop.ViewModel.CCE
{
    public class CCEPairToolbarViewModel : ViewModelBase
    {
        public bool IsDialPadPanelVisible
        {
            get { return ViewUtils.WPFWindow().siderBar.MainPanel.Visibility == Visibility.Visible; }
        }

        public CCEPairToolbarViewModel() : base()
        {
            
        }
    }
}
