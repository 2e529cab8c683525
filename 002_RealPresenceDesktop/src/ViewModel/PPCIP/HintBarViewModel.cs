using System;
using System.Windows;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// The text of the pairing hint bar; the bar itself fades in and out.
    /// </summary>
    public class HintBarViewModel : ViewModelBase
    {
        private UIElement _element = null;
        private string _hintText = string.Empty;

        public HintBarViewModel(UIElement element)
        {
            _element = element;
        }

        public string HintText
        {
            get { return _hintText; }
            set
            {
                if (_hintText != value)
                {
                    _hintText = value;
                    OnPropertyChanged("HintText");
                }
            }
        }
    }
}
