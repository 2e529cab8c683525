namespace RealPresenceDesktop.Model.ErrorManager
{
    /// <summary>
    /// The sources of errors; ErrorTable.xml names one of these in each entry's "catetory"
    /// attribute.
    /// </summary>
    public enum ErrorCatetory
    {
        /// <summary>
        /// Why a call ended: the engine's disconnect cause or a failed dial.
        /// </summary>
        CallDisconnect,

        /// <summary>
        /// Provisioning or sign-in to the management server failed.
        /// </summary>
        CMARegister,

        /// <summary>
        /// Registration with the H.323 gatekeeper failed.
        /// </summary>
        H323Register,

        /// <summary>
        /// Registration with the SIP server failed.
        /// </summary>
        SIPRegister
    }
}
