/*
 * Message box whose Buttons property shows a subset of its four buttons and picks the default one.
 * Each button stores its MessageBoxResult and closes the window, and the caller reads Result
 * afterwards.
 */
using System.Windows;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// The client's message box: a title, a message and the buttons of a MessageBoxButton choice.
    /// Result is None when the box is closed without a button.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        private MessageBoxButton _buttons = MessageBoxButton.OK;
        private MessageBoxResult _result = MessageBoxResult.None;

        public CustomMessageBox()
        {
            InitializeComponent();
            // Runs the setter, so the OK-only layout is applied even though the field already
            // holds OK.
            Buttons = MessageBoxButton.OK;
        }

        public MessageBoxButton Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                btnOK.Visibility = (value == MessageBoxButton.OK || value == MessageBoxButton.OKCancel) ? Visibility.Visible : Visibility.Collapsed;
                btnCancel.Visibility = (value == MessageBoxButton.OKCancel || value == MessageBoxButton.YesNoCancel) ? Visibility.Visible : Visibility.Collapsed;
                btnYes.Visibility = (value == MessageBoxButton.YesNo || value == MessageBoxButton.YesNoCancel) ? Visibility.Visible : Visibility.Collapsed;
                // No is shown exactly when Yes is, for YesNo and YesNoCancel.
                btnNo.Visibility = btnYes.Visibility;
                // Yes and OK are never visible together, so at most one is default. For example,
                // OKCancel shows OK and Cancel, with OK as the default.
                btnYes.IsDefault = btnYes.Visibility == Visibility.Visible;
                btnOK.IsDefault = btnOK.Visibility == Visibility.Visible;
            }
        }

        public MessageBoxResult Result
        {
            get { return _result; }
        }

        private void Answer(MessageBoxResult result)
        {
            // Set before Close, so the value is in place when the caller reads it after the window
            // closes.
            _result = result;
            Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.Yes);
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.No);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.OK);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.Cancel);
        }
    }
}
