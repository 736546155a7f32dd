/*
 * Shows a panel that lists charts in a grid, shows the selected chart in an inner chart panel, and
 * reports changes when it closes. Show fills the grid with ChartReference wrappers, clears the
 * change flag, and reveals both this panel and a blocking border found in the parent Grid. The
 * inner panel's ChartChanged event sets the flag. OnClose raises ChartChanged once, only if the
 * flag is set, and then hides both again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MisaLio.Client.Trend
{
    public partial class ChartsPanel : UserControl
    {
        public event ChartChangedEventHandler ChartChanged;

        private bool _changed = false;

        private void _chartPanel_ChartChanged()
        {
            _changed = true;
        }

        public ChartsPanel()
        {
            InitializeComponent();
            _chartPanel.ChartChanged += new ChartChangedEventHandler(_chartPanel_ChartChanged);
        }

        public void Show(TrendChart[] charts)
        {
            List<ChartReference> refs = new List<ChartReference>();
            foreach (TrendChart c in charts)
                refs.Add(new ChartReference(c));
            _chartsGrid.ItemsSource = refs;
            _changed = false;
            Visibility = Visibility.Visible;

            // Requires the parent to be a Grid that can find an element named borderBlock;
            // otherwise a NullReferenceException follows.
            Border borderBlocker = (Parent as Grid).FindName("borderBlock") as Border;
            borderBlocker.Visibility = Visibility.Visible;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            if (_changed)
            {
                if (ChartChanged != null)
                    ChartChanged();
            }

            Border borderBlocker = (Parent as Grid).FindName("borderBlock") as Border;
            borderBlocker.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Collapsed;
        }

        private void _chartsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null || e.AddedItems.Count == 0)
            {
                // When nothing is newly selected, the inner panel is given null.
                _chartPanel.SetDataContext(null);
            }
            else
            {
                ChartReference cref = e.AddedItems[0] as ChartReference;
                _chartPanel.SetDataContext(cref.Chart);
            }
        }
    }
}
