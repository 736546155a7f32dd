/*
 * Pairs a TrendChart with a description, so that the chart can be shown as a row in a list.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Trend
{
    [DesignTimeVisible(false)]
    public class ChartReference
    {
        private TrendChart _chart;

        public TrendChart Chart
        {
            get { return _chart; }
            set { _chart = value; }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public ChartReference(TrendChart chart)
        {
            Chart = chart;
            // The description is copied once, at construction, and the chart argument must not be
            // null.
            Description = chart.Description;
        }
    }
}
