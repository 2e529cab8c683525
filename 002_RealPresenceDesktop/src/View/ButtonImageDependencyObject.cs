using System;
using System.Windows;
using System.Windows.Media;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Attached pictures of a button: Image, the picture shown, and ImageUri, the picture of its
    /// pressed state. Button templates read them.
    /// </summary>
    public class ButtonImageDependencyObject : DependencyObject
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(ButtonImageDependencyObject),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ImageUriProperty =
            DependencyProperty.RegisterAttached("ImageUri", typeof(Uri), typeof(ButtonImageDependencyObject),
                new FrameworkPropertyMetadata(null));

        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        public static void SetImageUri(DependencyObject obj, Uri value)
        {
            obj.SetValue(ImageUriProperty, value);
        }
    }
}
