using System.Windows;

namespace RealPresenceDesktop.ViewModel.ServerConnectionInformation
{
    /// <summary>
    /// One row of the server connection panel: the row's title, its status image (0 connected,
    /// 1 problem, 2 disabled or unregistered), the status text and an optional detail shown in
    /// the row's tip.
    /// </summary>
    public class ServerConnectionInformationListItem : ViewModelBase
    {
        private string _title;
        private int _indicatorImageIndex;
        private string _body;
        private string _description;
        private Visibility _visibility = Visibility.Visible;

        public ServerConnectionInformationListItem(string title, int indicatorImageIndex, string body, string description)
        {
            _title = title;
            _indicatorImageIndex = indicatorImageIndex;
            _body = body;
            _description = description;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public int IndicatorImageIndex
        {
            get { return _indicatorImageIndex; }
            set
            {
                if (_indicatorImageIndex != value)
                {
                    _indicatorImageIndex = value;
                    OnPropertyChanged("IndicatorImageIndex");
                }
            }
        }

        public string Body
        {
            get { return _body; }
            set
            {
                if (_body != value)
                {
                    _body = value;
                    OnPropertyChanged("Body");
                }
            }
        }

        /// <summary>
        /// The detail of an error; null when there is nothing more to say, which hides the tip
        /// button.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    OnPropertyChanged("HasDescription");
                }
            }
        }

        public bool HasDescription
        {
            get { return !string.IsNullOrEmpty(_description); }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }
    }
}
