/*
 * Turns a signed web-client launch token into a call command and derives from it what the desktop
 * client needs to join: the widget URL, the dial string, modality flags and the audio-only and
 * content-only checks. Decode must run first, because every other method reads the members it
 * fills in. GetWidgetUrl and GetAvailableDialString both pick the first access point whose
 * transport is "sip". GetWidgetUrl also signs the endpoint key through GetEndpointSignature, which
 * hashes it with App.RPWSCallStrShareKey rather than the key passed to Decode.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization;
using System.IO;
using System.Security.Cryptography;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View.RPWS
{
    /// <summary>
    /// Every member is marked optional, so a claim missing from the token leaves that property at
    /// its default: null for strings, arrays and objects, and false for bools.
    /// </summary>
    [DataContract]
    public class RPWSCallCommandJWT
    {
        [DataMember(IsRequired = false)]
        public bool NoiseBlock { get; set; }
        
        [DataMember(IsRequired = false)]
        public string APIVersion { get; set; }
        
        [DataMember(IsRequired = false)]
        public ClientInfo ClientLatestVersion { get; set; }
        
        [DataMember(IsRequired = false)]
        public ClientInfo ClientUpgradeLink { get; set; }
        
        [DataMember(IsRequired = false)]
        public string EncryptionMode { get; set; }
        
        /// <summary>
        /// Read by GetModalities, IsContentOnly and SupportGroupChatAndRoster through exact string
        /// matches.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string[] Modalities { get; set; }
        
        [DataMember(IsRequired = false)]
        public string MediaPortRange { get; set; }
        
        /// <summary>
        /// Kept as a string and parsed as an integer only when IsAudioOnly is read.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string DefaultCallRate { get; set; }
        
        [DataMember(IsRequired = false)]
        public string ServerUrl { get; set; }

        [DataMember(IsRequired = false)]
        public string LobbyCode { get; set; }

        [DataMember(IsRequired = false)]
        public string EndpointKey { get; set; }
        
        /// <summary>
        /// Only entries whose Transport equals "sip", ignoring case, are ever used, and only the
        /// first such entry.
        /// </summary>
        [DataMember(IsRequired = false)]
        public AccessPoint[] AccessPoints { get; set; }
        
        [DataMember(IsRequired = false)]
        public string Content_Only { get; set; }
        
        [DataMember(IsRequired = false)]
        public string Description { get; set; }
        
        [DataMember(IsRequired = false)]
        public string InviteeAddress { get; set; }
        
        [DataMember(IsRequired = false)]
        public string InviteeName { get; set; }
        
        [DataMember(IsRequired = false)]
        public string AuthToken { get; set; }
        
        [DataMember(IsRequired = false)]
        public bool EndMeeting { get; set; }

        [DataMember(IsRequired = false)]
        public string DisconnectReason { get; set; }

        [DataMember(IsRequired = false)]
        public bool MuteOnEntry { get; set; }

        [DataMember(IsRequired = false)]
        public bool TunnelEnable { get; set; }

        /// <summary>
        /// A non-empty value here takes precedence over every access point when choosing the dial
        /// string.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string TunnelDialString { get; set; }

        [DataMember(IsRequired = false)]
        public string TunnelProxy { get; set; }

        [DataMember(IsRequired = false)]
        public string TunnelPort { get; set; }

        [DataMember(IsRequired = false)]
        public MediaPreferences MediaPreferences { get; set; }

        /// <summary>
        /// The call command of a "drataviawsc:" launch, its signature checked with the key shared
        /// with the web client. While that key is empty the launch is refused (a token signed with
        /// an empty key would pass): null, and the refusal is logged.
        /// </summary>
        public static RPWSCallCommandJWT Decode(string token, string shareKey)
        {
            if (string.IsNullOrEmpty(shareKey))
            {
                LogManager.Error("RPWSCallCommandJWT::Decode, web client launch refused: RPWSCallStrShareKey is not set");
                return null;
            }
            // The key becomes bytes through the machine's default code page, so a key with
            // non-ASCII characters must have been signed with the same code page to verify.
            return Jose.JWT.Decode<RPWSCallCommandJWT>(token, Encoding.Default.GetBytes(shareKey));
        }

        //return endpoint signature based on endpoint key
        public string GetEndpointSignature()
        { 
            // Signature = Hex(SHA256(EndpointKey + '!' + Share_Key))
            return String.Join(String.Empty, 
                  SHA256.Create()
                  .ComputeHash(Encoding.UTF8.GetBytes(EndpointKey+"!"+App.RPWSCallStrShareKey))
                  .Select(item => item.ToString("x2")));

            
        }

        public string GetWidgetUrl()
        {
            // Stays empty when no access point uses SIP, and callers then get an empty URL.
            string url = string.Empty;
            if (AccessPoints.Length > 0)
            {
                foreach (var AccessPoint in AccessPoints)
                {
                    if (AccessPoint.Transport.Equals("sip", StringComparison.CurrentCultureIgnoreCase))//always use SIP
                    {

                        // The URL is built from ServerUrl and LobbyCode, not from the SIP entry,
                        // which only acts as a gate. For example, a ServerUrl of "a" and a
                        // LobbyCode of "b" give "a/b?embedded=true…".
                        url = string.Copy(ServerUrl);
                        if (!url.EndsWith("/"))
                        {
                            url += "/";
                        }
                        url += LobbyCode + "?embedded=true&onload=HandleJavaScriptMethod&endpointsignature=" +
                        this.GetEndpointSignature() + "&transfersession=true";
                        break;
                    }
                }
            }
            return url;
        }

        //The address dialed to join the meeting.
        public string CallTo
        {
            // Computed again on every read, so it follows any later change to TunnelDialString or
            // AccessPoints.
            get { return GetAvailableDialString(); }
        }

        //Gets the dial string from RPWS call info. First Tunnel and then AccessPoints.
        public string GetAvailableDialString()
        {
            // Returns an empty string when there is no tunnel dial string and no SIP access point.
            string dialStr = string.Empty;
            if (!string.IsNullOrEmpty(TunnelDialString))
            {
                dialStr = TunnelDialString;
            }
            else if (AccessPoints.Length > 0)
            {
                foreach (AccessPoint accessPoint in AccessPoints)
                {
                    if (accessPoint.Transport.Equals("sip", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dialStr = accessPoint.DialString;
                        break;
                    }
                }
            }
            return dialStr;
        }

        /// <summary>
        /// Each recognised name sets its own bit. For example, ["chat","content"] gives
        /// RPWS_MODALITY_CHAT | RPWS_MODALITY_CONTENT. Names not listed here, such as "roster", add
        /// nothing.
        /// </summary>
        public int GetModalities()
        {
            int modalities = 0;
            if (Modalities.Contains("audiovideo"))
                modalities |= RPWSCallModalities.RPWS_MODALITY_AUDIOVIDEO;
            if (Modalities.Contains("chat"))
                modalities |= RPWSCallModalities.RPWS_MODALITY_CHAT;
            if (Modalities.Contains("content"))
                modalities |= RPWSCallModalities.RPWS_MODALITY_CONTENT;
            if (Modalities.Contains("html5content"))
                modalities |= RPWSCallModalities.RPWS_MODALITY_HTML5CONTENT;
            if (Modalities.Contains("web"))
                modalities |= RPWSCallModalities.RPWS_MODALITY_WEB;
            return modalities;
        }

        public bool SupportHTML5Content
        {
            get
            {
                // The result is false whatever the token says, even when Modalities contains
                // "html5content".
                return false;
            }
        }

        //If the call rate <= 64 Kb then it's audio only call, otherwise it's a video call
        public bool IsAudioOnly
        {
            get 
            {
                // A null rate converts to 0 and counts as audio only. "64" gives true and "384"
                // gives false.
                return Convert.ToInt32(DefaultCallRate) <= 64;
            }
        }
        
        //If the meeting is not audiovideo then it's content only
        public bool IsContentOnly
        {
            get
            {
                // Only the presence of "audiovideo" matters here; the other modalities do not
                // change the result.
                return (!Modalities.Contains("audiovideo"));
            }
        }

        //Support group chat and roster when Modalities contain "roster"
        public bool SupportGroupChatAndRoster
        {
            get
            {
                return (Modalities.Contains("roster"));
            }
        }

    }
    /// <summary>
    /// One way to reach the meeting. The call command only uses Transport and DialString.
    /// </summary>
    [DataContract]
    public class AccessPoint
    {
        [DataMember(IsRequired = false)]
        public string Transport { get; set; }

        [DataMember(IsRequired = false)]
        public string DialString { get; set; }

        [DataMember(IsRequired = false)]
        public string Description { get; set; }
    }
}
