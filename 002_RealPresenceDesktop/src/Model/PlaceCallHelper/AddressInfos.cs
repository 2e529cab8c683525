namespace RealPresenceDesktop.Model.PlaceCallHelper
{
    /// <summary>
    /// Every address one device can be called at. Absent addresses are null, empty or the text
    /// "(null)" as the contacts store keeps them.
    /// </summary>
    public class AddressInfos
    {
        public AddressInfos(string h323E164, string h323Alias, string h323URL, string sipURI, string ipAddress)
        {
            H323E164 = h323E164;
            H323Alias = h323Alias;
            H323URL = h323URL;
            SIPURI = sipURI;
            IPAddress = ipAddress;
        }

        public string H323E164 { get; set; }

        public string H323Alias { get; set; }

        public string H323URL { get; set; }

        public string SIPURI { get; set; }

        public string IPAddress { get; set; }
    }
}
