using System;
using System.Globalization;
using System.Windows.Data;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar
{
    /// <summary>
    /// The whiteboard button's tooltip from whether the whiteboard is shown: shown offers to close
    /// it, hidden offers to open it. A value that is not a boolean counts as hidden.
    /// </summary>
    public class WhiteBoardButtonToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isVisible = value is bool && (bool)value;
            return StringUtils.GetString(isVisible ? "RPD_TOOLBAR_CLOSEWHITEBOARD" : "RPD_TOOLBAR_OPENWHITEBOARD");
        }

        /// <summary>
        /// The tooltip text never writes back, so the source keeps its value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
