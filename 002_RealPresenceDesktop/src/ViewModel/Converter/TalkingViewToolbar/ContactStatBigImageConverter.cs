/*
 * Converts a ContactStatus into the pack URI of a large 9x29 presence icon from
 * Resources/Icons/IM, one file for each of the five tested statuses, with Busy mapped to the
 * meeting_busy file.
 */
using System;
using System.Windows.Data;
using System.Windows;
using RealPresenceDesktop.Utilities;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar
{
    class ContactStatBigImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws for null or non-ContactStatus values, and any status outside the
            // five tested members leaves res null, so the method returns null.
            ContactStatus val = (ContactStatus) value;
            string res = null;
            if (val == ContactStatus.Offline)
            {
                res = "pack://application:,,,/Resources/Icons/IM/offline_big_9x29.png";
            }
            else if (val == ContactStatus.Available)
            {
                res = "pack://application:,,,/Resources/Icons/IM/available_big_9x29.png";
            }
            else if (val == ContactStatus.Busy)
            {
                res = "pack://application:,,,/Resources/Icons/IM/meeting_busy_big_9x29.png";
            }
            else if (val == ContactStatus.Away)
            {
                res = "pack://application:,,,/Resources/Icons/IM/away_big_9x29.png";
            }
            else if (val == ContactStatus.UnKnown)
            {
                res = "pack://application:,,,/Resources/Icons/IM/unknown_big_9x29.png";
            }

            return res;
        }

        /// <summary>
        /// Always throws, so only one-way bindings can use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
