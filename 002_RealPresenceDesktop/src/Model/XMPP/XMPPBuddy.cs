namespace RealPresenceDesktop.Model.XMPP
{
    /// <summary>
    /// A chat contact as the XMPP roster knows it.
    /// </summary>
    public class XMPPBuddy
    {
        public string JID { get; set; }

        public string Name { get; set; }

        public BuddyStatus Status { get; set; }
    }
}
