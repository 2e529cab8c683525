using System;
using System.Globalization;
using System.Windows.Data;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Converter.CCE
{
    /// <summary>
    /// The record button's tooltip from whether the meeting is being recorded: recording offers
    /// to stop, otherwise to start. A value that is not a boolean counts as not recording.
    /// </summary>
    public class CCERecordingStateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isRecording = value is bool && (bool)value;
            return StringUtils.GetString(isRecording ? "RPD_CCE_TOOLBAR_STOP_RECORDING" : "RPD_CCE_TOOLBAR_START_RECORDING");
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
