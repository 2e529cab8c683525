namespace RealPresenceDesktop.Model.LDAP
{
    /// <summary>
    /// Protocol of the last call placed to a device; NULL when it was never called. Stored as
    /// text in the contacts table.
    /// </summary>
    public enum DeviceLastCallType
    {
        NULL,
        H323,
        SIP
    }
}
