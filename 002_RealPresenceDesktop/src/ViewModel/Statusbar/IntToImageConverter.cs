/*
 * Turns an integer state code from a WPF binding into a string: a pack URI for a status bar image,
 * or a colour string for a foreground. The ConverterParameter picks the mapping. "IndicatorImage"
 * picks the indicator icons, "LeftButtonImage" and "RightButtonImage" share the button mapping,
 * and "MyNumber" picks the text colour. Conversion runs one way only, and ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Statusbar
{
    public class IntToImageConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter casts to null and falls to the default case. A null value fails the
            // unboxing cast to int, and a non-int value throws InvalidCastException.
            string converterName = (string)parameter;
            int imageIndex = (int)value;
            string image = "";

            switch (converterName)
            {
                case "IndicatorImage":
                    image = indicatorImage(imageIndex);
                    break;

                case "LeftButtonImage":
                    image = buttonImage(imageIndex);
                    break;

                case "RightButtonImage":
                    image = buttonImage(imageIndex);
                    break;

                case "MyNumber":
                    image = myNumberForeground(imageIndex);
                    break;

                // A parameter name matching no case returns the empty string.
                default:
                    break;
            }

            return image;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Compares the index with StatusbarIndicatorImage values and returns a 20x20 icon URI. New
        /// and Failed map to the same icon, and any other index returns the empty string.
        /// </summary>
        private string indicatorImage(int index)
        {
            string img = "";

            switch (index)
            {
                case (int)StatusbarIndicatorImage.Normal:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_normal_20x20.png";
                    break;
                case (int)StatusbarIndicatorImage.Problem:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_problem_20x20.png";
                    break;
                case (int)StatusbarIndicatorImage.New:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_not_work_20x20.png";
                    break;
                case (int)StatusbarIndicatorImage.Failed:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_not_work_20x20.png";
                    break;
                default:
                    break;
            }

            return img;
        }

        /// <summary>
        /// Unlike indicatorImage, an index matching no StatusbarButtonImage value falls back to the
        /// normal 134x24 image instead of the empty string.
        /// </summary>
        private string buttonImage(int index)
        {
            string img = "";

            switch (index)
            {
                case (int)StatusbarButtonImage.Normal:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_normal_134x24.png";
                    break;
                case (int)StatusbarButtonImage.Mouse_Over:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_hover_134x24.png";
                    break;
                case (int)StatusbarButtonImage.Selected:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_click_134x24.png";
                    break;
                default:
                    img = "pack://application:,,,/Resources/Icons/Statusbar/info_normal_134x24.png";
                    break;
            }

            return img;
        }

        /// <summary>
        /// Returns an #AARRGGBB colour string, keyed on StatusbarButtonImage values. Mouse_Over
        /// gives the fully opaque "#FF00BCF2". Selected gives "#3A1BDAFF", whose alpha byte 0x3A
        /// (58 of 255) makes it about 23% opaque. Normal and any other index give opaque white.
        /// </summary>
        private string myNumberForeground(int index)
        {
            string foreground = "#FFFFFFFF";

            switch (index)
            {
                case (int)StatusbarButtonImage.Mouse_Over:
                    foreground = "#FF00BCF2";
                    break;
                case (int)StatusbarButtonImage.Selected:
                    foreground = "#3A1BDAFF";
                    break;

                default:
                    foreground = "#FFFFFFFF";
                    break;
            }

            return foreground;
        }
    }
}
