/*
 * Describes a call request as a data contract with eight optional string members, and defines
 * bit-flag constants for call modalities. The data contract serializers write only members marked
 * DataMember. Without a Name setting, each key is the property name, e.g. "Enable_SIP". The
 * private backing fields are not serialized themselves.
 */
using System;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace RealPresenceDesktop.View.RPWS
{
    [DataContract]
    public class RPWSCallCommand
    {
        private string enable_SIP;
        private string sip_Transport;
        private string sip_Username;
        private string dialString;
        private string call_Rate;
        private string call_Type;
        private string eCS_Content;
        private string content_Only;

        /// <summary>
        /// IsRequired = false lets a payload leave this key out, and it then stays null; all eight
        /// members follow this pattern and are strings, even the flag- and rate-like ones.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Enable_SIP
        {
            get { return this.enable_SIP; }
            set { this.enable_SIP = value; }
        }
        [DataMember(IsRequired = false)]
        public string SIP_Transport
        { 
            get { return this.sip_Transport; } 
            set { this.sip_Transport = value; } 
        }
        [DataMember(IsRequired = false)]
        public string SIP_Username
        { 
            get { return this.sip_Username; } 
            set { this.sip_Username = value; } 
        }
        [DataMember(IsRequired = false)]
        public string DialString
        { 
            get { return this.dialString; } 
            set { this.dialString = value; } 
        }
        [DataMember(IsRequired = false)]
        public string Call_Rate
        { 
            get { return this.call_Rate; } 
            set { this.call_Rate = value; } 
        }
        [DataMember(IsRequired = false)]
        public string Call_Type
        { 
            get { return this.call_Type; } 
            set { this.call_Type = value; } 
        }
        [DataMember(IsRequired = false)]
        public string ECS_Content
        { 
            get { return this.eCS_Content; } 
            set { this.eCS_Content = value; } 
        }
        [DataMember(IsRequired = false)]
        public string Content_Only
        { 
            get { return this.content_Only; } 
            set { this.content_Only = value; } 
        }
        
    }

    public static class RPWSCallModalities
    {
        /// <summary>
        /// Convert.ToInt32 with base 2 parses binary text, giving 1, 2, 4, 8 and 16. Each flag is a
        /// single bit, so modalities combine with | and are tested with &amp;, e.g. AUDIOVIDEO |
        /// CONTENT = 5.
        /// </summary>
        public static int RPWS_MODALITY_AUDIOVIDEO = Convert.ToInt32("00000001", 2);
        public static int RPWS_MODALITY_CHAT = Convert.ToInt32("00000010", 2);
        public static int RPWS_MODALITY_CONTENT = Convert.ToInt32("00000100", 2);
        public static int RPWS_MODALITY_HTML5CONTENT = Convert.ToInt32("00001000", 2);
        /// <summary>
        /// The extra leading zero doesn't change the value: binary 10000 is 16.
        /// </summary>
        public static int RPWS_MODALITY_WEB = Convert.ToInt32("000010000", 2);
        
    }



}
