/*
 * Drives the licence input page, where the user either picks a licence file or types a licence
 * number in four parts and an activation key in five parts. All nine typed parts live in one
 * shared licenceKey array, and the LicenceNumber1-4 and ActivationKey1-5 properties read and write
 * fixed slots of it. Every input setter raises its own change notification and hides the
 * activation error again. The three commands wrap doReset, doActive and searchLicence, and
 * IsCanReset and IsCanActive are passed as the enablement checks for the first two. doActive calls
 * the licence manager, stores the outcome in Result and then either moves on to the scenario view
 * or shows the error text that Result exposes through ActiveErrorMessage.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.LicenseManage;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RPDUtils = RealPresenceDesktop.Utilities;
using Microsoft.Win32;

namespace RealPresenceDesktop.ViewModel.Licence
{
    /// <summary>
    /// model all actions in LicenceInput page, include 'Reset' and 'Active' etc
    /// </summary>
    public class LicenceInputViewModel : LicenceViewModelBase
    {
        /// <summary>
        /// Starts hidden. doActive shows it on failure, and any later edit of the file path or a
        /// key part hides it again.
        /// </summary>
        private Visibility mActiveErrorMsgVisibility = Visibility.Hidden;
        /// <summary>
        /// command for reset array licenceKey
        /// </summary>
        public ICommand Reset_Command
        {
            get
            {
                // A new RelayCommand is built each time the getter is read. IsCanReset is passed
                // as the second delegate, so it decides whether Reset is enabled.
                return new RelayCommand(param => this.doReset(),
                                        param => this.IsCanReset);
            }
        }

        /// <summary>
        /// command for active
        /// </summary>
        public ICommand DoActive_Command
        {
            get
            {
                // IsCanActive is passed as the enablement check, so the command follows the
                // selected licence type and which inputs are filled.
                return new RelayCommand(param => this.doActive(),
                                        param => this.IsCanActive);
            }
        }

        /// <summary>
        /// command for searchLicenceFIle
        /// </summary>
        public ICommand SearchLicence_Command
        {
            get
            {
                // Unlike the other two commands, no enablement delegate is passed here.
                return new RelayCommand(param => this.searchLicence());
            }
        }

        /// <summary>
        /// reset array licenceKey
        /// </summary>
        private void doReset()
        {
            // Chained assignments run through each property setter, so every cleared part raises
            // its own notification and hides the error message. SelectedLicenceType and Result are
            // left as they were.
            LicenceFilePath = "";
            LicenceNumber4 = LicenceNumber3 = LicenceNumber2 = LicenceNumber1 = "";
            ActivationKey5=ActivationKey4=ActivationKey3=ActivationKey2=ActivationKey1 = "";
        }

        /// <summary>
        /// active or update software
        /// </summary>
        private void doActive()
        {
            // The cover image is shown for the duration of the licence manager call and collapsed
            // again after it, whichever branch runs.
            wpfWindow.licencePanel.coverImage.Visibility = Visibility.Visible;

            ILicenseManager instance = ModuleContext.Instance.LicenseManager;

            if (SelectedLicenceType == LicenceType.FILE.ToString())
            {
                // The out value starts empty, so Regex.Split below gets a string even before the
                // import assigns it.
                string outLicenceNumber = string.Empty;
                // Result is stored before the returned number is parsed, so the number parts below
                // are filled in whether or not the import succeeded.
                Result = instance.ImportLicenseFile(LicenceFilePath, out outLicenceNumber);

                // Splits on each dash. For example "AB-CD-EF-GH" gives four parts that fill all
                // four boxes. "AB-CD" gives two, which set only LicenceNumber1 and LicenceNumber2
                // and leave parts 3 and 4 with their earlier values. An empty string gives one
                // empty part.
                string[] licenceArray = Regex.Split(outLicenceNumber, "-");
                // Any parts beyond the fourth are ignored.
                if (licenceArray.Length >= 4)
                {
                    LicenceNumber1 = licenceArray[0];
                    LicenceNumber2 = licenceArray[1];
                    LicenceNumber3 = licenceArray[2];
                    LicenceNumber4 = licenceArray[3];
                }
                else if (licenceArray.Length == 3)
                {
                    LicenceNumber1 = licenceArray[0];
                    LicenceNumber2 = licenceArray[1];
                    LicenceNumber3 = licenceArray[2];
                }
                else if (licenceArray.Length == 2)
                {
                    LicenceNumber1 = licenceArray[0];
                    LicenceNumber2 = licenceArray[1];
                }
                else if (licenceArray.Length == 1)
                {
                    LicenceNumber1 = licenceArray[0];
                }
                else
                {
                    // Only logs. Result has already been set by the import and decides what
                    // happens next.
                    RPDUtils.LogManager.Debug("License import file is error, no license key found!");
                }
            }
            else
            {
                // Every type other than FILE takes this path. LicenceNumber and ActivationKey are
                // the typed parts joined with dashes, for example "A-B-C-D" and "E-F-G-H-I".
                Result = instance.DoActive(LicenceNumber, ActivationKey);
            }
            wpfWindow.licencePanel.coverImage.Visibility = Visibility.Collapsed;

            // On success the joined LicenceNumber is stored in ViewUtils. In file mode it comes
            // from the parts parsed above. The licence panel is then closed, the scenario view
            // shown, the nav bar restored and pairing mode switched off.
            if (Result == ActiveSoftwareResult.Success)
            {
                ViewUtils.LicenseNumber = LicenceNumber;
                ViewUtils.WPFWindow().licencePanel.ClosePanel(true);
                ViewUtils.WPFWindow().selectScenarioView.ShowPanel();

                ViewUtils.ShowNavBar(true, false);
                ViewUtils.WPFWindow().SetPairingMode(false);
            }
            else
            {
                // The visible text is ActiveErrorMessage, which the Result setter has already
                // notified.
                ActiveErrorMsgVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// show openFileDialog
        /// </summary>
        private void searchLicence()
        {
            // The default extension is ".txt", but the filter lists all files, so any file can be
            // picked.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = ".txt";
            dialog.Filter = "All Files (*.*)|*.*";

            bool? result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts. Cancelling
            // keeps the earlier path.
            if (result == true)
            {
                string FileName = dialog.FileName;
                // This goes through the property setter, so it notifies the binding and hides any
                // earlier error.
                LicenceFilePath = FileName;
            }
        }

        /// <summary>
        /// if one textbox can input in, return true
        /// </summary>
        private bool IsCanReset
        {
            get
            {
                // Reset is possible as soon as there is a file path or any of the nine key parts
                // is non-empty. It doesn't depend on the selected licence type.
                if (!string.IsNullOrEmpty(LicenceFilePath))
                    return true;
                for (int i = 0; i < licenceKey.Length; i++)
                {
                    if (!string.IsNullOrEmpty(licenceKey[i]))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// if all necessary textboxes have be filled with, return true
        /// </summary>
        private bool IsCanActive
        {
            get
            {
                // FILE mode needs only a path. Whether the file exists is left to the licence
                // manager.
                if(SelectedLicenceType == LicenceType.FILE.ToString())
                {
                    if (!string.IsNullOrEmpty(LicenceFilePath))
                        return true;
                    else
                        return false;
                }
                else if (SelectedLicenceType == LicenceType.KEY.ToString())
                {
                    // KEY mode needs all nine parts non-empty. A part holding only spaces still
                    // counts as filled.
                    for (int i = 0; i < licenceKey.Length; i++)
                    {
                        if (string.IsNullOrEmpty(licenceKey[i]))
                            return false;
                    }
                    return true;
                }else
                {
                    // Any other type string disables activation.
                    return false;
                }
            }
        }

        /// <summary>
        /// Defaults to key entry. The radio buttons supply a LicenceType name as a string, and it
        /// is compared against LicenceType.FILE.ToString() and LicenceType.KEY.ToString().
        /// </summary>
        private string mLicenceType = LicenceType.KEY.ToString();
        /// <summary>
        /// binding to radiobuttons
        /// </summary>
        public string SelectedLicenceType
        {
            get
            {
                return mLicenceType;
            }
            set
            {
                // Notifies only on a real change.
                if (value != mLicenceType)
                {
                    mLicenceType = value;
                    OnPropertyChanged("SelectedLicenceType");
                }
            }
        }

        /// <summary>
        /// binding to textblock
        /// </summary>
        public Visibility ActiveErrorMsgVisibility
        {
            get
            {
                return mActiveErrorMsgVisibility;
            }
            set
            {
                // Notifies only on a change, so the many setters that set Hidden raise nothing
                // when the message is already hidden.
                if (mActiveErrorMsgVisibility != value)
                {
                    mActiveErrorMsgVisibility = value;
                    OnPropertyChanged("ActiveErrorMsgVisibility");
                }
            }
        }

        /// <summary>
        /// help arry save tip in LicenceInput page
        /// 0-1: license key input area tip
        /// 2-4: license activate key input area tip
        /// </summary>
        private string[] helpArray = new string[5];

        /// <summary>
        /// save all string of license key and license activate key
        /// 0-3: license key input area
        /// 4-8: license activate key input area
        /// </summary>
        private string[] licenceKey = new string[9];
        /// <summary>
        /// Text size bound to the input boxes, 18 by default.
        /// </summary>
        private int mFontSize = 18;
        /// <summary>
        /// binding to widows for text box's fontsize
        /// </summary>
        public int MFontSize
        {
            get
            {
                return mFontSize;
            }

            set
            {
                if (mFontSize != value)
                {
                    mFontSize = value;
                    OnPropertyChanged("MFontSize");
                }
            }
        }
        /// <summary>
        /// Box width for the bindings, 70 by default.
        /// </summary>
        private int mTextBoxWidth = 70;
        /// <summary>
        /// binding to widows for text box's width
        /// </summary>
        public int MTextBoxWidth
        {
            get
            {
                return mTextBoxWidth;
            }

            set
            {
                if (mTextBoxWidth != value)
                {
                    mTextBoxWidth = value;
                    OnPropertyChanged("MTextBoxWidth");
                }
            }
        }
        /// <summary>
        /// Box height for the bindings, 30 by default.
        /// </summary>
        private int mTextBoxHeigth = 30;
        /// <summary>
        /// binding to widows for text box's Height
        /// </summary>
        public int MTextBoxHeigth
        {
            get
            {
                return mTextBoxHeigth;
            }

            set
            {
                if (mTextBoxHeigth != value)
                {
                    mTextBoxHeigth = value;
                    OnPropertyChanged("MTextBoxHeigth");
                }
            }
        }

        /// <summary>
        /// Starts null. IsCanReset and IsCanActive use IsNullOrEmpty, so null and "" are treated
        /// the same.
        /// </summary>
        private string mLicenceFilePath;
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string LicenceFilePath
        {
            get
            {
                return mLicenceFilePath;
            }

            set
            {
                if (mLicenceFilePath != value)
                {
                    mLicenceFilePath = value;
                    OnPropertyChanged("LicenceFilePath");
                    // Hides the error on any path change, including the clearing done by doReset.
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content        
        /// </summary>
        public string LicenceNumber
        {
            get
            {
                // Read-only and never notified, so it is rebuilt on every read. Null parts join as
                // empty text: only "AB" in the first box gives "AB---".
                return LicenceNumber1 + "-" + LicenceNumber2 + "-" + LicenceNumber3 + "-" + LicenceNumber4;
            }
        }
        /// <summary>
        /// save the string of licence key in first Input box
        /// </summary>
        public string LicenceNumber1
        {
            get
            {
                // The licence number occupies slots 0-3 of licenceKey, in box order.
                return licenceKey[0];
            }

            set
            {
                if (licenceKey[0] != value)
                {
                    licenceKey[0] = value;
                    OnPropertyChanged("LicenceNumber1");
                    // Editing any part hides the error left by the last failed activation.
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string LicenceNumber2
        {
            get
            {
                return licenceKey[1];
            }

            set
            {
                if (licenceKey[1] != value)
                {
                    licenceKey[1] = value;
                    OnPropertyChanged("LicenceNumber2");
                    ActiveErrorMsgVisibility = Visibility.Hidden;

                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string LicenceNumber3
        {
            get
            {
                // Slot 2 of the shared array.
                return licenceKey[2]; ;
            }

            set
            {
                if (licenceKey[2] != value)
                {
                    licenceKey[2] = value;
                    OnPropertyChanged("LicenceNumber3");
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string LicenceNumber4
        {
            get
            {
                // Slot 3 is the last licence number part. Slot 4 starts the activation key.
                return licenceKey[3];
            }

            set
            {
                if (licenceKey[3] != value)
                {
                    licenceKey[3] = value;
                    OnPropertyChanged("LicenceNumber4");
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string ActivationKey
        {
            get
            {
                // Five parts joined with four dashes. All empty gives "----".
                return ActivationKey1 + "-" + ActivationKey2 + "-" + ActivationKey3 + "-" + ActivationKey4 + "-" + ActivationKey5;
            }
        }

        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string ActivationKey1
        {
            get
            {
                // The activation key occupies slots 4-8 of licenceKey.
                return licenceKey[4];
            }

            set
            {
                if (licenceKey[4] != value)
                {
                    licenceKey[4] = value;
                    OnPropertyChanged("ActivationKey1");
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string ActivationKey2
        {
            get
            {
                // Slot 5, second activation key part.
                return licenceKey[5];
            }

            set
            {
                if (licenceKey[5] != value)
                {
                    licenceKey[5] = value;
                    OnPropertyChanged("ActivationKey2");
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string ActivationKey3
        {
            get
            {
                // Slot 6, third activation key part.
                return licenceKey[6];
            }

            set
            {
                if (licenceKey[6] != value)
                {
                    licenceKey[6] = value;
                    OnPropertyChanged("ActivationKey3");
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string ActivationKey4
        {
            get
            {
                // Slot 7, fourth activation key part.
                return licenceKey[7];
            }

            set
            {
                if (licenceKey[7] != value)
                {
                    licenceKey[7] = value;
                    OnPropertyChanged("ActivationKey4");
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// binding to windows for textbok's content
        /// </summary>
        public string ActivationKey5
        {
            get
            {
                // Slot 8, the last slot of the nine-element array.
                return licenceKey[8];
            }

            set
            {
                if (licenceKey[8] != value)
                {
                    licenceKey[8] = value;
                    OnPropertyChanged("ActivationKey5");
                    // Like the other eight part setters, it hides the error after notifying.
                    ActiveErrorMsgVisibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// if fail to lic, save error message
        /// </summary>
        private ActiveSoftwareResult result = ActiveSoftwareResult.Success;
        /// <summary>
        /// binding to property string of active result
        /// </summary>
        public ActiveSoftwareResult Result
        {
            get
            {
                return result;
            }

            // Starts as Success, so no error text shows before the first attempt.
            set
            {
                if (result != value)
                {
                    result = value;
                    // Raises "ActiveErrorMessage" rather than "Result", so the derived message
                    // text refreshes. A failure equal to the previous result raises nothing, and
                    // the text stays as it was.
                    OnPropertyChanged("ActiveErrorMessage");
                }
            }
        }

        /// <summary>
        /// binding to obj of property result
        /// </summary>
        public string ActiveErrorMessage
        {
            get
            {
                // Success gives an empty string. Every other result maps to the same localized
                // message, looked up by key each time it is read.
                if (Result == ActiveSoftwareResult.Success)
                {
                    return string.Empty;
                }
                else
                {
                    return StringUtils.GetString("RPD_LICENSE_ACTIVEERRORMSG");
                }
            }
        }
    }
}
