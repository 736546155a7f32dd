/*
 * The trend host control: four TrendCharts (a pen goes to the chart of its ChartIndex, 1 to 4), the scroller,
 * the legend, the message panel and the panels that configure pens and charts, export the data and set the
 * time range. A LiveDataDispatcher serves the live pens, a HistoricalDataDispatcher the historical pens, and a
 * TrendDataBuffer merges their answers. While tracking, the charts show the range up to a fifth of it ahead of
 * now: GetData fills them when the range begins, GetUpdates adds new observations every second until now
 * passes the right edge, and the range moves on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MisaLio.Common.Dto.History;

namespace MisaLio.Client.Trend
{
    public partial class TrendControl : UserControl
    {
        private const short MaxPoints = 300;

        private readonly LiveDataDispatcher _live = new LiveDataDispatcher();
        private readonly HistoricalDataDispatcher _historical = new HistoricalDataDispatcher();
        private readonly TrendDataBuffer _buffer = new TrendDataBuffer();
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private readonly TrendChart[] _charts;
        private TimeSpan _range = new TimeSpan(0, 10, 0);
        private DateTime _start;
        private DateTime _end;
        private bool _tracking = true;
        private SamplingRate _samplingRate = SamplingRate.Source;

        public TrendControl()
        {
            LivePens = new PenCollection();
            HistoricalPens = new PenCollection();
            InitializeComponent();

            _charts = new TrendChart[] { _chart1, _chart2, _chart3, _chart4 };
            string[] descriptions = { Strings.strChart0, Strings.strChart1, Strings.strChart2, Strings.strChart3 };
            for (int i = 0; i < _charts.Length; i++)
            {
                _charts[i].Description = descriptions[i];
                _charts[i].RangeRequested += OnRangeRequested;
            }

            // The calendar panel finds its shade by a hidden name, which no XAML name can hold.
            Border calendarShade = new Border
            {
                Name = ResourceStrings.GetInternedString(5781),
                Background = _overlayBorder.Background,
                Visibility = Visibility.Collapsed
            };
            Grid.SetRowSpan(calendarShade, 4);
            Grid.SetColumnSpan(calendarShade, 2);
            LayoutRoot.Children.Insert(LayoutRoot.Children.IndexOf(_calendarPanel), calendarShade);

            _pensPanel.PenChanged += RefreshPens;
            _chartsPanel.ChartChanged += Refresh;
            _calendarPanel.RangeSet += OnCalendarRangeSet;
            _scroller.RangeSet += OnScrolled;

            _live.Dispatcher = _historical.Dispatcher = Dispatcher;
            _live.DataReceived += OnDataReceived;
            _historical.DataReceived += OnDataReceived;
            _live.UpdatesReceived += OnUpdatesReceived;
            _historical.UpdatesReceived += OnUpdatesReceived;
            _live.InitializePens(LivePens);
            _historical.InitializePens(HistoricalPens);

            _timer.Interval = new TimeSpan(0, 0, 1);
            _timer.Tick += OnTick;
        }

        /// <summary>
        /// The live pens; RefreshPens hands changes on.
        /// </summary>
        public PenCollection LivePens { get; private set; }

        /// <summary>
        /// The historical pens; RefreshPens hands changes on.
        /// </summary>
        public PenCollection HistoricalPens { get; private set; }

        /// <summary>
        /// Hands the pens to the dispatchers and the legend, and fills the charts anew.
        /// </summary>
        public void RefreshPens()
        {
            _live.InitializePens(LivePens);
            _historical.InitializePens(HistoricalPens);
            _legend.Populate(PenMap(0).Values);
            Refresh();
        }

        /// <summary>
        /// Connects the web services and starts polling the live data and following now.
        /// </summary>
        public void Start(Dispatcher dispatcher)
        {
            _live.Dispatcher = _historical.Dispatcher = dispatcher;
            _historical.InitializeWebService(null);
            _live.Start();
            _timer.Start();
        }

        public void Stop(Dispatcher dispatcher)
        {
            _timer.Stop();
            _live.Stop();
        }

        /// <summary>
        /// Shows the last <paramref name="range"/> and follows now.
        /// </summary>
        public void SetRange(TimeSpan range)
        {
            _range = range;
            _tracking = true;
            _trackingBox.IsChecked = true;
            _scroller.Steps = 0;
            Refresh();
        }

        /// <summary>
        /// Asks both dispatchers for the whole range; the charts are drawn anew when both have answered.
        /// </summary>
        private void Refresh()
        {
            if (_tracking)
            {
                _end = DateTime.UtcNow.AddTicks(_range.Ticks / 5);
                _start = _end - _range;
            }
            _buffer.Reset();
            _live.GetData(_start, _end, MaxPoints, TrendingDataTarget.Chart);
            _historical.GetData(_start, _end, MaxPoints, TrendingDataTarget.Chart);
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (!_tracking)
                return;
            DateTime now = DateTime.UtcNow;
            if (now >= _end)
            {
                Refresh();
                return;
            }
            // Updates wait for the whole range; the charts skip observations not newer than those they show.
            if (!_buffer.HaveAllResults)
                return;
            _live.GetUpdates(_start, now, _samplingRate, TrendingDataTarget.Chart);
            _historical.GetUpdates(_start, now, _samplingRate, TrendingDataTarget.Chart);
        }

        private void OnDataReceived(TrendDataEventArgs ea)
        {
            LogError(ea.ErrorMessage);
            _buffer.StoreResults(ea);
            if (!_buffer.HaveAllResults)
                return;
            _buffer.StopTiming();
            _samplingRate = _buffer.LiveTrendData.TargetSamplingRate;
            Render(_buffer.GetMergedResults(), true);
        }

        private void OnUpdatesReceived(TrendDataEventArgs ea)
        {
            LogError(ea.ErrorMessage);
            Render(ea.DataObservations, false);
        }

        /// <summary>
        /// Scales the observations by their pens and draws them on the chart of each pen; charts without pens
        /// take no room.
        /// </summary>
        private void Render(List<DataObservation> observations, bool anew)
        {
            if (observations == null)
                return;
            Dictionary<Guid, Pen> pens = PenMap(0);
            foreach (DataObservation observation in observations)
            {
                Pen pen;
                LivePen livePen = pens.TryGetValue(observation.DataPointId, out pen) ? pen as LivePen : null;
                double factor = (livePen != null) ? livePen.ScaleFactor : 1;
                observation.ScaledValue = observation.Value * factor;
                observation.ScaledMinValue = observation.MinValue * factor;
                observation.ScaledMaxValue = observation.MaxValue * factor;
                observation.ScaledLastValue = observation.LastValue * factor;
                observation.IsScalingApplied = true;
            }
            for (int i = 0; i < _charts.Length; i++)
            {
                Dictionary<Guid, Pen> penMap = PenMap(i + 1);
                _chartRows.RowDefinitions[i].Height = new GridLength(penMap.Count > 0 ? 1 : 0, GridUnitType.Star);
                if (anew)
                {
                    _charts[i].Clear();
                    _charts[i].RenderData(observations, _start, _end, penMap);
                }
                else
                {
                    _charts[i].RenderUpdates(observations.ToArray(), _start, _end, penMap);
                }
            }
        }

        /// <summary>
        /// The pens by id: those of the chart numbered <paramref name="chartIndex"/> (1 to 4), or all for 0.
        /// </summary>
        private Dictionary<Guid, Pen> PenMap(int chartIndex)
        {
            Dictionary<Guid, Pen> map = new Dictionary<Guid, Pen>();
            foreach (PenCollection pens in new PenCollection[] { LivePens, HistoricalPens })
                foreach (Pen pen in pens)
                    if (pen.Id != null && (chartIndex == 0 || pen.ChartIndex == chartIndex))
                        map[new Guid(pen.Id)] = pen;
            return map;
        }

        private void LogError(string message)
        {
            if (!string.IsNullOrEmpty(message))
                _messages.LogMessage(message, LogType.Error);
        }

        private void OnLivePens(object sender, RoutedEventArgs e)
        {
            _pensPanel.Show(LivePens, typeof(LivePen));
        }

        private void OnHistoricalPens(object sender, RoutedEventArgs e)
        {
            _pensPanel.Show(HistoricalPens, typeof(HistoricalPen));
        }

        private void OnCharts(object sender, RoutedEventArgs e)
        {
            _chartsPanel.Show(_charts);
        }

        private void OnExport(object sender, RoutedEventArgs e)
        {
            _exportPanel.Show(new List<Pen>(PenMap(0).Values), _charts);
        }

        private void OnTimeRange(object sender, RoutedEventArgs e)
        {
            ShowCalendar(_start.ToLocalTime(), _end.ToLocalTime());
        }

        private void OnRangeRequested(RangeRequestedEventArgs ea)
        {
            ShowCalendar(ea.From, ea.To);
        }

        private void ShowCalendar(DateTime from, DateTime to)
        {
            _calendarPanel.From = from;
            _calendarPanel.To = to;
            // While tracking, the range follows now: the panel only says so.
            _calendarPanel.Show(!_tracking);
        }

        private void OnCalendarRangeSet()
        {
            _start = _calendarPanel.From.ToUniversalTime();
            _end = _calendarPanel.To.ToUniversalTime();
            _range = _end - _start;
            Refresh();
        }

        /// <summary>
        /// The scroller moves the range back by whole ranges; back at 0 it follows now again.
        /// </summary>
        private void OnScrolled()
        {
            if (_scroller.Steps == 0)
            {
                if (!_tracking)
                    SetRange(_range);
                return;
            }
            _tracking = false;
            _trackingBox.IsChecked = false;
            _end = DateTime.UtcNow.AddTicks(-_range.Ticks * _scroller.Steps);
            _start = _end - _range;
            Refresh();
        }

        private void OnTrackingChecked(object sender, RoutedEventArgs e)
        {
            if (!_tracking)
                SetRange(_range);
        }

        private void OnTrackingUnchecked(object sender, RoutedEventArgs e)
        {
            _tracking = false;
        }
    }
}
