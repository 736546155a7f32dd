/*
 * Shows one legend row per pen and turns checkbox clicks into changes of that pen's IsVisible
 * flag. Populate wraps each pen in a PenLegendReference and binds the list to PensGrid. The
 * checkbox binding is one-way, so only the click handler writes to the pen, and the series
 * listening to that pen react.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace MisaLio.Client.Trend
{
    public partial class PenLegend : UserControl
    {
        public PenLegend()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        public void Populate(IEnumerable<Pen> penCollection)
        {
            // A null collection unbinds the list, so no rows from an earlier call remain.
            if (null == penCollection)
            {
                PensGrid.ItemsSource = null;
                return;
            }
            List<PenLegendReference> colorList = new List<PenLegendReference>();

            foreach (Pen pen in penCollection)
            {
                colorList.Add(new PenLegendReference(pen));
            }

            PensGrid.ItemsSource = colorList;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (null == cb)
                return;


            (cb.DataContext as PenLegendReference).Pen.IsVisible = cb.IsChecked.Value;
        }
    }

}
