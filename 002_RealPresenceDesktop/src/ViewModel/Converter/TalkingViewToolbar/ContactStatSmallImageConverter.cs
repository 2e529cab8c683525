/*
 * Gives the same mapping as the big-icon presence converter, but to the 4x26 small files: Offline,
 * Available, Busy, Away and UnKnown each get their own icon, and Busy uses
 * meeting_busy_small_4x26.png.
 */
using System;
using System.Windows.Data;
using System.Windows;
using RealPresenceDesktop.Utilities;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar
{
    class ContactStatSmallImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-ContactStatus value throws on unboxing; a status outside the five
            // branches, such as one cast from an undefined integer, returns null.
            ContactStatus val = (ContactStatus)value;
            string res = null;
            if (val == ContactStatus.Offline)
            {
                res = "pack://application:,,,/Resources/Icons/IM/offline_small_4x26.png";
            }
            else if (val == ContactStatus.Available)
            {
                res = "pack://application:,,,/Resources/Icons/IM/available_small_4x26.png";
            }
            else if (val == ContactStatus.Busy)
            {
                res = "pack://application:,,,/Resources/Icons/IM/meeting_busy_small_4x26.png";
            }
            else if (val == ContactStatus.Away)
            {
                res = "pack://application:,,,/Resources/Icons/IM/away_small_4x26.png";
            }
            else if (val == ContactStatus.UnKnown)
            {
                res = "pack://application:,,,/Resources/Icons/IM/unknown_small_4x26.png";
            }

            return res;
        }

        /// <summary>
        /// Write-back is not supported; any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
