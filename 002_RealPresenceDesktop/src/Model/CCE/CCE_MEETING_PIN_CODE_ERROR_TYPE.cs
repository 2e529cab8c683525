namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// Why a meeting join asks for a pin: none was given, or the given one was refused.
    /// </summary>
    public enum CCE_MEETING_PIN_CODE_ERROR_TYPE
    {
        MISSING_PIN_CODE,
        WRONG_PIN_CODE,
    }
}
