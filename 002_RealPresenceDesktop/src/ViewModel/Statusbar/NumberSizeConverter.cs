/*
 * Shortens a bound string for display: any string longer than 15 characters becomes its first 15
 * characters plus "...", so a 20-character number comes out as 18 characters. Null passes through
 * unchanged, and ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Statusbar
{
    public class NumberSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string fullNumber = string.Empty;

            if (value != null)
            {
                // A non-string value throws InvalidCastException here.
                fullNumber = (string)value;

                if (fullNumber.Length > 15)
                {
                    fullNumber = fullNumber.Substring(0, 15) + "...";
                }
            }
            else
            {
                return value;
            }

            return fullNumber;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
