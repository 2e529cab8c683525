/*
 * Returns an image path rather than a color: a pack URI string chosen by the parameter name and
 * whether the bound flag is pressed. Each FECC direction, zoom and center parameter has one image
 * for the pressed state and one for normal. The "DTMF" and "FECC" parameters, and any unrecognized
 * parameter, give null. Converting back always gives null.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace RealPresenceDesktop.ViewModel.Converter.DTMF
{
    public class BoolToColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is cast directly, so it must be a bool.
            bool isClicked = (bool)value;
            string path = null;
            // The parameter is compared with string Equals, so the names must match exactly,
            // including case.
            if (parameter.Equals("DTMF"))
            {
            }
            else if (parameter.Equals("FECC"))
            {
            }
            else if (parameter.Equals("FECC_Left"))
            {
                // For example, FECC_Left with true gives the left_clicked image, and with false
                // gives left_28x52.
                if (isClicked)
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/left_clicked_71x107.png";
                }
                else
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/left_28x52.png";
                }
            }
            else if (parameter.Equals("FECC_Top"))
            {
                if (isClicked)
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/up_clicked_107x71.png";
                }
                else
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/up_52x30.png";
                }
            }
            else if (parameter.Equals("FECC_Right"))
            {
                if (isClicked)
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/right_clicked_71x107.png";
                }
                else
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/right_28x52.png";
                }
            }
            else if (parameter.Equals("FECC_Bottom"))
            {
                if (isClicked)
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/down_clicked_107x71.png";
                }
                else
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/down_52x30.png";
                }
            }
            else if (parameter.Equals("FECC_ZoomIn"))
            {
                if (isClicked)
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/zoom-in_clicked_114x56.png";
                }
                else
                {
                    // The normal zoom images have names with a space, while the pressed ones use a
                    // hyphen; the path must match the resource name exactly.
                    path = "pack://application:,,,/Resources/Icons/FECC/zoom in_114x56.png";
                }
            }
            else if (parameter.Equals("FECC_ZoomOut"))
            {
                if (isClicked)
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/zoom-out_clicked_114x56.png";
                }
                else
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/zoom out_114x56.png";
                }
            }
            else if (parameter.Equals("FECC_Center"))
            {
                if (isClicked)
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/circle_clicked_118x118.png";
                }
                else
                {
                    path = "pack://application:,,,/Resources/Icons/FECC/circle_normal_92x92.png";
                }
            }

            // Null is returned for DTMF, FECC and unknown parameters, so the bound image gets no
            // source.
            return path;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported, so it always returns null.
            return null;
        }

        #endregion
    }
}
