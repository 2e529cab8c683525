/*
 * Lists sort orders, by date or by frequency; DATE is zero and the default.
 */
namespace RealPresenceDesktop.ViewModel
{
    public enum SortTypes
    {
        DATE,
        FRENQUENCY
    };
}
