/*
 * Combines several bound values into one Visibility, steered by an optional string of '0'/'1'
 * flags in the parameter. With no parameter, or one whose length is neither 1 nor the number of
 * values, every value must parse as true to give Visible; otherwise the result is Hidden. A
 * one-character parameter gives Visible if any value matches that flag, and Collapsed if none
 * does. A parameter as long as the values gives Visible only if every value matches the flag at
 * its position.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Markup;

namespace RealPresenceDesktop.ViewModel.Converter.CCE
{
    /// <summary>
    /// CCEMultiBoolToVisibilityConverter
    /// </summary>
    public class CCEMultiBoolToVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// convert
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null values array returns Hidden.
            Visibility result = Visibility.Hidden;
            if (values == null)
            {
                return result;
            }

            // For example, three values with the parameter "10" fall into this all-true mode,
            // because the length 2 is neither 1 nor 3.
            if (parameter == null || ((parameter.ToString().Length != 1)
                && (values.Length != parameter.ToString().Length))) 
            //parameter will only has 1 character or same length with values, but not supposed to be
            {
                foreach (object value in values)
                {
                    //default is visible
                    bool visible = true;
                    // When TryParse fails it sets the out value to false, so a value that is not
                    // "True" or "False" hides the result, despite the initial true.
                    bool.TryParse(value.ToString(), out visible);
                    if (visible == false)
                    {
                        return result;
                    }
                }
                result = Visibility.Visible;
            }
            else
            {
                bool resultValue = true;
                string condition = parameter.ToString();
                for (int i = 0; i < values.Length; i++)
                {
                    bool isTrue = false;
                    bool.TryParse(values[i].ToString(), out isTrue);
                    bool isConditionTrue = false;
                    // In the single-flag mode, the parameter "1" with values (false, true) matches
                    // at index 1 and gives Visible. With (false, false) no value matches, so the
                    // result is Collapsed. An empty values array never enters the loop and gives
                    // Visible.
                    if (condition.Length == 1)
                    {
                        isConditionTrue = condition == "0" ? false : true;
                        if (isTrue == isConditionTrue)
                        {
                            resultValue = true;
                            break;
                        }
                        else
                        {
                            resultValue = false;
                            continue;
                        }
                    }
                    else
                    {
                        // In the positional mode, "10" with (true, false) gives Visible, while
                        // (true, true) fails at index 1 and gives Collapsed. Any flag character
                        // other than '0' counts as true.
                        isConditionTrue = condition[i] == '0' ? false : true;
                        if (isTrue != isConditionTrue)
                        {
                            resultValue = false;
                            break;
                        }
                    }
                }
                // The flag modes use Collapsed, which also frees the layout space, while the
                // all-true mode uses Hidden.
                result = resultValue ? Visibility.Visible : Visibility.Collapsed;
            }

            return result;
        }

        /// <summary>
        /// convert back, not implement
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back from the view is not supported.
            throw new NotImplementedException();
        }

        #endregion
    }
}
