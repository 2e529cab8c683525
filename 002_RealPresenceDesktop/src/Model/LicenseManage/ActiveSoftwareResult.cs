namespace RealPresenceDesktop.Model.LicenseManage
{
    /// <summary>
    /// Outcome of an activation. Fail and Success are the media engine's answer (its "valid" flag,
    /// 0 also when no answer came); the negative values are found before the engine is asked.
    /// </summary>
    public enum ActiveSoftwareResult
    {
        ErrorFormat = -2,
        FileNotExist = -1,
        Fail = 0,
        Success = 1
    }
}
