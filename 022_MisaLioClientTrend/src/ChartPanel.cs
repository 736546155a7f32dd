/*
 * Edits a TrendChart's left and right axis settings: scale and grid visibility, and an optional
 * fixed min/max. SetDataContext binds a chart and copies its flags into the check boxes. Each
 * _Update helper enables the dependent controls and reloads their values from the chart. The apply
 * button writes the edited values back and raises ChartChanged only when every fixed range parses
 * and has its min below its max. Check box clicks change only the controls; the chart changes on
 * apply.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Globalization;

namespace MisaLio.Client.Trend
{
    [DesignTimeVisibleAttribute(false)]
    public partial class ChartPanel : UserControl
    {
        public ChartPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null chart hides the panel and leaves the controls as they were.
        /// </summary>
        public void SetDataContext(TrendChart chart)
        {
            // DataContext is assigned first because every _Update helper reads the chart from it.
            // Each IsChecked is set before its helper is called because the helper reads that
            // state.
            DataContext = chart;
            Visibility = (chart == null) ? Visibility.Collapsed : Visibility.Visible;
            if (chart != null)
            {
                CheckShowLeftScale.IsChecked = chart.ShowLeftScale;
                CheckShowLeftScale_Update();
                CheckLeftUseFixedMaxMin.IsChecked = chart.LeftUseFixedMaxMin;
                CheckLeftUseFixedMaxMin_Update();
                CheckShowRightScale.IsChecked = chart.ShowRightScale;
                CheckShowRightScale_Update();
                CheckRightUseFixedMaxMin.IsChecked = chart.RightUseFixedMaxMin;
                CheckRightUseFixedMaxMin_Update();
            }
        }

        /// <summary>
        /// Raised with no arguments after a successful apply, by which time the chart has already
        /// been modified.
        /// </summary>
        public event ChartChangedEventHandler ChartChanged;

        private void _applyButton_Click(object sender, RoutedEventArgs e)
        {
            TrendChart chart = DataContext as TrendChart;
            if (chart != null)
            {
                // The six flags are stored before any range is checked. They therefore stay on the
                // chart even when the validation below fails and no event is raised.
                chart.ShowLeftScale = CheckShowLeftScale.IsChecked.Value;
                chart.LeftShowGrid = CheckShowLeftGrid.IsChecked.Value;
                chart.ShowRightScale = CheckShowRightScale.IsChecked.Value;
                chart.RightShowGrid = CheckShowRightGrid.IsChecked.Value;
                chart.LeftUseFixedMaxMin = CheckLeftUseFixedMaxMin.IsChecked.Value;
                chart.RightUseFixedMaxMin = CheckRightUseFixedMaxMin.IsChecked.Value;

                bool ok = true;
                // Starts from the chart's current limits, so a side without a fixed range keeps
                // them.
                double left_min = chart.LeftMinValue;
                double left_max = chart.LeftMaxValue;
                double right_min = chart.RightMinValue;
                double right_max = chart.RightMaxValue;
                try
                {
                    // All texts are parsed before any limit is written, so a bad number on either
                    // side leaves both sides' limits unchanged. Invariant culture with
                    // NumberStyles.Any reads "1.5" as 1.5 and "1,000" as 1000 in every locale.
                    if (chart.LeftUseFixedMaxMin)
                    {
                        left_min = Double.Parse(LeftMinValue.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                        left_max = Double.Parse(LeftMaxValue.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                    }
                    if (chart.RightUseFixedMaxMin)
                    {
                        right_min = Double.Parse(RightMinValue.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                        right_max = Double.Parse(RightMaxValue.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                    }
                    // Each side is validated separately. With left 0 and 100 and right 5 and 5,
                    // the left limits are stored, the right ones are not, and ok becomes false.
                    if (chart.LeftUseFixedMaxMin)
                    {
                        if (left_min >= left_max)
                        {
                            ok = false;
                        }
                        else
                        {
                            chart.LeftMinValue = left_min;
                            chart.LeftMaxValue = left_max;
                        }
                    }
                    if (chart.RightUseFixedMaxMin)
                    {
                        if (right_min >= right_max)
                        {
                            ok = false;
                        }
                        else
                        {
                            chart.RightMinValue = right_min;
                            chart.RightMaxValue = right_max;
                        }
                    }
                }
                catch (ArgumentNullException) { ok = false; }
                catch (FormatException) { ok = false; }
                catch (OverflowException) { ok = false; }

                if (ok)
                {
                if (ChartChanged != null)
                {
                    ChartChanged();
                }
            }
        }
        }

        private void CheckLeftUseFixedMaxMin_Click(object sender, RoutedEventArgs e)
        {
            CheckLeftUseFixedMaxMin_Update();
        }

        private void CheckLeftUseFixedMaxMin_Update()
        {
            // The text boxes are enabled to match the check box, and their texts are reset from
            // the chart's stored limits in invariant culture. Any unapplied typing is discarded
            // whenever the box is toggled.
            LeftMinValue.IsEnabled = LeftMaxValue.IsEnabled = CheckLeftUseFixedMaxMin.IsChecked.Value;
            TrendChart chart = DataContext as TrendChart;
            if (chart != null)
            {
                LeftMinValue.Text = chart.LeftMinValue.ToString(CultureInfo.InvariantCulture);
                LeftMaxValue.Text = chart.LeftMaxValue.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void CheckRightUseFixedMaxMin_Click(object sender, RoutedEventArgs e)
        {
            CheckRightUseFixedMaxMin_Update();
        }

        /// <summary>
        /// Right-axis counterpart of CheckLeftUseFixedMaxMin_Update.
        /// </summary>
        private void CheckRightUseFixedMaxMin_Update()
        {
            RightMinValue.IsEnabled = RightMaxValue.IsEnabled = CheckRightUseFixedMaxMin.IsChecked.Value;
            TrendChart chart = DataContext as TrendChart;
            if (chart != null)
            {
                RightMinValue.Text = chart.RightMinValue.ToString(CultureInfo.InvariantCulture);
                RightMaxValue.Text = chart.RightMaxValue.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void CheckShowLeftScale_Update()
        {
            // The grid option is editable only while the scale is shown. Its check state is
            // reloaded from the chart, which drops any unapplied change.
            CheckShowLeftGrid.IsEnabled = CheckShowLeftScale.IsChecked.Value;
            TrendChart chart = DataContext as TrendChart;
            if (chart != null)
            {
                CheckShowLeftGrid.IsChecked = chart.LeftShowGrid;
            }
        }

        private void CheckShowRightScale_Update()
        {
            // Right-axis counterpart of CheckShowLeftScale_Update.
            CheckShowRightGrid.IsEnabled = CheckShowRightScale.IsChecked.Value;
            TrendChart chart = DataContext as TrendChart;
            if (chart != null)
            {
                CheckShowRightGrid.IsChecked = chart.RightShowGrid;
            }
        }

        private void CheckShowLeftScale_Click(object sender, RoutedEventArgs e)
        {
            CheckShowLeftScale_Update();
        }

        private void CheckShowRightScale_Click(object sender, RoutedEventArgs e)
        {
            CheckShowRightScale_Update();
        }
    }
}
