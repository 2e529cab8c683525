 /*
  * Drives a dial-pad user control in which on-screen key buttons edit the number text box at the
  * caret. Edits to the dialled address are checked against two special codes; each code toggles a
  * view-model setting and shows a popup. The constructor wires the view model in as DataContext
  * right after InitializeComponent. Each time the panel loads, or its enabled or visible state
  * changes, ResetDialPadPanel puts keyboard focus back in the number field and makes the call
  * button the default. Key clicks go through button_Clicked to appendNumber or removeNumber, which
  * rebuild the text around the caret.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;
using DialPadPanelViewModel = RealPresenceDesktop.ViewModel.DialPadPanelViewModel;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for DiapadPanel.xaml
    /// </summary>
    public partial class DialPadPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Cached view model, returned by the ViewModel property and used by CallAddress and the
        /// special-code check in inputNumberField_TextChanged.
        /// </summary>
        private                 DialPadPanelViewModel _viewmodel = null;
        private                 System.Windows.Visibility _previousCallTypeSwitcherVisibility;

        public DialPadPanel()
        {
            // Must run before doBinding, because CanCallIndicatorProxy and the other named
            // elements exist only once the XAML is loaded.
            InitializeComponent();

            this.doBinding();
            this.doInit();
            this.registerEvents();
        }

        private void doInit()
        {
        }

        private void doBinding()
        {
            // The panel, the cached field and the indicator proxy each get the result of their own
            // getDialPadPanelViewModel call.
            DataContext = DialPadPanelViewModel.getDialPadPanelViewModel();
            _viewmodel = DialPadPanelViewModel.getDialPadPanelViewModel();

            CanCallIndicatorProxy.DataContext = DialPadPanelViewModel.getDialPadPanelViewModel();
        }

        private void registerEvents()
        {
            this.Loaded += new System.Windows.RoutedEventHandler(DialPadPanel_Loaded);
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(DialPadPanel_IsEnabledChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(DialPadPanel_IsVisibleChanged);
        }

        /// <summary>
        /// The reset is queued with BeginInvoke so it runs after the dispatcher has finished
        /// handling the visibility change, with the main window from ViewUtils as the focus scope.
        /// </summary>
        private void DialPadPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ResetDialPadPanel(ViewUtils.WPFWindow());
                }));
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

        private void DialPadPanel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ResetDialPadPanel(ViewUtils.WPFWindow());
            }));
        }

        /// <summary>
        /// On load the panel itself is the focus scope. The visibility and enabled handlers pass
        /// the window instead.
        /// </summary>
        private void DialPadPanel_Loaded(object sender, RoutedEventArgs e)
        {
            this.ResetDialPadPanel( this );
        }

        /// <summary>
        /// Focus is only moved when the panel is both enabled and visible. IsDefault is set in
        /// every case, so Enter activates the call button even if focus was not moved.
        /// </summary>
        public void                         ResetDialPadPanel(DependencyObject focusRangeElement)
        {
            if(!this.inputNumberField.Focusable)
            {
                this.inputNumberField.Focusable = true;
            }
            if (this.IsEnabled && this.IsVisible)
            {
                FocusManager.SetFocusedElement(focusRangeElement, this.inputNumberField);

                LogManager.Debug("~~~~~~ Set focus to dialpad input number textbox");
            }

            this.callButton.IsDefault = true;
        }


        /// <summary>
        /// Inserts str at the caret and replaces any selection first. For example, with text
        /// "12345" and "34" selected from index 2, the text becomes "125" with caret 2, and
        /// pressing "9" gives "1295".
        /// </summary>
        private bool                 appendNumber(string str)
        {
            bool result = false;
            string selected_text = this.inputNumberField.SelectedText;
            int caretIndex = this.inputNumberField.CaretIndex;
            string originalText = this.inputNumberField.Text;

            // Input is refused once the field already holds 60 or more characters, so the length
            // can never go past 60 through this path.
            if (originalText.Length >= 60)                                     //最多输入60个字符
                return result;
            if (selected_text.Length > 0)
            {
                //如果选中了某些字符，则先清空这些字符
                caretIndex = this.inputNumberField.SelectionStart;
                originalText = originalText.Remove(caretIndex, selected_text.Length);
            }
            // Splits the text at the caret. For "123" with caret 1 and key "9", the prefix is "19"
            // and the suffix is "23", giving "1923".
            string prefix = originalText.Substring(0, caretIndex);
            string suffix = originalText.Substring(caretIndex, originalText.Length - caretIndex);
            prefix += str;
            this.inputNumberField.Text = prefix + suffix;
            this.inputNumberField.Select(prefix.Length, 0);                 //选中光标的位置
            this.inputNumberField.Focus();                                  //获取焦点
            //将光标定位在竖线的后面
            this.inputNumberField.SelectionStart = this.inputNumberField.Text.Length;

            return result;
        }
        /// <summary>
        /// Works like a backspace key: a selection is deleted as a whole, otherwise one character
        /// before the caret is removed, and at caret 0 nothing changes apart from focus.
        /// </summary>
        private bool                 removeNumber()
        {
            bool result = false;
            int caretIndex = this.inputNumberField.CaretIndex;
            string originalText = this.inputNumberField.Text;
            string selected_text = this.inputNumberField.SelectedText;
            if (selected_text.Length > 0)
            {
                //如果选中了某些字符，则先清空这些字符
                caretIndex = this.inputNumberField.SelectionStart;
                originalText = originalText.Remove(caretIndex, selected_text.Length);
                this.inputNumberField.Text = originalText;
                this.inputNumberField.Select(caretIndex, 0);               //选中光标的位置
                this.inputNumberField.Focus();                                  //获取焦点
            }
            else
            {
                if (caretIndex > 0)
                {
                    // For "1234" with caret 3, the prefix is "12" and the suffix is "4", so the
                    // result is "124" with the caret at 2.
                    string prefix = originalText.Substring(0, caretIndex - 1);
                    string suffix = originalText.Substring(caretIndex, originalText.Length - caretIndex);
                    this.inputNumberField.Text = prefix + suffix;
                    this.inputNumberField.Select(prefix.Length, 0);          //选中光标的位置
                    this.inputNumberField.Focus();                                  //获取焦点
                    return result;
                }
                else
                {
                    this.inputNumberField.Select(0, 0);                 //选中光标的位置
                    this.inputNumberField.Focus();                                  //获取焦点
                }
            }

            return result;
        }
        private bool showKeyboard()
        {
            return false;
        }

        /// <summary>
        /// Senders that are not buttons are ignored. Digits, "." and "#" come from the button
        /// content, while the backspace key is recognised by its trimmed Tag instead.
        /// </summary>
        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;

            if (null == button)
                return;

            string keyValue = button.Content as string;
            switch (keyValue)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case ".":
                case "#":
                    this.appendNumber(keyValue);
                    break;                                                          //拼接数字
            }
            // Tag is checked separately from Content, so a button whose content is a key character
            // and whose tag is the backspace marker would do both.
            if (button.Tag != null && String.Compare("NumberBackspaceButton", button.Tag.ToString().Trim()) == 0)
            {
                this.removeNumber();
            }
           
        }

        private void inputNumberField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The code is read from the view model's CallAddress, not from the text box. A match
            // flips the setting, reports its new state in a popup and then empties the field.
            if("#001#".Equals( this.ViewModel.CallAddress ))
            {
                bool isEnableSDP = ViewModel.ToggleShortenSDP();

                if (isEnableSDP)
                {
                    BadSpeakerPopupWindow popoup = new BadSpeakerPopupWindow();
                    popoup.msgTextBlock.Text = StringUtils.GetString("RPD_ENABLE_SDP_MESSAGE");

                    popoup.Show();
                }
                else
                {
                    BadSpeakerPopupWindow popoup = new BadSpeakerPopupWindow();
                    popoup.msgTextBlock.Text = StringUtils.GetString("RPD_DISABLE_SDP_MESSAGE");

                    popoup.Show();
                }

				// Clearing the field removes the code once it has been acted on. Setting Text here
				// raises TextChanged again.
				inputNumberField.Text = string.Empty;
            }
            else if("#68742#".Equals(this.ViewModel.CallAddress))
            {
                bool isMusicMode = ViewModel.ToggleMusicMode();

                if(isMusicMode)
                {
                    BadSpeakerPopupWindow popoup = new BadSpeakerPopupWindow();
                    popoup.msgTextBlock.Text = StringUtils.GetString("RPD_ENABLE_MUSIC_MODE_MESSAGE");

                    popoup.Show();
                }
                else
                {
                    BadSpeakerPopupWindow popoup = new BadSpeakerPopupWindow();
                    popoup.msgTextBlock.Text = StringUtils.GetString("RPD_DISABLE_MUSIC_MODE_MESSAGE");

                    popoup.Show();
                }

				inputNumberField.Text = string.Empty;
			}
        }

        public DialPadPanelViewModel ViewModel
        {
            get
            {
                return _viewmodel;
            }
        }

        /// <summary>
        /// Forwards to the view model, so callers see the same value that the special-code check in
        /// inputNumberField_TextChanged compares.
        /// </summary>
        public string CallAddress
        {
            get
            {
                return this.ViewModel.CallAddress;
            }
            set
            {
                this.ViewModel.CallAddress = value;
            }
        }
    }
}
