/*
 * Maps a contact presence status to a pack URI string naming a small status icon, for use in WPF
 * bindings. Convert unboxes the bound value and picks one of five resource paths by comparing it
 * with each status in turn. ConvertBack throws, so bindings must run one way only.
 */
using System;
using System.Text;

namespace RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar
{
    class ContactStatItemImageConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strImage = null;
            // Unboxing requires a boxed ContactStatus: null throws NullReferenceException and any
            // other type throws InvalidCastException.
            Utilities.ContactStatus enStatus = (RealPresenceDesktop.Utilities.ContactStatus)value;
            if (enStatus == Utilities.ContactStatus.Offline)
            {
                strImage = "pack://application:,,,/Resources/Icons/IM/offline_select_3x15.png";
            }
            else if (enStatus == Utilities.ContactStatus.Available)
            {
                strImage = "pack://application:,,,/Resources/Icons/IM/available_select_3x15.png";
            }
            else if (enStatus == Utilities.ContactStatus.Busy)
            {
                strImage = "pack://application:,,,/Resources/Icons/IM/busy_select_3x15.png";
            }
            else if (enStatus == Utilities.ContactStatus.Away)
            {
                strImage = "pack://application:,,,/Resources/Icons/IM/away_select_3x15.png";
            }
            else if (enStatus == Utilities.ContactStatus.UnKnown)
            {
                strImage = "pack://application:,,,/Resources/Icons/IM/unknown_small_4x26.png";
            }

            // Still null for any status outside the five tested values.
            return strImage;
        }

        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any write from the target back to the source raises here.
            throw new NotSupportedException();
        }

        #endregion
    }
}
