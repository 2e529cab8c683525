/*
 * Represents an unpair event message with required source, event and value fields. The value type
 * declares no members, so only the envelope carries information.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    [DataContract]
    public class Unpair : IResponse
    {
        private string _source;
        private string _event;
        private UnpairValue _value;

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
        public UnpairValue value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Always returns true, and GetError always returns an empty string, so nothing in this
        /// message is checked.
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

    [DataContract]
    public class UnpairValue
    {
    }
}
