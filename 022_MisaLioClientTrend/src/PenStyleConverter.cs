/*
 * Two-way binding converter between PenStyle values and their localized display names, with Line
 * as the fallback in both directions.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MisaLio.Client.Trend
{
    public partial class PenStyleConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((PenStyle)value)
            {
                case PenStyle.Point:
                    return Strings.strPenStylePoint;
                case PenStyle.Bar:
                    return Strings.strPenStyleBar;
                case PenStyle.Hlc:
                    return Strings.strPenStyleHlc;
                // Line and any value not named above display as the line string.
                default:
                    return Strings.strPenStyleLine;
            }
        }

        /// <summary>
        /// Each named style survives a round trip only if the four localized strings differ from
        /// one another; otherwise the first match below wins.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            String val = (String)value;
            // Comparisons are ordinal, so only the exact, same-case text maps back, and a string
            // that matches none returns Line.
            if (val.Equals(Strings.strPenStylePoint, StringComparison.Ordinal))
                return PenStyle.Point;
            if (val.Equals(Strings.strPenStyleLine, StringComparison.Ordinal))
                return PenStyle.Line;
            if (val.Equals(Strings.strPenStyleBar, StringComparison.Ordinal))
                return PenStyle.Bar;
            if (val.Equals(Strings.strPenStyleHlc, StringComparison.Ordinal))
                return PenStyle.Hlc;
            return PenStyle.Line;
        }
    }

}
