/*
 * Builds the fill brush for a delay progress bar from a percentage. At 67 or below it returns a
 * solid green brush. Above that it returns a horizontal LinearGradientBrush with hard colour edges
 * made from pairs of stops at equal offsets. Green always ends at offset 67/p, and in the top band
 * yellow ends at 90/p, so each colour band covers a fixed percentage range scaled to the current
 * bar length p. ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace RealPresenceDesktop.ViewModel.Converter.MusicMode
{
      public class ProgressForegroundConverter : IValueConverter
      {
            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                  // Unboxing requires a boxed double; an int or null value throws here.
                  double delayPercentage = (double)value;
                  Brush ret = Brushes.Green;

                  // percentage  colors:
                  // up to 67%, the color will be green
                  // more than 67 but less than 90, green then yellow RGB(244, 220, 16)
                  // 90 or more, green, yellow and then red RGB(204, 15, 15)

                  if (delayPercentage <= 67)
                        ret = new SolidColorBrush(new System.Windows.Media.Color() { A = 0xff, R = 0x09, G = 0xAC, B = 0x09 });
                  else if (delayPercentage > 67 && delayPercentage < 90)
                  {
                        GradientStopCollection collection = new GradientStopCollection();

                        double value1 = delayPercentage - 67;
                        // This simplifies to 67/p. For p = 80, value1 = 13 and value2 = 1 - 13/80
                        // = 0.8375, so green fills the first 83.75% of the bar and yellow fills
                        // the rest.
                        double value2 = 1 - (value1 / delayPercentage);

                        GradientStop gradientStop1 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0x09, G = 0xAC, B = 0x09 }, 0);
                        GradientStop gradientStop2 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0x09, G = 0xAC, B = 0x09 }, value2);
                        // The third stop shares the offset of the second, giving an abrupt switch
                        // to yellow. No stop sits at 1, so WPF extends the last colour to the end
                        // of the bar.
                        GradientStop gradientStop3 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0xF4, G = 0xDC, B = 0x10 }, value2);

                        collection.Add(gradientStop1);
                        collection.Add(gradientStop2);
                        collection.Add(gradientStop3);

                        // The points (0,0) and (1,0) are relative to the bounding box by default,
                        // so the gradient runs left to right across the bar's full width.
                        LinearGradientBrush linearGradientBrush = new LinearGradientBrush(collection, new System.Windows.Point(0, 0), new System.Windows.Point(1, 0));

                        ret = linearGradientBrush;
                  }
                  else
                  {
                        GradientStopCollection collection = new GradientStopCollection();

                        double value3 = 67 / delayPercentage;
                        double value1 = delayPercentage - 90;
                        // For p = 100: value3 = 0.67, value1 = 10 and value2 = 0.9, giving green
                        // up to 0.67, yellow up to 0.9, then red to the end.
                        double value2 = 1 - (value1 / delayPercentage);

                        GradientStop gradientStop1 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0x09, G = 0xAC, B = 0x09 }, 0);
                        GradientStop gradientStop2 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0x09, G = 0xAC, B = 0x09 }, value3);
                        GradientStop gradientStop3 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0xF4, G = 0xDC, B = 0x10 }, value3);
                        GradientStop gradientStop4 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0xF4, G = 0xDC, B = 0x10 }, value2);
                        GradientStop gradientStop5 = new GradientStop(new System.Windows.Media.Color() { A = 0xff, R = 0xCC, G = 0x0F, B = 0x0F }, value2);

                        collection.Add(gradientStop1);
                        collection.Add(gradientStop2);
                        collection.Add(gradientStop3);
                        collection.Add(gradientStop4);
                        collection.Add(gradientStop5);

                        LinearGradientBrush linearGradientBrush = new LinearGradientBrush(collection, new System.Windows.Point(0, 0), new System.Windows.Point(1, 0));

                        ret = linearGradientBrush;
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
