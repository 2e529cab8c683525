using System;
using System.Windows;

namespace RealPresenceDesktop.ViewModel.Statusbar
{
    /// <summary>
    /// State of the status bar: the call status it follows, the user's number, the connection
    /// spinner and the images of its two buttons.
    /// </summary>
    public class StatusbarViewModel : CallSessionViewModelBase
    {
        private string _myNumber = string.Empty;
        private Visibility _activityIndicatorVisibility = Visibility.Collapsed;
        private int _leftButtonImageIndex = (int)StatusbarButtonImage.Normal;
        private int _rightButtonImageIndex = (int)StatusbarButtonImage.Normal;

        /// <summary>
        /// Follows the call sessions from creation on, so CallStatus tracks the current call.
        /// </summary>
        public StatusbarViewModel()
        {
            registerEvents();
        }

        public string MyNumber
        {
            get { return _myNumber; }
            set
            {
                if (_myNumber != value)
                {
                    _myNumber = value;
                    OnPropertyChanged("MyNumber");
                }
            }
        }

        public Visibility ActivityIndicatorVisibility
        {
            get { return _activityIndicatorVisibility; }
            set
            {
                if (_activityIndicatorVisibility != value)
                {
                    _activityIndicatorVisibility = value;
                    OnPropertyChanged("ActivityIndicatorVisibility");
                }
            }
        }

        /// <summary>
        /// See StatusbarButtonImage.
        /// </summary>
        public int LeftButtonImageIndex
        {
            get { return _leftButtonImageIndex; }
            set
            {
                if (_leftButtonImageIndex != value)
                {
                    _leftButtonImageIndex = value;
                    OnPropertyChanged("LeftButtonImageIndex");
                }
            }
        }

        public int RightButtonImageIndex
        {
            get { return _rightButtonImageIndex; }
            set
            {
                if (_rightButtonImageIndex != value)
                {
                    _rightButtonImageIndex = value;
                    OnPropertyChanged("RightButtonImageIndex");
                }
            }
        }
    }
}
