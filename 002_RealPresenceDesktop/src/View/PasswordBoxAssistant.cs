using System.Windows;
using System.Windows.Controls;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// PasswordBox.Password cannot be bound (it is no dependency property, so the password is not
    /// kept where bindings could read it). This attached property stands in for it:
    /// local:PasswordBoxAssistant.BoundPassword="{Binding Password, Mode=TwoWay}" keeps the box and
    /// the view model's password the same in both directions.
    /// </summary>
    public static class PasswordBoxAssistant
    {
        public static readonly DependencyProperty BoundPasswordProperty =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBoundPasswordChanged));

        /// <summary>
        /// Set while the box itself writes the property, so the change is not written back into it.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxAssistant),
                new PropertyMetadata(false));

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPasswordProperty, value);
        }

        /// <summary>
        /// The view model's value reaches the box; the box's typing handler is attached on the
        /// first value. The default is null, so the first value the binding delivers (an empty
        /// string at least) counts as a change.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;
            if (box == null)
            {
                return;
            }
            box.PasswordChanged -= PasswordBox_PasswordChanged;
            if (!(bool)box.GetValue(IsUpdatingProperty))
            {
                box.Password = (string)e.NewValue ?? string.Empty;
            }
            box.PasswordChanged += PasswordBox_PasswordChanged;
        }

        private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            box.SetValue(IsUpdatingProperty, true);
            SetBoundPassword(box, box.Password);
            box.SetValue(IsUpdatingProperty, false);
        }
    }
}
