using System;
using System.Globalization;
using System.Windows.Data;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Converter.CCE
{
    /// <summary>
    /// The room microphone button's tooltip from its mute state: muted offers to unmute, otherwise
    /// to mute. A value that is not a boolean counts as not muted.
    /// </summary>
    public class CCEMicMuteToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isMuted = value is bool && (bool)value;
            return StringUtils.GetString(isMuted ? "RPD_TOOLBAR_UNMUTEMIC" : "RPD_TOOLBAR_MUTEMIC");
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
