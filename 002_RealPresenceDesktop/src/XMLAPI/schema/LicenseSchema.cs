namespace RealPresenceDesktop.XMLAPI.schema
{
    /// <summary>
    /// Licence state reported by the media engine: status is the activation state code, property
    /// the licence property text.
    /// </summary>
    public class LicenseStatus
    {
        public int status { get; set; }
        public string property { get; set; }
    }
}
