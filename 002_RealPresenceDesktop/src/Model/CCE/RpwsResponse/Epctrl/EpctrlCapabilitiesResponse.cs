using System;
using System.Collections.Generic;
using System.Linq;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.Epctrl
{
    /// <summary>
    /// Typed Capabilities status built by BasicStatusResponse: which settings a set request may
    /// change on this room system. The names are the setType values of the set request entries
    /// (MuteAudioRequestObject, SetVolumeRequestObject).
    /// </summary>
    public class EpctrlCapabilitiesResponse
    {
        /// <summary>
        /// Never null; empty when the room system allows no setting.
        /// </summary>
        public List<string> setTypes { get; set; }

        public EpctrlCapabilitiesResponse(List<string> types)
        {
            setTypes = types != null ? types : new List<string>();
        }

        public bool CanSetAudioMute()
        {
            return CanSet("AudioMute");
        }

        public bool CanSetVolume()
        {
            return CanSet("VolumeLevel");
        }

        private bool CanSet(string setType)
        {
            return setTypes.Any(item => setType.Equals(item, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
