/*
 * Maps an EChannelStat value to one of six signal icon pack URIs: COMMON and WORSE pick the L2 and
 * L1 files, and their _ENCRYPT partners add the _Locked suffix. GOOD_ENCRYPT picks L3_Locked, and
 * every value not tested falls to the unlocked L3 file.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RealPresenceDesktop.View;
using RealPresenceDesktop.Utilities;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar
{
    class ChannelStatImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws on null or on a boxed value of another type; the parameter and
            // culture are not used.
            EChannelStat val = (EChannelStat)value;

            string res = null;
            if (val == EChannelStat.COMMON)
            {
                res = "pack://application:,,,/Resources/Icons/TalkingToolbar/Signal_L2.png";
            }
            else if (val == EChannelStat.COMMON_ENCRYPT)
            {
                res = "pack://application:,,,/Resources/Icons/TalkingToolbar/Signal_L2_Locked.png";
            }
            else if (val == EChannelStat.WORSE)
            {
                res = "pack://application:,,,/Resources/Icons/TalkingToolbar/Signal_L1.png";
            }
            else if (val == EChannelStat.WORSE_ENCRYPT)
            {
                res = "pack://application:,,,/Resources/Icons/TalkingToolbar/Signal_L1_Locked.png";
            }
            else if (val == EChannelStat.GOOD_ENCRYPT)
            {
                res = "pack://application:,,,/Resources/Icons/TalkingToolbar/Signal_L3_Locked.png";
            }
            else
            {
                // Catch-all branch: any value not tested above, including integers outside the
                // declared members, gets the unlocked L3 icon, so every call returns a non-null
                // URI.
                res = "pack://application:,,,/Resources/Icons/TalkingToolbar/Signal_L3.png";
            }

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Write-back is not supported; a two-way binding that pushes a value back gets this
            // exception.
            throw new NotImplementedException();
        }
    }
}
