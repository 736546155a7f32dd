/*
 * Turns any bound value into display text and turns edited text back into the bound type: double
 * and bool are parsed, string passes through, any other value type gets its default, and reference
 * types get null.
 */
using System;
using System.Windows.Data;

namespace MisaLio.Client.PipesAndTanksDemo
{
    /// <summary>
    /// Converts any arbitrary value to a string.
    /// </summary>            
    public class ValueToStringConverter : IValueConverter
    {                
        #region IValueConverter Members

        /// <summary>
        /// Calls the ToString() method on any object.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (null != value)
            {
                return value.ToString();
            }
            else
            {
                // A null value shows as a question mark instead of empty text.
                return "?";
            }
        }

        /// <summary>
        /// Converts back to the original value from a string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((null != value) && (value is string))
            {
                if (targetType == typeof(double))
                {
                    // Parses with the current culture; text that is not a number makes
                    // Double.Parse throw.
                    return Double.Parse(value as string);
                }
                else if (targetType == typeof(bool))
                {
                    return Boolean.Parse(value as string);
                }
                else if (targetType == typeof(string))
                {
                    return value as string;
                }
                else if (targetType.IsValueType)
                {
                    // Other value types receive their default, so the text "5" bound to an int
                    // yields 0.
                    return Activator.CreateInstance(targetType);
                }
                else
                {
                    return null;
                }
            }                        
            else if (targetType.IsValueType)
            {
                // Null or non-string input still yields a default for value-type targets, for
                // example false for bool.
                return Activator.CreateInstance(targetType);
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
