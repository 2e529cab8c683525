/*
 * Holds the summary of one call-history group (display name, call type, direction and time of the
 * latest call) and writes it out as an XML fragment.
 */
using System;
using System.Text;
using System.Security;

namespace RealPresenceDesktop.Model.CallHistory
{
    public class CallHistoryGroupInfo
    {
        /// <summary>
        /// The defaults match CallHistoryDetailInfo: an empty name, H323, outgoing, and the current
        /// local time.
        /// </summary>
        public CallHistoryGroupInfo()
        {
            DisplayName = "";
            CallType = XMLAPI.schema.CallType.H323;
            Direction = CallDirection.OutgoingCall;
            LastCallTime = DateTime.Now;
        }

        /// <summary>
        /// Get and set display name
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set call type
        /// </summary>
        public XMLAPI.schema.CallType CallType
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set call direction
        /// </summary>
        public CallDirection Direction
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set last call time
        /// </summary>
        public DateTime LastCallTime
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the detail export, this writes the enums as integers and the time as raw ticks
        /// (100-nanosecond intervals since year 1). A reader must therefore cast the integers and
        /// rebuild the DateTime from ticks instead of parsing names or a date string. Only the
        /// display name is escaped.
        /// </summary>
        public string GetExportXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<CallHistoryGroup>");
            sb.Append("<DisplayName>");
            sb.Append(SecurityElement.Escape(this.DisplayName));
            sb.Append("</DisplayName>");
            sb.Append("<CallType>");
            sb.Append((int)this.CallType);
            sb.Append("</CallType>");
            sb.Append("<Direction>");
            sb.Append((int)this.Direction);
            sb.Append("</Direction>");
            sb.Append("<LastCallTime>");
            sb.Append(LastCallTime.Ticks);
            sb.Append("</LastCallTime>");
            return sb.ToString();
        }
    }
}
