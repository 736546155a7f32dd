/*
 * Converts between a bool and a ButtonState for data binding. Convert gives On for true, Off for
 * false, and Unknown for null or any value whose runtime type is not exactly bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MisaLio.Client.BacnetProviderDemo
{
    public enum ButtonState : byte
    {
        Off = 0,
        On = 1,
        Unknown = 0xff
    };

    public class BinaryToButtonStateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.GetType() == typeof(bool))
            {
                return ((bool)value == true) ? ButtonState.On : ButtonState.Off;
            }
            else
            {
                return ButtonState.Unknown;
            }
        }

        /// <summary>
        /// Used by TwoWay bindings to turn a button's ButtonState back into a bool: On gives true,
        /// and Off or Unknown gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.GetType() == typeof(ButtonState))
            {
                return ((ButtonState)value == ButtonState.On) ? true : false;
            }
            else
            {
                return ButtonState.Unknown;
            }
        }

        #endregion
    }
}
