/*
 * Stores one contact's display name in a value-type struct.
 */
namespace RealPresenceDesktop.Model.LocalAddressBook
{
    internal struct LocalContactorInfo
    {
        private string displayName;

        /// <summary>
        /// Private like its field, so only the struct's own code can read or set it.
        /// </summary>
        private string DisplayName
        {
            get
            {
                return displayName;
            }
            
            set
            {
                displayName = value;
            }
        }
    }
}
