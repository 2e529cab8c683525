using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.PlaceCallHelper
{
    /// <summary>
    /// Validates and places calls, and tracks whether the last call should be redialed.
    /// </summary>
    public interface IPlaceCallAssistant
    {
        bool NeedRecall { get; }

        bool InRecall { get; }

        /// <summary>
        /// Whether the call placed last is to be muted (microphone, camera) once it connects.
        /// </summary>
        bool DialInAudioMute { get; }

        bool DialInVideoMute { get; }

        bool IsValidInfoToMakeCall(CallType callType, string address);

        bool IsCallTypeEnable(CallType type);

        /// <summary>
        /// needRecall defaults to false, so a call is only marked for redial when the caller asks
        /// for it.
        /// </summary>
        string PlaceCall(CallType callType, string address, string callerName, bool needRecall = false);

        /// <summary>
        /// Overload for a set of addresses instead of a single string.
        /// </summary>
        string PlaceCall(CallType callType, AddressInfos addresses, string callerName, bool needRecall = false);
    }
}
