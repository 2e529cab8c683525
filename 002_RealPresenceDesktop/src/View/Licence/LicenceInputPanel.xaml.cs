/*
 * A licence entry panel with a four-part licence number and a five-part activation key, backed by
 * a LicenceInputViewModel that serves as its DataContext. Paste handlers on the first box of each
 * group split the pasted text on dashes and write the pieces into the view-model fields. They then
 * cancel the normal paste, so the bound boxes show the split values. The constructor records each
 * new panel in a static field that Instance() returns. The back button asks the window's licence
 * panel to rebuild its children for LicenceViewModelBase.STATUS_FIELD.
 */
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Licence;
using System;
using Microsoft.Win32;

namespace RealPresenceDesktop.View.Licence
{
	public partial class LicenceInputPanel : UserControl
	{       
        /// <summary>
        /// Holds the most recently constructed panel. It is set by the constructor, not by
        /// Instance(), so a panel created anywhere with new replaces it.
        /// </summary>
        private static LicenceInputPanel inputPanel = null;
        public static LicenceInputPanel Instance()
        {
            // The new object is discarded on purpose, because the constructor already stores
            // itself in inputPanel.
            if (inputPanel == null)
                new LicenceInputPanel();
            return inputPanel;
        }
        
        #region constructor

        /// <summary>
        /// Constructor of LicenceInputPanel.
        /// </summary>
        public LicenceInputPanel()
        {
            InitializeComponent();
            inputPanel = this;
            doBinding();
            registerEvents();
        }

        private void doBinding()
        {
            LicenceInputViewModel viewmodel = new LicenceInputViewModel();
            this.DataContext = viewmodel;
            // A reference is kept so that the paste handlers update the same view model the
            // bindings read from.
            this._viewmodel = viewmodel;
        }
        private void registerEvents()
        {
            // Only licenceNumber1 and activationKey1 get custom handling; pasting into the other
            // boxes keeps the default TextBox behaviour.
            DataObject.AddPastingHandler(licenceNumber1, new DataObjectPastingEventHandler(OnPasteForLicenceNumber));
            DataObject.AddPastingHandler(activationKey1, new DataObjectPastingEventHandler(OnPasteForActiveKey));

        }   
        private void OnPasteForActiveKey(object sender, DataObjectPastingEventArgs e)
        {
            // Passing true accepts data that can be converted to text. For anything else the
            // handler returns without cancelling, and the default paste goes ahead.
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText) return;
            // Get the text data:
            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
            char[] splitter = {'-'};
            // RemoveEmptyEntries drops empty pieces, so later parts shift left. For example,
            // "AB12-CD34--EF56" gives three pieces: they fill keys 1 to 3, and keys 4 and 5 are
            // cleared.
            string[] strArray = text.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            // Fields past the number of pieces are set to empty, so values from an earlier entry
            // do not stay next to the new ones.
            if (strArray.Length < 1)
            {
                this.ViewModel.ActivationKey1 = string.Empty;
                this.ViewModel.ActivationKey2 = string.Empty;
                this.ViewModel.ActivationKey3 = string.Empty;
                this.ViewModel.ActivationKey4 = string.Empty;
                this.ViewModel.ActivationKey5 = string.Empty;
            }
            else if (strArray.Length < 2)
            {
                this.ViewModel.ActivationKey1 = strArray[0].ExceptBlanks();
                this.ViewModel.ActivationKey2 = string.Empty;
                this.ViewModel.ActivationKey3 = string.Empty;
                this.ViewModel.ActivationKey4 = string.Empty;
                this.ViewModel.ActivationKey5 = string.Empty;
            }
            else if (strArray.Length < 3)
            {
                this.ViewModel.ActivationKey1 = strArray[0].ExceptBlanks();
                this.ViewModel.ActivationKey2 = strArray[1].ExceptBlanks();
                this.ViewModel.ActivationKey3 = string.Empty;
                this.ViewModel.ActivationKey4 = string.Empty;
                this.ViewModel.ActivationKey5 = string.Empty;
            }
            else if (strArray.Length < 4)
            {
                this.ViewModel.ActivationKey1 = strArray[0].ExceptBlanks();
                this.ViewModel.ActivationKey2 = strArray[1].ExceptBlanks();
                this.ViewModel.ActivationKey3 = strArray[2].ExceptBlanks();
                this.ViewModel.ActivationKey4 = string.Empty;
                this.ViewModel.ActivationKey5 = string.Empty;
            }
            else if (strArray.Length < 5)
            {
                this.ViewModel.ActivationKey1 = strArray[0].ExceptBlanks();
                this.ViewModel.ActivationKey2 = strArray[1].ExceptBlanks();
                this.ViewModel.ActivationKey3 = strArray[2].ExceptBlanks();
                this.ViewModel.ActivationKey4 = strArray[3].ExceptBlanks();
                this.ViewModel.ActivationKey5 = string.Empty;
            }
            else 
            {
                // With five or more pieces, only the first five are used and the rest are ignored.
                this.ViewModel.ActivationKey1 = strArray[0].ExceptBlanks();
                this.ViewModel.ActivationKey2 = strArray[1].ExceptBlanks();
                this.ViewModel.ActivationKey3 = strArray[2].ExceptBlanks();
                this.ViewModel.ActivationKey4 = strArray[3].ExceptBlanks();
                this.ViewModel.ActivationKey5 = strArray[4].ExceptBlanks();
            }

