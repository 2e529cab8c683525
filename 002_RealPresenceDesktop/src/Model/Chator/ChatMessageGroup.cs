using System;
using System.ComponentModel;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Chator
{
    /// <summary>
    /// One conversation of the chat list: the contact, the last message and its time, the message
    /// counts and the contact's presence. Groups sort by the time of their last message, oldest
    /// first.
    /// </summary>
    public class ChatMessageGroup : INotifyPropertyChanged, IComparable
    {
        private string _chatName;
        private string _jid;
        private string _lastMessage;
        private string _lastMsgTime;
        private DateTime _lastMsgTimeBackup;
        private int _messageCount;
        private int _unReadMsgCount;
        private ContactStatus _status = ContactStatus.UnKnown;

        public string ChatName
        {
            get { return _chatName; }
            set { SetField(ref _chatName, value, "ChatName"); }
        }

        /// <summary>
        /// The contact's address without resource, lower case.
        /// </summary>
        public string JID
        {
            get { return _jid; }
            set { SetField(ref _jid, value, "JID"); }
        }

        public string LastMessage
        {
            get { return _lastMessage; }
            set { SetField(ref _lastMessage, value, "LastMessage"); }
        }

        /// <summary>
        /// The last message time as shown (hours and minutes).
        /// </summary>
        public string LastMsgTime
        {
            get { return _lastMsgTime; }
            set { SetField(ref _lastMsgTime, value, "LastMsgTime"); }
        }

        /// <summary>
        /// The last message time itself, which the list is ordered by.
        /// </summary>
        public DateTime LastMsgTimeBackup
        {
            get { return _lastMsgTimeBackup; }
            set { SetField(ref _lastMsgTimeBackup, value, "LastMsgTimeBackup"); }
        }

        public int MessageCount
        {
            get { return _messageCount; }
            set { SetField(ref _messageCount, value, "MessageCount"); }
        }

        public int UnReadMsgCount
        {
            get { return _unReadMsgCount; }
            set
            {
                if (SetField(ref _unReadMsgCount, value, "UnReadMsgCount"))
                {
                    OnPropertyChanged("HasUnReadMsg");
                }
            }
        }

        public bool HasUnReadMsg
        {
            get { return _unReadMsgCount > 0; }
        }

        public ContactStatus Status
        {
            get { return _status; }
            set { SetField(ref _status, value, "Status"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int CompareTo(object obj)
        {
            ChatMessageGroup other = obj as ChatMessageGroup;
            if (other == null)
            {
                return 1;
            }
            return LastMsgTimeBackup.CompareTo(other.LastMsgTimeBackup);
        }

        private bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
