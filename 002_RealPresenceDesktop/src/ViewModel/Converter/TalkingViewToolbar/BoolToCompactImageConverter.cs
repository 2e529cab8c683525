/*
 * Turns a bool into a status-bar icon pack URI, with the binding's ConverterParameter naming the
 * button state the image is for. The parameter picks normal, hover or click, and the bool picks
 * the expand artwork when true or the compact artwork when false, so one bool bound with three
 * parameters yields a matched set of images.
 */
using System;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RealPresenceDesktop.View;
using RealPresenceDesktop.Utilities;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar
{
    class BoolToCompactImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LogManager.Debug("TalkingViewToolbar::BoolToCompactImageConverter enter");
            // Unboxing throws if the bound value is null or is not a bool.
            bool val = (bool)value;

            string res = null;

            // A non-string parameter becomes null here, matches no case and falls to default, so
            // the method returns null; for example "HoverImage" with true gives the expand_hover
            // URI, with false the compact_hover one.
            string imgType = parameter as string;
            switch (imgType)
            {
                case "NormalImage":
                    res = val ? "pack://application:,,,/Resources/Icons/Statusbar/expand_normal_43x24.png" :
                            "pack://application:,,,/Resources/Icons/Statusbar/compact_normal_43x24.png";
                    break;
                case "HoverImage":
                    res = val ? "pack://application:,,,/Resources/Icons/Statusbar/expand_hover_43x24.png" :
                            "pack://application:,,,/Resources/Icons/Statusbar/compact_hover_43x24.png";
                    break;
                case "ClickImage":
                    res = val ? "pack://application:,,,/Resources/Icons/Statusbar/expand_click_43x24.png" :
                            "pack://application:,,,/Resources/Icons/Statusbar/compact_click_43x24.png";
                    break;
                default:
                    break;
            }

            return res;
        }

        /// <summary>
        /// Always throws, so this converter works only in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
