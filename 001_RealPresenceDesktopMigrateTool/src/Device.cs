/*
 * Holds one address entry for a contact, with every field defaulting to the text "(null)" and
 * bound as is when ContactDBHelper inserts the device row. Imported devices are labelled by
 * resourceNameField, and lastCallTime starts at "0".
 */
namespace RealPresenceDesktop.MigrateTool
{
    class Device
    {
        public string resourceNameField = "CMADImportDevice";
        public string commonUniqueIdField = "(null)";
        public string ipAddrField = "(null)";
        public string e164ExtField = "(null)";
        public string h323AliasField = "(null)";
        public string h323URLField = "(null)";
        public string sipURLField = "(null)";
        public string relatedContactID = "(null)";

        //Additional Field
        public string deviceModel = "(null)";
        public string deviceType = "(null)";
        public string lastCallType = "(null)";
        public string lastCallTime = "0";
    }
}