            // Cancelling stops the raw clipboard text from going into the focused box; the split
            // values reach the view through the view model.
            e.CancelCommand();
            e.Handled = true;  
        }
        private void OnPasteForLicenceNumber(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText) return;
            // Get the text data:
            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
            // This branch returns without cancelling, so the default paste handles a null text
            // value.
            if (text == null)
            {
                return;
            }
            else
            {
                char[] splitter = {'-'};
                string[] strArray = text.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                // Text made only of dashes, such as "---", gives no pieces and clears all four
                // licence fields.
                if (strArray.Length < 1)
                {
                    this.ViewModel.LicenceNumber4 = string.Empty;
                    this.ViewModel.LicenceNumber3 = string.Empty;
                    this.ViewModel.LicenceNumber2 = string.Empty;
                    this.ViewModel.LicenceNumber1 = string.Empty;
                }
                else if (strArray.Length < 2)
                {
                    this.ViewModel.LicenceNumber1 = strArray[0].ExceptBlanks();
                    this.ViewModel.LicenceNumber4 = string.Empty;
                    this.ViewModel.LicenceNumber3 = string.Empty;
                    this.ViewModel.LicenceNumber2 = string.Empty;
                }
                else if (strArray.Length < 3)
                {
                    this.ViewModel.LicenceNumber1 = strArray[0].ExceptBlanks();
                    this.ViewModel.LicenceNumber2 = strArray[1].ExceptBlanks();
                    this.ViewModel.LicenceNumber4 = string.Empty;
                    this.ViewModel.LicenceNumber3 = string.Empty;
                }
                else if (strArray.Length < 4)
                {
                    this.ViewModel.LicenceNumber1 = strArray[0].ExceptBlanks();
                    this.ViewModel.LicenceNumber2 = strArray[1].ExceptBlanks();
                    this.ViewModel.LicenceNumber3 = strArray[2].ExceptBlanks();
                    this.ViewModel.LicenceNumber4 = string.Empty;
                }
                else 
                {
                    // The last branch covers four or more pieces; anything after the fourth is
                    // dropped.
                    this.ViewModel.LicenceNumber1 = strArray[0].ExceptBlanks();
                    this.ViewModel.LicenceNumber2 = strArray[1].ExceptBlanks();
                    this.ViewModel.LicenceNumber3 = strArray[2].ExceptBlanks();
                    this.ViewModel.LicenceNumber4 = strArray[3].ExceptBlanks();
                }
                e.CancelCommand();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A read-only view of the view model that doBinding created.
        /// </summary>
        public LicenceInputViewModel ViewModel
        {
            get { return _viewmodel; }
        }
        LicenceInputViewModel _viewmodel = null;

        #endregion

        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            // Control goes back to the licence panel, which rebuilds its content for the status
            // state.
            ViewUtils.WPFWindow().licencePanel.initChildrenView(LicenceViewModelBase.STATUS_FIELD);
        }
    }
  }
