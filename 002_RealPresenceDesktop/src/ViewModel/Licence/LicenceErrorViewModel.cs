using System;
using RealPresenceDesktop.Model.LicenseManage;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Licence
{
    /// <summary>
    /// The licence screen for a licence that cannot be used, as the licence module reported it:
    /// the reason, and (from the base) continuing in room-pairing only mode or signing in. The
    /// screen's Activate button leads to entering a licence.
    /// </summary>
    public class LicenceErrorViewModel : LicenceViewModelBase
    {
        public LicenceErrorViewModel()
            : base()
        {
        }

        /// <summary>
        /// Not activated at all, or a licence the module refuses; the module's own detail text is
        /// added when it gave one.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                string message = STATUS_FIELD == (int)ActiveStatus.LICENSE_NONE
                    ? StringUtils.GetString("RPD_LICENSE_NOT_ACTIVATED")
                    : StringUtils.GetString("RPD_LICENSE_NOT_USABLE");
                if (!String.IsNullOrEmpty(PROPERTY_FIELD))
                {
                    message = string.Format("{0}\n{1}", message, PROPERTY_FIELD);
                }
                return message;
            }
        }
    }
}
