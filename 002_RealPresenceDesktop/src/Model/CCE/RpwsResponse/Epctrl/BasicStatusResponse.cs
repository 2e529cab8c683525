using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// One status entry reported by the room system, in a StatusResponse, a StatusIndication or a
    /// StatusChangeIndication. statusType says which status it is; the entry carries only the
    /// members of that status, the others keep their defaults. Use GetExplicitResponseObject to
    /// get the typed status.
    /// </summary>
    [DataContract]
    public class BasicStatusResponse
    {
        private CommonResponse _commonResponse;
        private string _statusType;
        private int _volumeLevel;
        private bool _isMuted;
        private CallStatusInfo _callInfo;
        private bool _isInactive;
        private int _minVolume;
        private int _maxVolume;
        private List<string> _setTypes;

        /// <summary>
        /// Present when reading this status failed on the room system.
        /// </summary>
        [DataMember(IsRequired = false)]
        public CommonResponse commonResponse
        {
            get { return _commonResponse; }
            set { _commonResponse = value; }
        }

        [DataMember(IsRequired = false)]
        public string statusType
        {
            get { return _statusType; }
            set { _statusType = value; }
        }

        /// <summary>
        /// VolumeLevel.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int volumeLevel
        {
            get { return _volumeLevel; }
            set { _volumeLevel = value; }
        }

        /// <summary>
        /// Shared by AudioMute and VideoMute; statusType tells which of the two it is.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool isMuted
        {
            get { return _isMuted; }
            set { _isMuted = value; }
        }

        /// <summary>
        /// CallStatus.
        /// </summary>
        [DataMember(IsRequired = false)]
        public CallStatusInfo callInfo
        {
            get { return _callInfo; }
            set { _callInfo = value; }
        }

        /// <summary>
        /// EpInactivity: the room system has gone to sleep.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool isInactive
        {
            get { return _isInactive; }
            set { _isInactive = value; }
        }

        /// <summary>
        /// VolumeRange.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int minVolume
        {
            get { return _minVolume; }
            set { _minVolume = value; }
        }

        [DataMember(IsRequired = false)]
        public int maxVolume
        {
            get { return _maxVolume; }
            set { _maxVolume = value; }
        }

        /// <summary>
        /// Capabilities: the setType names a set request may carry for this room system.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<string> setTypes
        {
            get { return _setTypes; }
            set { _setTypes = value; }
        }

        /// <summary>
        /// Builds the typed status named by statusType (compared ignoring case). Gives null for an
        /// unknown or missing statusType, and for an entry whose commonResponse reports a failure,
        /// so callers skip such entries.
        /// </summary>
        public object GetExplicitResponseObject()
        {
            if (String.IsNullOrEmpty(statusType) || (commonResponse != null && !commonResponse.IsOK()))
            {
                return null;
            }

            if (statusType.Equals("VolumeLevel", StringComparison.InvariantCultureIgnoreCase))
            {
                return new VolumeLevelResponse(volumeLevel);
            }
            else if (statusType.Equals("AudioMute", StringComparison.InvariantCultureIgnoreCase))
            {
                return new AudioMuteStatusResponse(isMuted);
            }
            else if (statusType.Equals("VideoMute", StringComparison.InvariantCultureIgnoreCase))
            {
                return new VideoMuteStatusResponse(isMuted);
            }
            else if (statusType.Equals("CallStatus", StringComparison.InvariantCultureIgnoreCase))
            {
                // An entry without callInfo means the room system is not in a call.
                return new CallStatusResponse(callInfo != null ? callInfo : new CallStatusInfo());
            }
            else if (statusType.Equals("EpInactivity", StringComparison.InvariantCultureIgnoreCase))
            {
                return new EpInactivityResponse(isInactive);
            }
            else if (statusType.Equals("VolumeRange", StringComparison.InvariantCultureIgnoreCase))
            {
                return new VolumeRangeStatusResponse(minVolume, maxVolume);
            }
            else if (statusType.Equals("Capabilities", StringComparison.InvariantCultureIgnoreCase))
            {
                return new EpctrlCapabilitiesResponse(setTypes);
            }

            return null;
        }
    }

    /// <summary>
    /// The room system's call: whether it is in one and the dial string it called.
    /// </summary>
    [DataContract]
    public class CallStatusInfo
    {
        private bool _isInCall;
        private string _destinationCall;

        [DataMember(IsRequired = false)]
        public bool isInCall
        {
            get { return _isInCall; }
            set { _isInCall = value; }
        }

        /// <summary>
        /// Empty, not null, when the message leaves it out.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string destinationCall
        {
            get { return _destinationCall ?? String.Empty; }
            set { _destinationCall = value; }
        }
    }
}
