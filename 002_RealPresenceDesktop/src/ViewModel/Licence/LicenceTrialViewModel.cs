using System;
using RealPresenceDesktop.Model.LicenseManage;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Licence
{
    /// <summary>
    /// The licence screen while the client runs on a trial (or was just activated): how many
    /// trial days the licence module says are left, and (from the base) continuing or signing
    /// in. The screen's Activate button leads to entering a licence.
    /// </summary>
    public class LicenceTrialViewModel : LicenceViewModelBase
    {
        private int _trialDaysLeft = -1;

        public LicenceTrialViewModel()
            : base()
        {
            int days;
            if (!String.IsNullOrEmpty(PROPERTY_FIELD) && Int32.TryParse(PROPERTY_FIELD.Trim(), out days))
            {
                _trialDaysLeft = days;
            }
            if (licenceMgr != null)
            {
                // A notice that came before this screen was built still counts.
                if (licenceMgr.TrialDays >= 0)
                {
                    _trialDaysLeft = licenceMgr.TrialDays;
                }
                licenceMgr.TrialNotificationEvent += LicenceMgr_TrialNotificationEvent;
                licenceMgr.ActiveStatusChanged += LicenceMgr_ActiveStatusChanged;
            }
        }

        private void LicenceMgr_TrialNotificationEvent(object sender, TrialNotificationEventArgs e)
        {
            TrialDaysLeft = e.Days;
        }

        private void LicenceMgr_ActiveStatusChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsActivated");
            OnPropertyChanged("TrialMessage");
        }

        /// <summary>
        /// Days of trial left as the licence module reported them; -1 until it has.
        /// </summary>
        public int TrialDaysLeft
        {
            get { return _trialDaysLeft; }
            set
            {
                if (_trialDaysLeft != value)
                {
                    _trialDaysLeft = value;
                    OnPropertyChanged("TrialDaysLeft");
                    OnPropertyChanged("TrialMessage");
                }
            }
        }

        /// <summary>
        /// The licence module reports the client as activated.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return STATUS_FIELD == (int)ActiveStatus.LICENSE_ACTIVATED
                    || (licenceMgr != null && licenceMgr.Status == ActiveStatus.LICENSE_ACTIVATED);
            }
        }

        public string TrialMessage
        {
            get
            {
                if (IsActivated)
                {
                    return StringUtils.GetString("RPD_LICENSE_ACTIVATED");
                }
                if (_trialDaysLeft >= 0)
                {
                    return string.Format(StringUtils.GetString("RPD_LICENSE_TRIAL_DAYS_LEFT"), _trialDaysLeft);
                }
                return StringUtils.GetString("RPD_LICENSE_IN_TRIAL");
            }
        }
    }
}
