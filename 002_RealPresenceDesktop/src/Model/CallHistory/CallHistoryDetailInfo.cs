/*
 * Holds one call-history entry (endpoint addresses, call type, rate, direction, start time and
 * duration), sets defaults when it is constructed, and turns the entry into an XML fragment for
 * export. The constructor gives every string an empty value, so GetExportXml sees non-null text
 * unless a caller later assigns null.
 */
using System;
using System.Text;
using System.Security;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.CallHistory
{
    public class CallHistoryDetailInfo
    {
        /// <summary>
        /// The defaults describe an outgoing H323 call at rate 512 with zero duration, starting at
        /// the local time the object is created. Callers overwrite whichever fields they know.
        /// </summary>
        public CallHistoryDetailInfo()
        {
            DisplayName = "";
            H323E164 = "";
            H323Alias = "";
            H323URL = "";
            SIPURI = "";
            IPAddress = "";
            CallType = XMLAPI.schema.CallType.H323;
            CallRate = 512;
            CallDirection = CallDirection.OutgoingCall;
            StartTime = DateTime.Now;
            Duration = 0;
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
        /// Get and set H323E164
        /// </summary>
        public string H323E164
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set H323Alias
        /// </summary>
        public string H323Alias
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set H323URL
        /// </summary>
        public string H323URL
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set SIPURI
        /// </summary>
        public string SIPURI
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set IPAddress
        /// </summary>
        public string IPAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set CallType
        /// </summary>
        public CallType CallType
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set CallRate
        /// </summary>
        public int CallRate
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set CallDirection
        /// </summary>
        public CallDirection CallDirection
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set StartTime
        /// </summary>
        public DateTime StartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Get and set Duration
        /// </summary>
        public long Duration
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a CallHistory element by string concatenation, with one child per property in a
        /// fixed order. Only the six string fields go through SecurityElement.Escape, which turns
        /// &lt;, &gt;, &amp;, quotes and apostrophes into entities, so a display name A&amp;B is
        /// written as A&amp;amp;B. Numbers and enums need no escaping.
        /// </summary>
        public string GetExportXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<CallHistory>");
            sb.Append("<DisplayName>");
            sb.Append(SecurityElement.Escape(this.DisplayName));
            sb.Append("</DisplayName>");
            sb.Append("<H323E164>");
            sb.Append(SecurityElement.Escape(this.H323E164));
            sb.Append("</H323E164>");
            sb.Append("<H323Alias>");
            sb.Append(SecurityElement.Escape(this.H323Alias));
            sb.Append("</H323Alias>");
            sb.Append("<H323URL>");
            sb.Append(SecurityElement.Escape(this.H323URL));
            sb.Append("</H323URL>");
            sb.Append("<SIPURI>");
            sb.Append(SecurityElement.Escape(this.SIPURI));
            sb.Append("</SIPURI>");
            sb.Append("<IPAddress>");
            sb.Append(SecurityElement.Escape(this.IPAddress));
            sb.Append("</IPAddress>");
            sb.Append("<CallType>");
            // The enum is appended through ToString, so the element holds the member name, such as
            // H323, and not its number.
            sb.Append(this.CallType);
            sb.Append("</CallType>");
            sb.Append("<CallRate>");
            sb.Append(this.CallRate);
            sb.Append("</CallRate>");
            sb.Append("<CallDirection>");
            sb.Append(this.CallDirection);
            sb.Append("</CallDirection>");
            sb.Append("<StartTime>");
            // Writes the date, the 24-hour time, and then the UTC offset as signed hours and
            // minutes, for example +02:00, so a reader can recover the exact instant.
            sb.Append(StartTime.ToString("yyyy-MM-dd HH:mm:ss zzzzz"));
            sb.Append("</StartTime>");
            sb.Append("<Duration>");
            sb.Append(this.Duration);
            sb.Append("</Duration>");
            sb.Append("</CallHistory>");
            return sb.ToString();
        }
    }
}
