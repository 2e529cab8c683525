/*
 * Finds a room device's display name by fetching web content from its address over plain HTTP and
 * cutting the name out of the text between known markers. FetchSystemName tries the /rest/system
 * path first and the root page second. Each page goes through _getWebPage and then
 * _parseDeviceNameFromWebContent, which tries each marker with _parseDeviceNameWithStartTagEndTag.
 * A failed request or a missing marker ends as an empty string, not an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net;
using System.IO;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.SmartPairing.PPCIP
{
    class RemotePartyHelper
    {    
        /// <summary>
        /// Returns the text between the first startTag and the next endTag after it, matched
        /// case-insensitively, or an empty string if either is missing. Example: for var sysName =
        /// "Room1"; the start tag ends at index 15 and the closing quote is at 20, so the 5
        /// characters give Room1.
        /// </summary>
        private String _parseDeviceNameWithStartTagEndTag( String webpageContent, String startTag, String endTag )
        {
            String  deviceName = "";
            
            if ( webpageContent.Length <= 0 )
            {
                return deviceName;
            }
            
            int substringStartPos = 0;                      // start at beginning of webpageContent
            int substringLength = webpageContent.Length;   // set length to entire length of webpageContent
            
            
            int tagLocation = webpageContent.IndexOf( startTag, StringComparison.OrdinalIgnoreCase );
            if ( tagLocation > -1 )
            {
                //
                // set the start pos to the end of the startTag 
                // reduce the length by the size of the startTag
                //
                substringStartPos = tagLocation + startTag.Length;
                substringLength -= substringStartPos;
                
                // The end tag is searched for only after the start tag, so the quote that ends the
                // start tag itself is not taken as the end.
                tagLocation = webpageContent.IndexOf( endTag, substringStartPos, StringComparison.OrdinalIgnoreCase );
                if ( tagLocation > -1 )
                {
                    // set the substring length to remove the part of the end marked by endTag
                    substringLength = tagLocation - substringStartPos;
                    if ( substringLength >= 0 )
                    {
                        // do the substring
                        deviceName = webpageContent.Substring( substringStartPos, substringLength );
                    }
                }
                else
                {
                    // endTag not found
                }
                
            }
            else
            {
                // startTag not found
            }
            
            return deviceName;
        }
        
        private String _parseDeviceNameFromWebContent( String webpageContent )
        {
            String deviceName = "";
            
            if ( webpageContent.Length <= 0 )
            {
                return deviceName;
            }
            
            //
            // list of tags that may be used to wrap the system name in the web content
            //
            List<String> tagStartList = new List<String>();
            tagStartList.Add("var sysName = \"" );
            tagStartList.Add("systemName\" : \"" );
            
            
            // Markers are tried in list order and the first non-empty result wins. A marker that
            // is present but holds an empty value falls through to the next one.
            foreach( String tagStart in tagStartList )
            {
                String foundDeviceName = _parseDeviceNameWithStartTagEndTag( webpageContent, tagStart, "\"" );
                
                if ( foundDeviceName.Length > 0 )
                {
                    deviceName = foundDeviceName;
                    break;
                }
            }
            
            return deviceName;
        }
        
        private String _getWebPage( Uri uri )
        {
            String webpageContent = "";
            
            // Only http URIs are requested; any other scheme returns the empty string unchanged.
            if ( uri.Scheme == Uri.UriSchemeHttp )
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "GET";
                
                try
                {
                    
                    // Any failure while requesting or reading is swallowed and leaves the result
                    // empty. This includes a refused connection or an error status, for which
                    // GetResponse throws.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    var reader = new StreamReader(response.GetResponseStream());
                    webpageContent = reader.ReadToEnd();

                    response.Close();
                }
                catch ( Exception )
                {
                //
                // ignore all errors currently
                //
                }
            }
            
            return webpageContent;
        }
        
        private String getGsDeviceName(String remotePartyIP)
        {
            String deviceName = "";
            
            if ( remotePartyIP.Length <= 0 )
            {
                return deviceName;
            }

            //
            // get system name
            //
            String urlGsPartyNameRESTfulApi = String.Format( "http://{0}/rest/system", remotePartyIP.Trim() );
            Uri uri = new Uri( urlGsPartyNameRESTfulApi );
            String webpageContent = _getWebPage(uri);
            
            deviceName = _parseDeviceNameFromWebContent(webpageContent);
            
            return deviceName;   
        }
        
        private String getHDXDeviceName(String remotePartyIP)
        {
            String deviceName = "";
            
            if ( remotePartyIP.Length <= 0 )
            {
                return deviceName;
            }
            
            //
            // try fetching the model name from the HDX webpage
            //
            String hdxGsWebpage = String.Format( "http://{0}/", remotePartyIP.Trim() );
            Uri uri = new Uri( hdxGsWebpage );
            String webpageContent = _getWebPage(uri);
            
            deviceName = _parseDeviceNameFromWebContent( webpageContent );

            return deviceName;
        }
        
        /// <summary>
        /// A null address throws on Length, and an empty one returns empty without any request. The
        /// fallback runs only when the first lookup yields an empty name, so a device that answers
        /// on /rest/system costs a single request.
        /// </summary>
        public String FetchSystemName(String remotePartyIP)
        {
            String deviceName = "";
            
            if ( remotePartyIP.Length <= 0 )
            {
                return deviceName;
            }
            
            //
            // try fetching the system name from the GScape RESTful API
            //
            String  remoteDeviceName = "";
            remoteDeviceName = getGsDeviceName( remotePartyIP.Trim() );
            if (remoteDeviceName.Length <= 0 )
            {
                // Passed untrimmed, but getHDXDeviceName trims it before building its URL.
                remoteDeviceName = getHDXDeviceName( remotePartyIP );
            }
            
            deviceName = remoteDeviceName;
            return deviceName;
        }
    }
}
