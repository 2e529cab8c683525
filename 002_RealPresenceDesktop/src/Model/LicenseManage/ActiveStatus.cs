namespace RealPresenceDesktop.Model.LicenseManage
{
    /// <summary>
    /// Licence state as the media engine reports it in LicenseStatus.status. The engine also
    /// reports 2, 4 and 5 for licences that cannot be used (the licence screens treat them like
    /// LICENSE_NONE); the client names only the states it tests.
    /// </summary>
    public enum ActiveStatus
    {
        LICENSE_NONE = 0,
        LICENSE_INTRIAL = 1,
        LICENSE_ACTIVATED = 3
    }
}
