/*
 * Picks the foreground brush for music-mode calibration text from a MusicModeCalibrateInfoColor
 * value. Normal is white, NeedReCalibrate is opaque red, Complete is opaque green, and any other
 * value gets a transparent brush. It is one-way; ConvertBack throws.
 */
using System;
using System.Windows.Data;
using RealPresenceDesktop.ViewModel.Setting;
using System.Windows.Media;
using System.Windows;

namespace RealPresenceDesktop.ViewModel.Converter.MusicMode
{
    public class CalibrateInfoForegroundConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the value is null or not a MusicModeCalibrateInfoColor.
            MusicModeCalibrateInfoColor mode = (MusicModeCalibrateInfoColor)value;
            Brush ret = null;
            switch (mode)
            {
                case MusicModeCalibrateInfoColor.Normal:
                    // Brushes.White is a shared, frozen brush, so callers must not try to modify
                    // the returned instance.
                    ret = Brushes.White;
                    break;
                case MusicModeCalibrateInfoColor.NeedReCalibrate:
                    ret = new SolidColorBrush(new System.Windows.Media.Color() { A = 0xff, R = 0xCC, G = 0x0F, B = 0x0F });
                    break;
                case MusicModeCalibrateInfoColor.Complete:
                    ret = new SolidColorBrush(new System.Windows.Media.Color() { A = 0xff, R = 0x09, G = 0xAC, B = 0x09 });
                    break;
                default:
                    // A default Color has alpha 0, so unknown values render the text fully
                    // transparent rather than failing.
                    ret = new SolidColorBrush(new System.Windows.Media.Color());
                    break;
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
