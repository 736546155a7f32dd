/*
 * One-way binding converter that shows an element only for an observation whose status is Good and
 * whose sampling rate is anything but Raw.
 */
using MisaLio.Common.Dto.History;
using System;
using System.Windows;
using System.Windows.Data;

namespace MisaLio.Client.Trend
{
    public class GoodStatusAndDownsampledToVisibilityConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value and any value that is not a DataObservation both give Collapsed rather
            // than throwing.
            if (value == null)
                return Visibility.Collapsed;

            if (value is DataObservation)
            {
                DataObservation dataObservation = (DataObservation)value;
                if ((dataObservation.Status == ObservationStatusCode.Good) && dataObservation.SamplingRate != SamplingRate.Raw)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A visibility cannot rebuild an observation, so two-way bindings throw here.
            throw new NotSupportedException();
        }
    }

}
