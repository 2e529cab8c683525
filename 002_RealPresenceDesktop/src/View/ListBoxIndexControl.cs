/*
 * The constructor builds a one-column UniformGrid of 27 small buttons, # and then A to Z. Each
 * button's Click and MouseEnter are passed on through this control's two events. The sender is the
 * letter's button, so handlers read the letter from its Content. Nothing is raised when no handler
 * is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Letter index beside a contact list: one button per initial (# then A to Z). A click or a
    /// hover is passed on with the letter's button as sender.
    /// </summary>
    public class ListBoxIndexControl : UserControl
    {
        private static readonly string[] _letters =
        {
            "#", "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
            "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"
        };

        public event RoutedEventHandler IndexButtonClicked;

        public event RoutedEventHandler IndexButtonMouseOver;

        public ListBoxIndexControl()
        {
            UniformGrid panel = new UniformGrid();
            // With one column the letters stack vertically and share the control's height equally.
            panel.Columns = 1;
            foreach (string letter in _letters)
            {
                Button button = new Button();
                button.Content = letter;
                button.Padding = new Thickness(0);
                button.FontSize = 10;
                button.Click += new RoutedEventHandler(indexButton_Click);
                button.MouseEnter += new MouseEventHandler(indexButton_MouseEnter);
                panel.Children.Add(button);
            }
            this.Content = panel;
        }

        private void indexButton_Click(object sender, RoutedEventArgs e)
        {
            if (IndexButtonClicked != null)
            {
                IndexButtonClicked(sender, e);
            }
        }

        private void indexButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IndexButtonMouseOver != null)
            {
                // MouseEventArgs derives from RoutedEventArgs, so the hover is passed on through a
                // RoutedEventHandler with the original sender.
                IndexButtonMouseOver(sender, e);
            }
        }
    }
}
