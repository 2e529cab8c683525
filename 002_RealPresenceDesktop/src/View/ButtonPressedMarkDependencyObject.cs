/*
 * Declares an attached boolean property, ButtonPressedMark, defaulting to false, which any
 * DependencyObject can carry and which XAML or code reads and writes through the static Get and
 * Set accessors.
 */
using System.Windows;

namespace RealPresenceDesktop.View
{
  internal class ButtonPressedMarkDependencyObject : DependencyObject
  {
    public static readonly DependencyProperty ButtonPressedMarkProperty =
      DependencyProperty.RegisterAttached("ButtonPressedMark", typeof(bool), typeof(ButtonPressedMarkDependencyObject),
        new FrameworkPropertyMetadata(false));

    public static bool GetButtonPressedMark(DependencyObject obj)
    {
      return (bool)obj.GetValue(ButtonPressedMarkProperty);
    }

    public static void SetButtonPressedMark(DependencyObject obj, bool value)
    {
      obj.SetValue(ButtonPressedMarkProperty, value);
    }
  }
}
