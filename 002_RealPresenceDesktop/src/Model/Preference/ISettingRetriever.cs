/*
 * Reads a preference by key, either as a whole item or as its string value.
 */
namespace RealPresenceDesktop.Model.Preference
{
    public interface ISettingRetriever
    {
        PreferenceItem GetPreferenceItem(PreferenceKey key);

        string GetPreferenceValue(PreferenceKey key);
    }
}
