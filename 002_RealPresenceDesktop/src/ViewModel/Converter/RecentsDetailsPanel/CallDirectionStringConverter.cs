/*
 * Maps a call-history CallDirection to a localized label for the recents details panel and writes
 * a debug log entry for each recognised direction. Both outgoing cases share one resource key, and
 * an unrecognised direction yields null. It is one-way; ConvertBack throws.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Windows;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.CallHistory;


namespace RealPresenceDesktop.ViewModel.Converter.RecentsDetailsPanel
{
      class CallDirectionStringConverter : IValueConverter
      {
            #region IValueConverter Members


            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                  // Unboxing throws if the value is null or is not a boxed CallDirection.
                  CallDirection direction = (CallDirection)value;
                  // This stays null for any direction not matched below, so the binding then
                  // receives null instead of text.
                  String ret = null;

                  switch (direction)
                  {
                        case RealPresenceDesktop.Model.CallHistory.CallDirection.OutgoingCall:
                              ret = StringUtils.GetString("RPD_RECENT_OUTGOINGCALL");
                              LogManager.Debug("CallDirectionToColorConverter::Convert - OutgoingCall to Blue");
                              break;

                        case RealPresenceDesktop.Model.CallHistory.CallDirection.IncomingCall:
                              ret = StringUtils.GetString("RPD_RECENT_INCOMINGCALL");
                              LogManager.Debug("CallDirectionToColorConverter::Convert - IncomingCall to Green");
                              break;

                        case RealPresenceDesktop.Model.CallHistory.CallDirection.IncomingCallMissed:
                              ret = StringUtils.GetString("RPD_RECENT_INCOMINGCALLMISSED");
                              LogManager.Debug("CallDirectionToColorConverter::Convert - IncomingCallMissed to Red");
                              break;

                        // Uses the same resource key as OutgoingCall, so unreachable outgoing
                        // calls show the same label as ordinary outgoing ones.
                        case RealPresenceDesktop.Model.CallHistory.CallDirection.OutgoingCallUnreachable:
                              ret = StringUtils.GetString("RPD_RECENT_OUTGOINGCALL");
                              LogManager.Debug("CallDirectionToColorConverter::Convert - OutgoingCallUnreachable to Red");
                              break;
                        // An unknown direction is neither logged nor given text, and ret remains
                        // null.
                        default:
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
