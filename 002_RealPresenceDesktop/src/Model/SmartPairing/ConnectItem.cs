/*
 * Holds what is needed to connect to a room device: a username, an IP and two passwords. The
 * three-argument constructor sets both passwords to the same value, and their own properties can
 * set them apart later.
 */
namespace RealPresenceDesktop.Model.SmartPairing
{
    class ConnectItem
    {
        private string _username = null;
        private string _ppcipPassword = null;
        private string _roomcontrolPassword = null;
        private string _ip = null;

        /// <summary>
        /// One password fills both the PPCIP and room control slots. Set PPCIPPassword or
        /// RoomControlPassword afterwards if they must differ.
        /// </summary>
        public ConnectItem(string username, string password, string ip)
        {
            _username = username;
            _ppcipPassword = password;
            _roomcontrolPassword = password;
            _ip = ip;
        }

        /// <summary>
        /// Goes through Clear, so an item built this way starts with empty strings instead of the
        /// nulls the field initializers give.
        /// </summary>
        public ConnectItem()
        {
            Clear();
        }

        /// <summary>
        /// Sets all four fields to empty strings, the same state the parameterless constructor
        /// leaves.
        /// </summary>
        public void Clear()
        {
            _username = "";
            _ppcipPassword = "";
            _roomcontrolPassword = "";
            _ip = "";
        }

        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                if (_username != value)
                {
                    _username = value;
                }
            }
        }

        public string PPCIPPassword
        {
            get
            {
                return _ppcipPassword;
            }

            set
            {
                if (_ppcipPassword != value)
                {
                    _ppcipPassword = value;
                }
            }
        }

        public string RoomControlPassword
        {
            get
            {
                return _roomcontrolPassword;
            }

            set
            {
                if (_roomcontrolPassword != value)
                {
                    _roomcontrolPassword = value;
                }
            }
        }

        public string IP
        {
            get
            {
                return _ip;
            }

            set
            {
                if (_ip != value)
                {
                    _ip = value;
                }
            }
        }
    }
}
