/*
 * Turns a contact presence status into a localized tooltip string for WPF bindings. Each of the
 * four named statuses maps to its own resource key, and any other value falls back to the
 * unknown-status key. Conversion runs one way only; ConvertBack throws.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Converter.LDAP
{
      class BuddyStatusDescriptionConverter : IValueConverter
      {

            #region IValueConverter Members


            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                  // The unboxing cast throws if the bound value is null or is not a boxed
                  // ContactStatus, so the binding source must supply that enum type.
                  ContactStatus contactStatus = (ContactStatus)value;

                  String ret = String.Empty;
                  switch (contactStatus)
                  {
                        case ContactStatus.Available:
                              ret = StringUtils.GetString("RPD_CHAT_STATUS_AVAILABLE_TOOLTIPS");
                              break;
                        case ContactStatus.Away:
                              ret = StringUtils.GetString("RPD_CHAT_STATUS_AWAY_TOOLTIPS");
                              break;
                        case ContactStatus.Busy:
                              ret = StringUtils.GetString("RPD_CHAT_STATUS_BUSY_TOOLTIPS");
                              break;
                        case ContactStatus.Offline:
                              ret = StringUtils.GetString("RPD_CHAT_STATUS_OFFLINE_TOOLTIPS");
                              break;
                        // Catches any value outside the four named members, such as an undefined
                        // integer cast to ContactStatus, so a string is always returned.
                        default:
                              ret = StringUtils.GetString("RPD_CHAT_STATUS_UNKNOWN_TOOLTIPS");
                              break;

                  }

                  return ret;
            }

            object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                  throw new NotSupportedException();
            }

            #endregion
      }
}
