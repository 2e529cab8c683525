namespace RealPresenceDesktop.Model.LDAP
{
    /// <summary>
    /// Kind of endpoint a directory device is, derived from its resource name or stored as text in
    /// the contacts table (DeviceInfo.ParseDeviceTypeString reads the names back). NULL means "not
    /// yet known"; devices compare in the declared order.
    /// </summary>
    public enum DeviceType
    {
        NULL,
        UnKnown,
        VVX,
        CMAD,
        RPM,
        GroupSeries,
        HDX,
        RPD
    }
}
