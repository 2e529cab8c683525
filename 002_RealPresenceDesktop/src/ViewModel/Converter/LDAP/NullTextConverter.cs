using System;
using System.Windows.Data;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Converter.LDAP
{
      /// <summary>
      /// Shows the "(null)" that contacts and devices hold for an empty field as empty text, and
      /// stores a field left empty as "(null)" again.
      /// </summary>
      class NullTextConverter : IValueConverter
      {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                  return "(null)".Equals(value) ? string.Empty : value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                  return string.IsNullOrEmpty(value as string) ? "(null)" : value;
            }
      }
}
