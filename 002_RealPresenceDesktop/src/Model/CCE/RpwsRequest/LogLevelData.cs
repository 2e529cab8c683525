/*
 * Request body carrying a single required log level string, passed through exactly as given.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest
{
    [DataContract]
    public class LogLevelData
    {
        [DataMember(IsRequired = true)]
        public string level
        {
            get; set;
        }

        public LogLevelData(string level)
        {
            this.level = level;
        }
    }
}
