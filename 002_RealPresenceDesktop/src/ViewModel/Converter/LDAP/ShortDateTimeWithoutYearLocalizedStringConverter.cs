/*
 * Formats a DateTime as the current culture's long time without seconds, followed by its short
 * date with the year removed. The year is stripped only when it sits at the start or end of the
 * short date pattern. A pattern with the year in the middle keeps it.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Converter.LDAP
{
      class ShortDateTimeWithoutYearLocalizedStringConverter : IValueConverter
      {

            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                  // Reads CultureInfo.CurrentCulture rather than the binding's culture argument,
                  // and ToString below also formats with the current culture.
                  String shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                  // Leading year, e.g. "yyyy/MM/dd": the loop strips "yyyy" to leave "/MM/dd",
                  // then one more character is cut to give "MM/dd".
                  if (shortDatePattern.StartsWith("y"))
                  {
                        while (shortDatePattern.StartsWith("y"))
                        {
                              shortDatePattern = shortDatePattern.Substring(1);
                        }
                        // Drops exactly one character, the separator next to the year, so a
                        // multi-character separator would leave part of it behind.
                        shortDatePattern = shortDatePattern.Substring(1);
                  }
                  else if (shortDatePattern.EndsWith("y"))
                  {
                        while (shortDatePattern.EndsWith("y"))
                        {
                              shortDatePattern = shortDatePattern.Substring(0, shortDatePattern.Length - 1);
                        }
                        shortDatePattern = shortDatePattern.Substring(0, shortDatePattern.Length - 1);
                  }

                  String tempTime = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                  // Only the literal ":ss" is removed, e.g. "h:mm:ss tt" becomes "h:mm tt".
                  tempTime = tempTime.Replace(":ss", "");

                  // Time comes first, so en-US patterns produce a format like "h:mm tt M/d".
                  String format = String.Format("{0} {1}", tempTime, shortDatePattern);
                  return ((DateTime)value).ToString(format);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                  throw new NotSupportedException();
            }

            #endregion
      }
}
