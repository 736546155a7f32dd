/*
 * Implements an overlay panel that lets the user pick pens from up to four trend charts and save
 * their observations as delimited text. Show fills one checkbox per distinct pen for each chart
 * and keeps the charts for later. OnOk gathers the checked pens, hides the panel and calls Export.
 * Export reads the three combo boxes to choose the time zone, time format and delimiter, then
 * builds the whole text in memory before asking for a file. Show must run before OK, because
 * Export walks the chart array that Show stored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Windows.Media;
using System.Globalization;
using System.IO;

namespace MisaLio.Client.Trend
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class ExportPanel : UserControl
    {
        /// <summary>
        /// Display text that is also matched back in Export to choose the ISO 8601 patterns.
        /// </summary>
        private const string _timeFormatIso8601Value = "ISO 8601";
        /// <summary>
        /// Listed verbatim in the format combo box and used as the format string when that entry is
        /// selected.
        /// </summary>
        private const string _timeFormatLocalCultureFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private TrendChart[] _trendCharts;
        public ExportPanel()
        {
            this.InitializeComponent();

            _comboTimeZone.Items.Add(Strings.strUtc);
            _comboTimeZone.Items.Add(Strings.strLocalTime);
            _comboTimeZone.SelectedIndex = 1;

            _comboTimeFormat.Items.Add(Strings.strLocalCulture);
            _comboTimeFormat.Items.Add(ExportPanel._timeFormatIso8601Value);
            _comboTimeFormat.Items.Add(ExportPanel._timeFormatLocalCultureFormat);
            _comboTimeFormat.SelectedIndex = 0;

            _comboDelimiter.Items.Add(Strings.strComma);
            _comboDelimiter.Items.Add(Strings.strTab);
            _comboDelimiter.Items.Add(Strings.strSemicolon);
            // When the culture writes decimals with a comma, tab becomes the default delimiter so
            // values with a decimal comma are not split across columns.
            if (CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator.Equals(","))
            {
                _comboDelimiter.SelectedIndex = 1;
            }
            else
            {
                _comboDelimiter.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The pens argument is not read; the checkboxes come from the charts themselves.
        /// trendCharts needs at least four entries, and Parent must be a Grid that has an element
        /// named MainDataBorder.
        /// </summary>
        public void Show(List<Pen> pens, TrendChart[] trendCharts)
        {
            Border border = ((Grid)Parent).FindName("MainDataBorder") as Border;
            border.Visibility = System.Windows.Visibility.Visible;

            this._trendCharts = trendCharts;
            Add(Chart0Container, trendCharts[0]);
            Add(Chart1Container, trendCharts[1]);
            Add(Chart2Container, trendCharts[2]);
            Add(Chart3Container, trendCharts[3]);

            this.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Rebuilds the panel from scratch on every Show, so checkboxes from an earlier call are
        /// discarded and start unchecked.
        /// </summary>
        private void Add(StackPanel sp, TrendChart chart)
        {
            sp.Children.Clear();

            List<Pen> list = new List<Pen>();
            // A pen can appear in several series, so the list collects each pen only once and gets
            // one checkbox per pen.
            foreach (var item in chart.Series.Values)
            {
                foreach (var data in item)
                {
                    Pen pen = data.SourcePen;
                    if (!list.Contains(pen))
                    {
                        list.Add(pen);
                    }
                }
            }
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    CheckBox checkBox = new CheckBox();
                    checkBox.Content = item.Description;
                    checkBox.Foreground = item.Brush;
                    // The pen is stored as DataContext so GetCheckedPens can map a checked box
                    // back to its pen.
                    checkBox.DataContext = item;
                    sp.Children.Add(checkBox);
                }
            }
            else
            {
                sp.Children.Add(new TextBlock { Text = Strings.strNoPens });
            }
        }

        /// <summary>
        /// Skips children that are not checkboxes, such as the no-pens TextBlock, and drops
        /// duplicates within one panel.
        /// </summary>
        private IEnumerable<Pen> GetCheckedPens(StackPanel sp)
        {
            List<Pen> list = new List<Pen>();
            foreach (object child in sp.Children)
            {
                CheckBox checkBox = child as CheckBox;
                if (checkBox != null && checkBox.IsChecked.Value)
                {
                    Pen pen = checkBox.DataContext as Pen;
                    if (pen == null) continue;
                    if (list.Contains(pen)) continue;
                    list.Add(pen);
                }
            }
            return list;
        }

        private void Close()
        {
            Border border = ((Grid)Parent).FindName("MainDataBorder") as Border;
            border.Visibility = System.Windows.Visibility.Collapsed;

            Visibility = System.Windows.Visibility.Collapsed;
        }

        private void OnCancelButton(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // The same pen can be checked in more than one chart panel; the later Contains test in
            // Export makes such repeats harmless.
            List<Pen> pens = new List<Pen>();
            pens.AddRange(GetCheckedPens(Chart0Container));
            pens.AddRange(GetCheckedPens(Chart1Container));
            pens.AddRange(GetCheckedPens(Chart2Container));
            pens.AddRange(GetCheckedPens(Chart3Container));
            this.Close();

            Export(pens);
        }

        private void ExportData(PenSeries data, StringBuilder sb, string timeFormat, bool localTime, char delimiter)
        {
            string uid = data.SourcePen.Id.ToString();
            string tag = data.SourcePen.Description;        
            // Pen descriptions are written unquoted, so a delimiter in the tag is swapped for the
            // other separator. Tab delimiters get no replacement.
            if (delimiter == ',') // make sure the tag doesn't contain delimiter
            {
                tag = tag.Replace(',', ';');
            }
            else if (delimiter == ';')
            {
                tag = tag.Replace(';', ',');
            }
            
            foreach (var item in data.Points)
            {
                var obs = item.Observation;
                DateTime timestamp = localTime ? obs.Timestamp.ToLocalTime() : obs.Timestamp;
                
                // Index 0 is the delimiter and fields 1 to 7 follow the header order. AppendFormat
                // formats the numbers with the current culture.
                sb.AppendFormat("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}\n",
                    delimiter,
                    timestamp.ToString(timeFormat),
                    obs.ScaledValue,
                    obs.ScaledMinValue,
                    obs.ScaledMaxValue,
                    obs.Status.ToString(), 
                    uid,
                    tag);
            }
        }

        private void Export(List<Pen> pens)
        {
            var localTime = Strings.strLocalTime.Equals(_comboTimeZone.SelectedValue as string);
            var isLocalCultureFormat = Strings.strLocalCulture.Equals(_comboTimeFormat.SelectedValue);
            String timeFormat;
            if (isLocalCultureFormat)
            {
                // Builds the date pattern, then the time in parentheses with milliseconds. For
                // example, "M/d/yyyy" and "h:mm:ss tt" give "M/d/yyyy (h:mm:ss.fff tt)".
                timeFormat = String.Format("{0} ({1})", DateTimeFormatInfo.CurrentInfo.ShortDatePattern, DateTimeFormatInfo.CurrentInfo.LongTimePattern.Replace(":ss", ":ss.fff"));
            }
            else if (ExportPanel._timeFormatIso8601Value.Equals(_comboTimeFormat.SelectedValue))
            {
                // Local times carry their UTC offset through zzz. Otherwise a literal Z is
                // appended and the timestamp is formatted as stored.
                if (localTime)
                {
                    timeFormat = "yyyy-MM-ddTHH:mm:ss.fffzzz";
                }
                else
                {
                    timeFormat = "yyyy-MM-ddTHH:mm:ss.fff'Z'";
                }
            }
            else
            {
                timeFormat = ExportPanel._timeFormatLocalCultureFormat;
            }
            
            // Comma is the default when the selection matches neither tab nor semicolon.
            char delimiter = ',';
            if (Strings.strTab.Equals(_comboDelimiter.SelectedValue as string))
            {
                delimiter = '\t';
            }
            else if (Strings.strSemicolon.Equals(_comboDelimiter.SelectedValue as string))
            {
                delimiter = ';';
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("time{0}value{0}scaled min value{0}scaled max value{0}status code{0}trend uid{0}tag name\n", delimiter);
            // Rows are grouped per series in chart order, and a pen's series is exported once for
            // every chart that contains it.
            foreach (var chart in _trendCharts)
            {
                foreach (var item in chart.Series.Values)
                {
                    foreach (var data in item)
                    {
                        if (pens.Contains(data.SourcePen))
                        {
                            ExportData(data, sb, timeFormat, localTime, delimiter);
                        }
                    }
                }
            }

            SaveFileDialog sfd = new SaveFileDialog() { DefaultExt = ".csv", Filter = "CSV Files (*.csv)|*.csv", FilterIndex = 1 };

            // ShowDialog returns a nullable bool. Both null and false count as cancel, and the
            // built text is discarded.
            if (!(sfd.ShowDialog() ?? false))
                return;

            using (var stream = sfd.OpenFile())
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(sb.ToString());
                writer.Close();
                stream.Close();
            }
        }
    }
}
