/*
 * Carries a log message in the same source, event and value envelope, with the value holding a
 * level and a message text. The IResponse checks always report success with an empty error.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse
{
    [DataContract]
    public class LogResponse : IResponse
    {
        private string _source;
        private string _event;
        private LogValue _value;

        [DataMember(IsRequired = true)]
        public string source
        {
            get { return _source; }
            set { _source = value; }
        }

        [DataMember(IsRequired = true)]
        public string @event
        {
            get { return _event; }
            set { _event = value; }
        }

        [DataMember(IsRequired = true)]
        public LogValue value
        {
            get { return _value; }
            set { _value = value; }
        }
    
        /// <summary>
        /// A log message carries no status to judge, so the result is fixed at true.
        /// </summary>
        public bool IsOK()
        {
            return true;
        }

        public string GetError()
        {
            return string.Empty;
        }
    }


    public class LogValue
    {
        /// <summary>
        /// Both level and message are optional and are kept as plain strings, with no mapping to a
        /// severity type.
        /// </summary>
        private string _level;
        private string _message;

       
        [DataMember(IsRequired = false)]
        public string level
        {
            get { return _level; }
            set { _level = value; }
        }

        [DataMember(IsRequired = false)]
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }


    }
}
