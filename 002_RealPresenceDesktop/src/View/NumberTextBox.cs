/*
 * A TextBox limited to digits. Key presses other than digits, Tab, Return and Back are blocked in
 * OnPreviewKeyDown, including keys that arrive through an IME. Any insertion that leaves the text
 * unable to parse as an Int64 is then removed in OnTextChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace RealPresenceDesktop.View
{
    public class NumberTextBox: TextBox
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Setting Handled to true blocks a key, so every key not allowed by one of these
            // checks is blocked, including arrows and Delete.
            if (e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Back)
            {
                e.Handled = false;
                return;
            }
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }
            // The test compares against Shift alone, so Shift with digit keys is blocked, while a
            // combination such as Ctrl+Shift passes this test.
            if (e.Key >= Key.D0 && e.Key <= Key.D9 && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                e.Handled = false;
                return;
            } 
            // When an IME takes the key, the real key is in ImeProcessedKey, so the same rules are
            // applied to it.
            if (e.Key == Key.ImeProcessed)
            {
                if (e.ImeProcessedKey == Key.Tab || e.ImeProcessedKey == Key.Return || e.ImeProcessedKey == Key.Back)
                {
                    e.Handled = false;
                    return;
                }
                if (e.ImeProcessedKey >= Key.NumPad0 && e.ImeProcessedKey <= Key.NumPad9)
                {
                    e.Handled = false;
                    return;
                }
                if (e.ImeProcessedKey >= Key.D0 && e.ImeProcessedKey <= Key.D9 && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                {
                    e.Handled = false;
                    return;
                }   
                e.Handled = true; 
                return; 
            }
            e.Handled = true;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            TextChange[] changes = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);
            // Only the first change is checked.
            int offset = changes[0].Offset;
            if (changes[0].AddedLength > 0)
            {
                long number = 0;
                // Parsing the whole text also rejects values too large for Int64. For example,
                // adding a digit that makes the text twenty digits long fails to parse and is
                // removed.
                if (!Int64.TryParse(this.Text, out number))
                {
                    if (this.Text.Length >= offset + changes[0].AddedLength )
                    {
                        // For example, Text "12" with "a" pasted at offset 2 becomes "12a". It
                        // fails to parse, Remove(2, 1) restores "12", and the caret is placed at
                        // offset 2.
                        this.Text = this.Text.Remove(offset, changes[0].AddedLength);
                        Select(offset, 0);
                    }  
                }
            }
        }
    }
}
