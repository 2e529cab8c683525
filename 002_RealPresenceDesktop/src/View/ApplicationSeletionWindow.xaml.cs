/*
 * Window code-behind whose constructor wires a left-button handler that calls DragMove, so
 * pressing the left mouse button on the window lets the user drag it around the screen.
 */
using System.Windows;

namespace RealPresenceDesktop.View
{
  /// <summary>
  /// Interaction logic for ApplicationSeletionWindow.xaml
  /// </summary>
  public partial class ApplicationSeletionWindow : Window
  {
    /// <summary>
    /// ApplicationSeletionWindow Constructor
    /// </summary>
    public ApplicationSeletionWindow()
    {
      InitializeComponent();

      this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ApplicationSeletionWindow_MouseLeftButtonDown);
    }

    private void ApplicationSeletionWindow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      this.DragMove();
    }
  }
}
