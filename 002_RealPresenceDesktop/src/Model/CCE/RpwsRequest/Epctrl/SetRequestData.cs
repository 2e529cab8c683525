using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsRequest.Epctrl
{
    /// <summary>
    /// Settings to change on the room system; the answer is a SetResponse with one result per
    /// setting.
    /// </summary>
    [DataContract]
    public class SetRequestData
    {
        [DataMember(IsRequired = true)]
        public CommonCceUserInfo commonCceUserInfo
        {
            get; set;
        }

        [DataMember(IsRequired = true)]
        public List<SetRequestObject> requests
        {
            get; set;
        }

        public SetRequestData(string userID)
        {
            commonCceUserInfo = new CommonCceUserInfo(userID);
            requests = new List<SetRequestObject>();
        }
    }

    /// <summary>
    /// One setting; setType names it, and the room system's Capabilities status lists the
    /// setType values it accepts. Each kind of setting derives from this class and must be listed
    /// as a known type, since the serializer writes derived entries of the list with a "__type"
    /// hint.
    /// </summary>
    [DataContract]
    [KnownType(typeof(MuteAudioRequestObject))]
    [KnownType(typeof(SetVolumeRequestObject))]
    public class SetRequestObject
    {
        [DataMember(IsRequired = true)]
        public string setType
        {
            get; set;
        }
    }

    /// <summary>
    /// Mutes or unmutes the room system's microphone.
    /// </summary>
    [DataContract]
    public class MuteAudioRequestObject : SetRequestObject
    {
        [DataMember(IsRequired = true)]
        public bool isMute
        {
            get; set;
        }

        public MuteAudioRequestObject()
        {
            setType = "AudioMute";
        }
    }

    /// <summary>
    /// Sets the room system's speaker volume.
    /// </summary>
    [DataContract]
    public class SetVolumeRequestObject : SetRequestObject
    {
        [DataMember(IsRequired = true)]
        public int volumeLevel
        {
            get; set;
        }

        public SetVolumeRequestObject()
        {
            setType = "VolumeLevel";
        }
    }
}
