/*
 * Popup window that places itself in the bottom-right corner of the screen's work area, stays
 * above other windows, has no taskbar entry, and closes when its OK button is clicked.
 */
using System.Windows;

namespace RealPresenceDesktop.View
{
  /// <summary>
  /// Interaction logic for BadSpeakerPopupWindow.xaml
  /// </summary>
  public partial class BadSpeakerPopupWindow : Window
  {
    public BadSpeakerPopupWindow()
    {
      InitializeComponent();

      Rect workingArea = SystemParameters.WorkArea;
      Left = workingArea.Right - this.Width;
      Top = workingArea.Bottom - this.Height;

      Topmost = true;
      ShowInTaskbar = false;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
