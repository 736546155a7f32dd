using System;
using System.Windows;
using System.Windows.Controls;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Scrolls the charts back in time by whole time ranges: Steps ranges before now, 0 for now.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class TrendScroller : UserControl
    {
        public event RangeSetEventHandler RangeSet;

        public TrendScroller()
        {
            InitializeComponent();
        }

        public int Steps
        {
            get { return (int)-Math.Round(_scrollBar.Value); }
            set { _scrollBar.Value = -value; }
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (RangeSet != null && Math.Round(e.OldValue) != Math.Round(e.NewValue))
                RangeSet();
        }
    }
}
