/*
 * Lists profile states: Normal at zero as the default, then Editting.
 */
namespace RealPresenceDesktop.View.Setting
{
    public enum ProfileWorkingStatus
    {
        Normal = 0,
        Editting
    }
}
