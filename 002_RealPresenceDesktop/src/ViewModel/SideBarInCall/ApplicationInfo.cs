using System;

namespace RealPresenceDesktop.ViewModel.SideBarInCall
{
    /// <summary>
    /// A window that can be shared as content: its handle, its title and whether it is chosen for
    /// sending.
    /// </summary>
    public class ApplicationInfo : ViewModelBase
    {
        private int _hwnd;
        private string _appName = string.Empty;
        private bool _isSend;

        public ApplicationInfo(int hwnd, string appName)
        {
            _hwnd = hwnd;
            _appName = appName ?? string.Empty;
        }

        /// <summary>
        /// The window handle as a number.
        /// </summary>
        public int HWND
        {
            get { return _hwnd; }
        }

        public string AppName
        {
            get { return _appName; }
            set
            {
                if (_appName != value)
                {
                    _appName = value;
                    OnPropertyChanged("AppName");
                }
            }
        }

        public bool IsSend
        {
            get { return _isSend; }
            set
            {
                if (_isSend != value)
                {
                    _isSend = value;
                    OnPropertyChanged("IsSend");
                }
            }
        }
    }
}
