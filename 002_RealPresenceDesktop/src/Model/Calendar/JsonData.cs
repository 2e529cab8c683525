/*
 * Data contract types that describe the calendar JSON. A root CalendarJsonObject holds a list of
 * CalerdarJsonItem entries plus a count and result text, and each item carries nested Organizer,
 * RequiredAttendee and VmrOptions objects. Property names are lowercase because a DataMember
 * without a Name maps to the JSON key with the same spelling. Every member is marked IsRequired =
 * false, so a key missing from the JSON leaves its member at the default: null for strings, lists
 * and objects, false for bool and 0 for int.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace RealPresenceDesktop.Model.Calendar
{
    [DataContract]
    public class Organizer
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }
        [DataMember(IsRequired = false)]
        public string email { get; set; }
        public Organizer()
        {
        }
    }

    [DataContract]
    public class RequiredAttendee
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string email { get; set; }

        public RequiredAttendee()
        {
        }

    }

    /// <summary>
    /// Optional dial settings of an item: signalling and dial-in prefix and postfix text, the vmr
    /// value, a rules result and two passcodes, all kept as strings.
    /// </summary>
    [DataContract]
    public class VmrOptions
    {
        [DataMember(IsRequired = false)]
        public string signallingPrefix { get; set; }
        [DataMember(IsRequired = false)]
        public string signallingPostfix { get; set; }
        [DataMember(IsRequired = false)]
        public string dialinPrefix { get; set; }
        [DataMember(IsRequired = false)]
        public string dialinPostfix { get; set; }
        [DataMember(IsRequired = false)]
        public string vmr { get; set; }
        [DataMember(IsRequired = false)]
        public string rulesResult { get; set; }
        [DataMember(IsRequired = false)]
        public string chairPasscode { get; set; }
        [DataMember(IsRequired = false)]
        public string meetingPasscode { get; set; }
        public VmrOptions()
        {
        }
    }

    [DataContract]
    public class CalerdarJsonItem
    {
        [DataMember(IsRequired = false)]
        public string itemId { get; set; }
        [DataMember(IsRequired = false)]
        public string itemChangeKey { get; set; }
        [DataMember(IsRequired = false)]
        public string subject { get; set; }
        [DataMember(IsRequired = false)]
        public string sensitivity { get; set; }
        [DataMember(IsRequired = false)]
        public string reminderMinutesBeforeStart { get; set; }
        [DataMember(IsRequired = false)]
        public string reminderIsSet { get; set; }
        [DataMember(IsRequired = false)]
        public string location { get; set; }
        /// <summary>
        /// start and end stay as the raw JSON strings; no date parsing happens during
        /// deserialization.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string start { get; set; }
        [DataMember(IsRequired = false)]
        public string end { get; set; }
        /// <summary>
        /// Unlike the text members this is a bool, so a missing key leaves it false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool isCancelled { get; set; }
        [DataMember(IsRequired = false)]
        public Organizer organizer { get; set; }
        [DataMember(IsRequired = false)]
        public List<RequiredAttendee> requiredAttendees { get; set; }
        [DataMember(IsRequired = false)]
        public string freeBusyStatus { get; set; }
        [DataMember(IsRequired = false)]
        public string body { get; set; }
        [DataMember(IsRequired = false)]
        public VmrOptions vmrOptions { get; set; }
        [DataMember(IsRequired = false)]
        public string onlineMeetingExternalLink { get; set; }
        [DataMember(IsRequired = false)]
        public string onlineMeetingConfLink { get; set; }
        [DataMember(IsRequired = false)]
        public string meetingSetting { get; set; }

        public CalerdarJsonItem()
        {
        }
    }

    [DataContract]
    public class CalendarJsonObject
    {
        [DataMember(IsRequired = false)]
        public List<CalerdarJsonItem> items { get; set; }
        /// <summary>
        /// itemCount is read as given and is never compared with the length of items.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int itemCount { get; set; }
        [DataMember(IsRequired = false)]
        public string result { get; set; }
        public  CalendarJsonObject()
        {

        }
    }

}
