using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl
{
    /// <summary>
    /// Commands for the room system, carried out in list order; the answer is a
    /// RpwsEpctrlCommandResponse with one result per command.
    /// </summary>
    [DataContract]
    public class CommandRequestData
    {
        [DataMember(IsRequired = true)]
        public CommonCceUserInfo commonCceUserInfo
        {
            get; set;
        }

        [DataMember(IsRequired = true)]
        public List<CommandRequestObject> commands
        {
            get; set;
        }

        public CommandRequestData(string userID)
        {
            commonCceUserInfo = new CommonCceUserInfo(userID);
            commands = new List<CommandRequestObject>();
        }
    }

    /// <summary>
    /// One command; commandType names it and comes back in the answer's commandType. Each kind
    /// of command derives from this class and must be listed as a known type, since the
    /// serializer writes derived entries of the list with a "__type" hint.
    /// </summary>
    [DataContract]
    [KnownType(typeof(HangUpCommandObject))]
    public class CommandRequestObject
    {
        [DataMember(IsRequired = true)]
        public string commandType
        {
            get; set;
        }
    }

    /// <summary>
    /// Ends the room system's current call.
    /// </summary>
    [DataContract]
    public class HangUpCommandObject : CommandRequestObject
    {
        public HangUpCommandObject()
        {
            commandType = "HangUp";
        }
    }
}
