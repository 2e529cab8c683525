using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// A text box for an IPv4 address: it takes digits and dots only. Whether the address is
    /// well formed (four numbers of 0 to 255) is checked by its users when the box loses focus.
    /// </summary>
    public class IPTextBox : TextBox
    {
        /// <summary>
        /// Editing and moving keys pass; a digit or a dot passes unless Shift turns it into a
        /// symbol; any other key is swallowed. Under an IME the real key is in ImeProcessedKey.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            Key key = e.Key == Key.ImeProcessed ? e.ImeProcessedKey : e.Key;
            e.Handled = !IsAllowedKey(key, e.KeyboardDevice.Modifiers);
            base.OnPreviewKeyDown(e);
        }

        private static bool IsAllowedKey(Key key, ModifierKeys modifiers)
        {
            switch (key)
            {
                case Key.Tab:
                case Key.Return:
                case Key.Back:
                case Key.Delete:
                case Key.Left:
                case Key.Right:
                case Key.Home:
                case Key.End:
                    return true;
                case Key.Decimal:
                    return true;
                case Key.OemPeriod:
                    return modifiers != ModifierKeys.Shift;
            }
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                return true;
            }
            if (key >= Key.D0 && key <= Key.D9)
            {
                return modifiers != ModifierKeys.Shift;
            }
            // Copy, cut, paste and select all go through; pasted text is checked below.
            if ((modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && (key == Key.C || key == Key.V || key == Key.X || key == Key.A))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pasted or dropped text bypasses the key filter: an insertion that brings in anything
        /// but digits and dots is taken out again, the caret left where it was inserted.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            foreach (TextChange change in e.Changes)
            {
                if (change.AddedLength <= 0 || change.Offset + change.AddedLength > this.Text.Length)
                {
                    continue;
                }
                string added = this.Text.Substring(change.Offset, change.AddedLength);
                foreach (char c in added)
                {
                    if ((c < '0' || c > '9') && c != '.')
                    {
                        this.Text = this.Text.Remove(change.Offset, change.AddedLength);
                        Select(change.Offset, 0);
                        return;
                    }
                }
            }
            base.OnTextChanged(e);
        }
    }
}
