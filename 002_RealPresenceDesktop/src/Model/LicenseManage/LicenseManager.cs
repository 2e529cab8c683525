/*
 * Wraps a licence engine so the UI can start the licence module, activate with a licence and
 * keycode, import a licence file, and follow activation status and trial days. Status raises
 * ActiveStatusChanged only when its value really changes. DoActive sets it to activated on
 * success, and StartLicenseModule sets it from the engine's answer. ImportLicenseFile checks a
 * file against two tab-separated layouts, picks out the licence and keycode, and activates through
 * DoActive. Trial notices from the dispatcher are cached in TrialDays and passed on with this
 * object as sender.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using System;
using System.CodeDom;
using System.IO;
using System.Text.RegularExpressions;

namespace RealPresenceDesktop.Model.LicenseManage
{
    class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Stays LICENSE_NONE until the engine's start answer arrives or an activation succeeds.
        /// </summary>
        private ActiveStatus _activeStatus = ActiveStatus.LICENSE_NONE;

        private ILicenseManageEngine _engine;
        private ILicenseEventDispatcher _eventDispatcher;

        /// <summary>
        /// First layout: a licence (one 4–5 character group, then three 4-character groups), a tab,
        /// then a five-group keycode. Only uppercase letters and digits are allowed, and the whole
        /// text must match.
        /// </summary>
        private Regex _licenseFilePattern1 = new Regex("^[A-Z0-9]{4,5}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\t[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}$");
        /// <summary>
        /// Second layout adds a middle tab-separated field shaped like the licence, so the keycode
        /// becomes the third field.
        /// </summary>
        private Regex _licenseFilePattern2 = new Regex("^[A-Z0-9]{4,5}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\t[A-Z0-9]{4,5}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\t[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}\\-[A-Z0-9]{4}$");

        /// <summary>
        /// Passed to the engine with every activation request.
        /// </summary>
        private const string _softwareVersion = "2.0.0";

        public LicenseManager(ILicenseManageEngine engine, ILicenseEventDispatcher eventDispatcher)
        {
            _engine = engine;
            _eventDispatcher = eventDispatcher;
            _eventDispatcher.TrialNotificationEvent += OnTrialNotification;
        }

        public event EventHandler<TrialNotificationEventArgs> TrialNotificationEvent;

        public event EventHandler ActiveStatusChanged;

        public ActiveStatus Status
        {
            get { return _activeStatus; }
            set
            {
                // Assigning the current value does nothing, so listeners hear each real change
                // once, with this as sender and null args.
                if (_activeStatus == value) return;
                _activeStatus = value;
                if (ActiveStatusChanged != null)
                {
                    ActiveStatusChanged(this, null);
                }
            }
        }

        public LicenseStatus StartLicenseModule()
        {
            DateTime currTime = System.DateTime.Now;
            LogManager.Debug("Performance detect------StartLicenseModule enter: " + currTime.ToString("HH:mm:ss.fff"));

            LicenseStatus ret= _engine.StartLicenseModule();

            // Status is set on the WPF UI thread, so ActiveStatusChanged fires there and after
            // this method has already returned. Without an answer the status stays as it is.
            if (ret != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.Status = (ActiveStatus)ret.status;
                }));
            }

            currTime = System.DateTime.Now;
            LogManager.Debug("Performance detect------StartLicenseModule exit: " + currTime.ToString("HH:mm:ss.fff"));

            return ret;
        }

        public ActiveSoftwareResult DoActive(string license, string keycode)
        {
            // The engine's number is cast to ActiveSoftwareResult; any result other than Success
            // leaves Status as it was.
            ActiveSoftwareResult result=(ActiveSoftwareResult)_engine.DoActive(license, keycode, _softwareVersion);
            if (result == ActiveSoftwareResult.Success)
            {
                this.Status = ActiveStatus.LICENSE_ACTIVATED;
            }
            return result;
        }

        public ActiveSoftwareResult ImportLicenseFile(string filePathName, out string licenseNumber)
        {
            if (!File.Exists(filePathName))
            {
                // Every failure before activation hands back an empty licence number.
                licenseNumber = string.Empty;
                return ActiveSoftwareResult.FileNotExist;
            }
            string fileContent = File.ReadAllText(filePathName);
            // Pattern 1 is tried first. A file with three tab-separated fields cannot match it,
            // because its second field must be followed by the end of the text, so that file falls
            // through to pattern 2.
            int ret = CheckLicenseFilePattern(fileContent);
            if (ret == 1)
            {
                string licenceString = fileContent.Split('\t')[0];
                // The licence number is returned even when the following activation fails.
                licenseNumber = licenceString;

                string keycodeString = fileContent.Split('\t')[1];
                return this.DoActive(licenceString, keycodeString);
            }
            else if (ret == 2)
            {
                string licenceString = fileContent.Split('\t')[0];
                licenseNumber = licenceString;

                // In the three-field layout, the middle field (index 1) is skipped, and the
                // keycode is taken from index 2.
                string keycodeString = fileContent.Split('\t')[2];
                return this.DoActive(licenceString, keycodeString);
            }
            else
            {
                licenseNumber = string.Empty;
                return ActiveSoftwareResult.ErrorFormat;
            }
        }

        private int CheckLicenseFilePattern(string fileContent)
        {
            if (_licenseFilePattern1.IsMatch(fileContent))
            {
                return 1;
            }
            else if (_licenseFilePattern2.IsMatch(fileContent))
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Days of trial left in the licence module's last notice; -1 until one came. Kept so a
        /// trial screen opened after the notice still shows them.
        /// </summary>
        public int TrialDays
        {
            get { return _trialDays; }
        }

        private int _trialDays = -1;

        private void OnTrialNotification(object sender, TrialNotificationEventArgs args)
        {
            // The days are stored before forwarding, so a handler that reads TrialDays sees the
            // new value.
            _trialDays = args.Days;
            if (TrialNotificationEvent != null)
            {
                TrialNotificationEvent(this, args);
            }
        }

    }
}
