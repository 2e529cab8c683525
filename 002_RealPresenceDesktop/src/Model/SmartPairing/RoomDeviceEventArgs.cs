/*
 * Defines the event arguments raised for a room device in a given pairing mode. One kind reports a
 * changed device setting and the other a content request.
 */
using System;

namespace RealPresenceDesktop.Model.SmartPairing
{
    /// <summary>
    /// Carries one changed setting of a room device in three value slots: a bool, an int and a
    /// string. Nothing here ties a Type to a slot, so the sender and the handler must agree on
    /// which slot holds the value. A slot that is not set keeps its default of false, 0 or an empty
    /// string, never null.
    /// </summary>
    public class RoomDeviceInfoChangedEventArgs : EventArgs
    {
        private SmartPairingMode _smartPairingMode = SmartPairingMode.None;
        private RoomDeviceInfoType _type = RoomDeviceInfoType.AutoAnswer;
        private bool _boolValue = false;
        private int _intValue = 0;
        private string _stringValue = "";

        public SmartPairingMode SmartPairingMode
        {
            get
            {
                return _smartPairingMode;
            }

            set
            {
                if (_smartPairingMode != value)
                {
                    _smartPairingMode = value;
                }
            }
        }

        public RoomDeviceInfoType Type
        {
            get
            {
                return _type;
            }

            set
            {
                if (_type != value)
                {
                    _type = value;
                }
            }
        }

        public bool BoolValue
        {
            get
            {
                return _boolValue;
            }

            set
            {
                if (_boolValue != value)
                {
                    _boolValue = value;
                }
            }
        }

        public int IntValue
        {
            get
            {
                return _intValue;
            }

            set
            {
                if (_intValue != value)
                {
                    _intValue = value;
                }
            }
        }

        public string StringValue
        {
            get
            {
                return _stringValue;
            }

            set
            {
                if (_stringValue != value)
                {
                    _stringValue = value;
                }
            }
        }
    }

    /// <summary>
    /// Carries a content request: the pairing mode, the kind of request (Disconnect by default) and
    /// the ContentItem it concerns, which stays null unless set.
    /// </summary>
    public class RoomDeviceContentRequestChangedEventArgs : EventArgs
    {
        private SmartPairingMode _smartPairingMode = SmartPairingMode.None;
        private RoomDeviceContentRequestType _requestType = RoomDeviceContentRequestType.Disconnect;
        private ContentItem _contentItem = null;

        public SmartPairingMode SmartPairingMode
        {
            get
            {
                return _smartPairingMode;
            }

            set
            {
                if (_smartPairingMode != value)
                {
                    _smartPairingMode = value;
                }
            }
        }

        public RoomDeviceContentRequestType RequestType
        {
            get
            {
                return _requestType;
            }

            set
            {
                if (_requestType != value)
                {
                    _requestType = value;
                }
            }
        }

        public ContentItem ContentItem
        {
            get
            {
                return _contentItem;
            }

            // ContentItem does not override equality, so this check compares references. Assigning
            // an equal but separate item still replaces the stored one.
            set
            {
                if (_contentItem != value)
                {
                    _contentItem = value;
                }
            }
        }
    }
}
