/*
 * Two-way binding converter between PenScale and the short localized scale labels.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MisaLio.Client.Trend
{
    public partial class PenScaleConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Every value except Right shows the left label.
            return ((PenScale)value == PenScale.Right) ? Strings.strRightScaleShort : Strings.strLeftScaleShort;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            String val = (String)value;
            // Ordinal comparison means only the exact, same-case label matches.
            if (val.Equals(Strings.strLeftScaleShort, StringComparison.Ordinal))
                return PenScale.Left;
            if (val.Equals(Strings.strRightScaleShort, StringComparison.Ordinal))
                return PenScale.Right;
            // An unmatched string falls back to Left, the same default Convert uses for non-Right
            // values.
            return PenScale.Left;
        }
    }

}
