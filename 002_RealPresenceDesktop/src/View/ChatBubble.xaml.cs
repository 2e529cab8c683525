/*
 * User control code-behind that holds a chat message string and copies it to the clipboard from a
 * click handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for ChatBubble.xaml
    /// </summary>
    public partial class ChatBubble : UserControl
    {
        public string Message { get; set; }

        public ChatBubble()
        {
            InitializeComponent();
        }

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
             // Copies the Message property, so callers must set it first; Clipboard.SetText throws
             // on null.
             Clipboard.SetText(Message);
        }
    }
}
