namespace RealPresenceDesktop.View.RPWS
{
    /// <summary>
    /// The call the web client asks for: the address to dial ("sip:..." or "h323:..." select the
    /// protocol) and the name to show for it.
    /// </summary>
    public class MakeCallCmdParameter
    {
        public string OriginalTarget { get; set; }

        public string CallName { get; set; }
    }
}
