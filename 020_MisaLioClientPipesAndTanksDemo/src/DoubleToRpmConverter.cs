using System;
using System.Windows.Data;

namespace MisaLio.Client.PipesAndTanksDemo
{
    /// <summary>
    /// Converts floating point values to a string in RPM format.
    /// </summary>
    public class DoubleToRpmConverter : IValueConverter
    {        
        #region IValueConverter Members

        /// <summary>
        /// Converts a double value to a velocity string (in rpm).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((null != value) && (value.GetType() == typeof(double)))
            {
                double dValue = (double)value;
                if (dValue != 0.0)
                {
                    return ((double)value).ToString("#0.0") + " rpm";
                }
                else
                {
                    return "Pump off";
                }
            }
            else
            {
                return "??? rpm";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
