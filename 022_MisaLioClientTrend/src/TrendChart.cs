/*
 * Draws time trends on three stacked canvases: GridCanvas holds the time axis, value scales and
 * labels, GraphCanvas holds the plotted curves and markers, and SpotCanvas holds the hover cursor
 * line and tooltip. Callers pass observations to RenderData or RenderUpdates. RenderChart then
 * either rebuilds everything, when the time range changes or an auto-ranged scale must grow, or
 * only adds new points. SigGenChart_PlotPoint turns each observation into pixels using xpixelstick
 * and the left or right TrendSeriesOptions, and stores it in per-data-point PenSeries lists in
 * seriesMap. When UsePenThickness is set, each plotted point is also recorded in spots for mouse
 * hover lookup, and the time labels become buttons that raise RangeRequested. The public render
 * methods lock on the instance, and the brush getters take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using MisaLio.Common.Dto.History;


namespace MisaLio.Client.Trend
{
  /// <summary>
  /// Interaction logic for TrendChart.xaml
  /// </summary>
  [System.ComponentModel.DesignTimeVisible(false)]
  public partial class TrendChart : UserControl
  {
    /// <summary>
    /// Raised by TimelineButton_Click with the current range converted to local time; only the
    /// buttons created when UsePenThickness is set hook that handler.
    /// </summary>
    public event RangeRequestedEventHandler RangeRequested;

    #region Members

    /// <summary>
    /// For each data point id, a list of curves. RenderChart starts a new PenSeries for the first
    /// OK observation and for each OK observation that follows a non-OK one, so a status gap splits
    /// the line.
    /// </summary>
    PenTraceMap seriesMap = new PenTraceMap();
    string description;
    bool isMouseDown;
    bool usePenThickness;
    /// <summary>
    /// Previous mouse x, passed to GetNearestSpots together with the new position on each tracking
    /// call.
    /// </summary>
    double spotX;
    /// <summary>
    /// Pixels per DateTime tick across left..right, set by SigGenChart_ComputeTimeScale; every x
    /// coordinate is elapsed ticks since left times this.
    /// </summary>
    double xpixelstick;
    /// <summary>
    /// Height of the plot area in pixels, set by SigGenChart_SetDrawingCoordinates; a height of 300
    /// gives 300 - 42 - 5 = 253.
    /// </summary>
    double maxY;
    /// <summary>
    /// Despite its name, gridXOffset is used as the top offset of the plot area on the y axis, so
    /// values span y = 5 to 5 + maxY; gridYOffset is the band kept free below for the time labels;
    /// gridRightMargin also serves as the length of the short scale ticks.
    /// </summary>
    double gridXOffset = 5, gridYOffset = 42, gridBottomMargin = 5, gridRightMargin = 5;
    long ticksPerSecond = TimeSpan.TicksPerSecond;

    /// <summary>
    /// Hover lookup of plotted observations; filled only when usePenThickness is set and emptied on
    /// every full redraw.
    /// </summary>
    SpotGrid spots = new SpotGrid();
    /// <summary>
    /// Dashed extensions drawn by AddPoints; each AddPoints call removes and disposes all of them
    /// before drawing new ones.
    /// </summary>
    List<DashedTrace> pointSets = new List<DashedTrace>();

    /// <summary>
    /// Minimum/Maximum give the value range, Scale the pixels per unit (0 means not yet computed),
    /// IsEnabled selects full-width grid lines and IsVisible selects a fixed range. PenSeries built
    /// here receive these objects as their Axis, so later range changes affect their plotting.
    /// </summary>
    TrendSeriesOptions leftScaleInfo = new TrendSeriesOptions();
    TrendSeriesOptions rightScaleInfo = new TrendSeriesOptions();

    #endregion

    #region Properties
    internal PenTraceMap Series
    {
      get { return seriesMap; }
    }

    /// <summary>
    /// Used to set the penthickness usage
    /// </summary>
    public bool UsePenThickness
    {
      get
      {
        return usePenThickness;
      }
      set
      {
        usePenThickness = value;
      }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get { return description; }
      set { description = value; }
    }
    /// <summary>
    /// Gets or sets the left data value minimum.
    /// </summary>
    /// <value>The left data value minimum.</value>
    public double LeftMinValue
    {
        get { return leftScaleInfo.Minimum; }
        set { leftScaleInfo.Minimum = value; }
    }

    /// <summary>
    /// Gets or sets the left data value maximum.
    /// </summary>
    /// <value>The left data value maximum.</value>
    public double LeftMaxValue
    {
        get { return leftScaleInfo.Maximum; }
        set { leftScaleInfo.Maximum = value; }
    }
    /// <summary>
    /// Gets or sets the right data value minimum.
    /// </summary>
    /// <value>The right data value minimum.</value>
    public double RightMinValue
    {
        get { return rightScaleInfo.Minimum; }
        set { rightScaleInfo.Minimum = value; }
    }
    /// <summary>
    /// Gets or sets the right data value maximum.
    /// </summary>
    /// <value>The right data value maximum.</value>
    public double RightMaxValue
    {
        get { return rightScaleInfo.Maximum; }
        set { rightScaleInfo.Maximum = value; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to [left show grid].
    /// </summary>
    /// <value><c>true</c> if [left show grid]; otherwise, <c>false</c>.</value>
    public bool LeftShowGrid
    {
        // Stored in IsEnabled, which SigGenChart_PaintScale reads to draw full-width grid lines
        // instead of short ticks at the scale edge.
        get { return leftScaleInfo.IsEnabled; }
        set { leftScaleInfo.IsEnabled = value; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to [right show grid].
    /// </summary>
    /// <value><c>true</c> if [right show grid]; otherwise, <c>false</c>.</value>
    public bool RightShowGrid
    {
        get { return rightScaleInfo.IsEnabled; }
        set { rightScaleInfo.IsEnabled = value; }
    }
    /// <summary>
    /// Sets the left scale foreground brush.
    /// </summary>
    /// <value>The left scale foreground brush.</value>
    public Brush LeftScaleForegroundBrush
    {
      set
      {
        leftScaleInfo.LineBrush = value;
      }
    }
    /// <summary>
    /// Sets the right scale foreground brush.
    /// </summary>
    /// <value>The right scale foreground brush.</value>
    public Brush RightScaleForegroundBrush
    {
      set
      {
        rightScaleInfo.LineBrush = value;
      }
    }
    /// <summary>
    /// Gets or sets the chart background brush.
    /// </summary>
    /// <value>The chart background brush.</value>
    public Brush ChartBackgroundBrush
    {
      get
      {
        // The getter assigns a white background to the canvas on first use, so the label
        // backgrounds in SigGenChart_PaintScale always get a brush.
        lock (this)
        {
          if (GridCanvas.Background == null)
            GridCanvas.Background = new SolidColorBrush(Colors.White);

          return GridCanvas.Background;
        }
      }

      set
      {
        lock (this)
        {
          GridCanvas.Background = value;
        }
      }
    }

    System.Windows.Media.Brush timeScaleForegroundBrush;
    /// <summary>
    /// Gets or sets the time scale foreground brush.
    /// </summary>
    /// <value>The time scale foreground brush.</value>
    public Brush TimeScaleForegroundBrush
    {
      get
      {
        lock (this)
        {
          // Defaults to gray on first read; every time-axis line and label takes this brush.
          if (timeScaleForegroundBrush == null)
            timeScaleForegroundBrush = new SolidColorBrush(Colors.Gray);

          return timeScaleForegroundBrush;
        }
      }

      set
      {
        lock (this)
        {
          timeScaleForegroundBrush = value;
        }
      }
    }
    /// <summary>
    /// Visible time range; DateTime.MinValue on both ends means cleared. The labels treat these
    /// ticks as UTC and convert them with ToLocalTime.
    /// </summary>
    System.DateTime left = System.DateTime.MinValue;

    System.DateTime right = System.DateTime.MinValue;
    /// <summary>
    /// Gets the right time.
    /// </summary>
    /// <value>The right.</value>
    public System.DateTime Right
    {
      get { return right; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether [left use fixed max min].
    /// </summary>
    /// <value><c>true</c> if [left use fixed max min]; otherwise, <c>false</c>.</value>
    public bool LeftUseFixedMaxMin
    {
        // Stored in IsVisible. RenderChart treats IsVisible as "keep the given Minimum/Maximum"
        // and only auto-ranges a side where it is false.
        get { return leftScaleInfo.IsVisible; }
        set { leftScaleInfo.IsVisible = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [right use fixed max min].
    /// </summary>
    /// <value><c>true</c> if [right use fixed max min]; otherwise, <c>false</c>.</value>
    public bool RightUseFixedMaxMin
    {
        get { return rightScaleInfo.IsVisible; }
        set { rightScaleInfo.IsVisible = value; }
    }

    bool showLeftScale;
    /// <summary>
    /// Gets or sets a value indicating whether [show left scale].
    /// </summary>
    /// <value><c>true</c> if [show left scale]; otherwise, <c>false</c>.</value>
    public bool ShowLeftScale
    {
      get { return showLeftScale; }
      set { showLeftScale = value; }
    }

    bool showRightScale;
    /// <summary>
    /// Gets or sets a value indicating whether [show right scale].
    /// </summary>
    /// <value><c>true</c> if [show right scale]; otherwise, <c>false</c>.</value>
    public bool ShowRightScale
    {
      get { return showRightScale; }
      set { showRightScale = value; }
    }

    /// <summary>
    /// When set, RoundMinMax seeds both extremes with 0, so the auto range always includes zero and
    /// a side counts as having data even with no observations.
    /// </summary>
    bool scaleFromZero;
    /// <summary>
    /// Gets or sets a value indicating whether [scale from zero].
    /// </summary>
    /// <value><c>true</c> if [scale from zero]; otherwise, <c>false</c>.</value>
    public bool ScaleFromZero
    {
      get { return scaleFromZero; }
      set { scaleFromZero = value; }
    }

    SamplingRate currentSamplingRate;
    /// <summary>
    /// Gets the current sampling rate.
    /// </summary>
    /// <value>The current sampling rate.</value>
    public SamplingRate CurrentSamplingRate
    {
      get { return currentSamplingRate; }
    }

    /// <summary>
    /// Gets the earliest of the last observation times of all series.
    /// </summary>
    public DateTime MinLastObservation
    {
      get
      {
        // Stays DateTime.MaxValue when no series holds any point.
        DateTime minLast = DateTime.MaxValue;

        foreach (List<PenSeries> seriesList in seriesMap.Values)
        {
          foreach (PenSeries series in seriesList)
          {
            if (series.Points != null && series.Points.Count > 0 && series.Points.Last().Observation.Timestamp < minLast)
              minLast = series.Points.Last().Observation.Timestamp;
          }
        }

        return minLast;
      }
    }

    /// <summary>
    /// Text shown in the sampling rate label; the constructor replaces this initial value through
    /// SigGenChart_ResetSamplingDescription.
    /// </summary>
    string samplingRate = StringResolver.GetInternedString(3296);

    #endregion


    #region ctor
    /// <summary>
    /// MouseMove is not attached here; TrendChart_MouseEnter attaches it when UsePenThickness is
    /// set.
    /// </summary>
    public TrendChart()
    {
      // Required to initialize variables
      InitializeComponent();

      // Hook-up event handlers
      this.SizeChanged += new SizeChangedEventHandler(TrendChart_SizeChanged);
      this.MouseEnter += new MouseEventHandler(TrendChart_MouseEnter);
      this.MouseLeave += new MouseEventHandler(TrendChart_MouseLeave);

      // Runs before any time scale is painted, so at this point usually only the stored text and
      // currentSamplingRate change.
      SigGenChart_ResetSamplingDescription(SamplingRate.Live);

      // Set scale visibility
      this.ShowLeftScale = true;
      this.ShowRightScale = true;
    }

    #endregion

    /// <summary>
    /// Stores the sampling rate and updates the sampling rate label.
    /// </summary>
    /// <param name="rate">The sampling rate.</param>
    private void SigGenChart_ResetSamplingDescription(SamplingRate rate)
    {
      currentSamplingRate = rate;

      string rateText;
      // Maps each known rate to its display text; any other value falls to the default resolved
      // string.
      switch (rate)
      {
        case SamplingRate.Live:
          rateText = StringResolver.GetInternedString(3231);
          break;
        case SamplingRate.Raw:
          rateText = Strings.strSamplingRateRaw;
          break;
        case SamplingRate.OneSecond:
          rateText = Strings.strSamplingRateOneSec;
          break;
        case SamplingRate.TenSeconds:
          rateText = Strings.strSamplingRateTenSec;
          break;
        case SamplingRate.OneMinute:
          rateText = Strings.strSamplingRateOneMin;
          break;
        case SamplingRate.TenMinutes:
          rateText = Strings.strSamplingRateTenMin;
          break;
        case SamplingRate.OneHour:
          rateText = Strings.strSamplingRateOneHour;
          break;
        case SamplingRate.OneDay:
          rateText = Strings.strSamplingRateOneDay;
          break;
        default:
          rateText = StringResolver.GetInternedString(3208);
          break;
      }

      // Combines the caption and the rate text through a resolved format string with two
      // arguments.
      samplingRate = string.Format(StringResolver.GetInternedString(3320), Strings.strSamplingRate, rateText);

      // Looks for the label created in SigGenChart_PaintTimeScale. When it is not found, only the
      // stored text changes and the next time-scale paint shows it.
      TextBlock samplingRateLabel = GridCanvas.FindName("SAMPLINGRATE") as TextBlock;
      if (samplingRateLabel != null)
      {
        samplingRateLabel.Text = samplingRate;
        // The layout pass refreshes ActualWidth for the new text before the label is
        // right-aligned.
        samplingRateLabel.UpdateLayout();
        samplingRateLabel.SetValue(Canvas.LeftProperty, SafeActualWidth - samplingRateLabel.ActualWidth);
      }
    }

    /// <summary>
    /// Ends hover tracking and removes the cursor line and tooltip; isMouseDown means tracking is
    /// active, not that a button is held.
    /// </summary>
    private void TrendChart_MouseLeave(object sender, MouseEventArgs e)
    {
      if (isMouseDown)
      {
        this.ReleaseMouseCapture();
        this.MouseMove -= new MouseEventHandler(TrendChart_MouseMove);
        isMouseDown = false;
      }

      SpotCanvas.Children.Clear();
    }
    private void TrendChart_MouseEnter(object sender, MouseEventArgs e)
    {
      // The isMouseDown check keeps MouseMove from being subscribed twice when the pointer
      // re-enters.
      if (usePenThickness && isMouseDown == false)
      {
        this.MouseMove += new MouseEventHandler(TrendChart_MouseMove);
        this.CaptureMouse();
        isMouseDown = true;
      }
    }
    /// <summary>
    /// Tracks at the click position whether or not hover tracking is active.
    /// </summary>
    private void TrendChart_MouseUp(object sender, MouseButtonEventArgs e)
    {
      TrendChart_TrackSpots((MouseEventArgs)e);
    }
    private void TrendChart_MouseMove(object sender, MouseEventArgs e)
    {
      if (isMouseDown)
        TrendChart_TrackSpots((MouseEventArgs)e);
    }
    /// <summary>
    /// Snaps a vertical cursor line to nearby observation spots and lists their values in a
    /// tooltip. The out value from GetNearestSpots becomes the line's x coordinate.
    /// </summary>
    private void TrendChart_TrackSpots(MouseEventArgs e)
    {
      Point pos = e.GetPosition(SpotCanvas);
      Point nodePos = pos;

      double dist;
      ObservationSpot[] matchedSpotNodes = spots.GetNearestSpots(nodePos.X, spotX, out dist);
      int x = (int)dist;
      spotX = nodePos.X;

      if (matchedSpotNodes != null)
      {
        Line line = this.SpotCanvas.FindName("LINESELECTOR") as Line;
        if (line != null)
        {
          // Leaves early when the cursor is already at that x, so the tooltip is not rebuilt on
          // every move.
          if (line.X1 == x)
            return;

          this.SpotCanvas.Children.Remove(line);
        }

        line = new Line
        {
          X1 = (int)dist,
          Y1 = 0,
          X2 = (int)dist,
          Y2 = this.SpotCanvas.ActualHeight,
          Stroke = new SolidColorBrush(Colors.Black),
          Height = this.SpotCanvas.ActualHeight,
          Width = this.SpotCanvas.ActualWidth,
          StrokeThickness = 1,
          Name = "LINESELECTOR"
        };
        SpotCanvas.Children.Add(line);

        StackPanel sp = this.SpotCanvas.FindName("TOOLTIP") as StackPanel;

        // The tooltip panel is created once and reused, found again by name on later calls.
        if (sp == null)
        {
          sp = new StackPanel();
          sp.Orientation = Orientation.Horizontal;
          sp.Name = "TOOLTIP";
          SpotCanvas.Children.Add(sp);
        }

        lock (sp)
        {
          // Collapses every existing marker first, so markers left over from an earlier, longer
          // match stay hidden.
          foreach (FrameworkElement obj in sp.Children)
          {
            obj.Visibility = Visibility.Collapsed;
          }

          int count = 0;

          foreach (ObservationSpot spot in matchedSpotNodes)
          {
            SpotMarker spotMarker;
            // Reuses the marker at this index if one exists; otherwise appends a new one.
            if (sp.Children.Count >= count + 1)
            {
              spotMarker = sp.Children[count] as SpotMarker;
            }
            else
            {
              spotMarker = new SpotMarker
              {
                Margin = new Thickness(0, 0, 0, 2)
              };

              sp.Children.Add(spotMarker);
            }

            ((FrameworkElement)spotMarker).DataContext = spot;
            // Spots of hidden pens keep their slot but are collapsed.
            spotMarker.Visibility = (spot.Pen.IsVisible == true) ? Visibility.Visible : Visibility.Collapsed;

            count++;
          }
        }

        sp.SetValue(Canvas.TopProperty, (double)0);

        // In the right half the tooltip is placed left of the cursor so it stays on the canvas; on
        // a 400-pixel canvas at x = 300 it goes to 300 - width - 2.
        if (x > SpotCanvas.ActualWidth / 2)
        {
          sp.UpdateLayout();
          sp.SetValue(Canvas.LeftProperty, (double)x - sp.ActualWidth - 2);
        }
        else
          sp.SetValue(Canvas.LeftProperty, (double)x + 3);
      }
      else
        SpotCanvas.Children.Clear();
    }

    /// <summary>
    /// Falls back to 50 before the first layout; maxY then becomes 50 - 42 - 5 = 3.
    /// </summary>
    public double SafeActualHeight
    {
      get
      {
        return (LayoutRoot.ActualHeight == 0) ? 50 : LayoutRoot.ActualHeight;
      }
    }
    /// <summary>
    /// Falls back to 200 before the first layout, so width-based math never divides by zero.
    /// </summary>
    public double SafeActualWidth
    {
      get
      {
        return (LayoutRoot.ActualWidth == 0) ? 200 : LayoutRoot.ActualWidth;
      }
    }
    /// <summary>
    /// Only resizes and clips the canvases; nothing is redrawn until the next render with a new
    /// range.
    /// </summary>
    void TrendChart_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      GridCanvas.Width = GraphCanvas.Width = SpotCanvas.Width = e.NewSize.Width;
      GridCanvas.Height = GraphCanvas.Height = SpotCanvas.Height = e.NewSize.Height;

      // The clip stops curves 38 pixels above the bottom, so a 300-pixel chart clips at 262 and
      // drawing stays out of the label band. Heights of 42 or less keep the previous clip.
      if (e.NewSize.Height > gridYOffset)
      {
        GraphCanvas.Clip = new System.Windows.Media.RectangleGeometry
          {
            Rect = new Rect(
                new Point(0, 0),
                new Point(e.NewSize.Width, e.NewSize.Height - (gridYOffset - 4))
                )
          };

        SpotCanvas.Clip = new System.Windows.Media.RectangleGeometry
        {
          Rect = new Rect(
              new Point(0, 0),
              new Point(e.NewSize.Width, e.NewSize.Height - (gridYOffset - 4))
              )
        };
      }
    }
    /// <summary>
    /// Paints the scale.
    /// </summary>
    /// <param name="whichScale">The scale.</param>
    /// <param name="scaleInfo">The scale info.</param>
    private void SigGenChart_PaintScale(PenScale whichScale, TrendSeriesOptions scaleInfo)
    {
      // Scale is reset to 0 in RenderChart, so a side with no computed factors is skipped.
      if (scaleInfo.Scale == 0)
        return;

      double minPixelsBetweenVertAxisLabels = 100;

      double dataRange = scaleInfo.Maximum - scaleInfo.Minimum;
      // The label step is the data range covered by 100 pixels, rounded down to a power of ten.
      // For 0..1000 with maxY 250: 1000 / 250 * 100 = 400, log10 = 2.6, floor 2, yunit = 100.
      double unitsBetweenLabels = dataRange / maxY * minPixelsBetweenVertAxisLabels;

      double yInterval = Math.Floor(Math.Log10(Math.Abs(unitsBetweenLabels)));

      int deltaDecimals = 0;

      double yunit = Math.Pow(10, yInterval);

      //If the y axis becomes too condensed, halve the units.
      if ((scaleInfo.Maximum - scaleInfo.Minimum) / yunit < 4)
      {
        yunit = yunit / 2;
        deltaDecimals = 1;
      }

      string formatString;
      double yval = 1;
      // Positive exponents use integer labels. The first label is the first multiple of yunit
      // above Minimum, so a minimum of 0 with yunit 100 starts at 100.
      if (yInterval > 0)
      {
        formatString = "0";

        yval = Math.Floor(scaleInfo.Minimum / yunit) * yunit + yunit;
      }
      else
      {
        // One zero per decimal place; an exponent of 0 with the halved step gives "0.0".
        formatString = "0.";
        for (int i = 0; i < -yInterval + deltaDecimals; i++)
          formatString += "0";

        // Rounding removes float residue: a minimum of 0.25 with yunit 0.1 gives
        // 0.30000000000000004, rounded to 0.3.
        yval = Math.Round(Math.Floor(scaleInfo.Minimum / yunit) * yunit + yunit, (int)-yInterval + deltaDecimals);
      }

      UIElementCollection gridChildren = GridCanvas.Children;

      //Paint structure of grid scale
      Line scaleLine = new Line();
      scaleLine.Stroke = scaleInfo.LineBrush;
      scaleLine.StrokeThickness = .5;

      // The axis line sits at x = 0 for the left scale and at the right edge for the right scale.
      scaleLine.X1 = whichScale == PenScale.Left ? 0 : SafeActualWidth;
      scaleLine.Y1 = gridXOffset;
      scaleLine.X2 = whichScale == PenScale.Left ? 0 : SafeActualWidth;
      scaleLine.Y2 = gridXOffset + maxY + gridBottomMargin;

      gridChildren.Add(scaleLine);

      //Paint value marks along grid scale
      double pixelPerUnit = maxY / (scaleInfo.Maximum - scaleInfo.Minimum);
      while (yval <= scaleInfo.Maximum)
      {
        // For 0..1000 with maxY 250, the value 100 maps to 25 pixels, drawn at y = 5 + 250 - 25 =
        // 230.
        long linePosOnGrid = (long)((yval - scaleInfo.Minimum) * pixelPerUnit);

        // IsEnabled draws the line across the whole width; otherwise a 5-pixel tick is drawn at
        // the scale's own edge.
        if (scaleInfo.IsEnabled)
        {
          scaleLine = new Line();
          scaleLine.Stroke = scaleInfo.LineBrush;
          scaleLine.StrokeThickness = .5;
          scaleLine.StrokeEndLineCap = PenLineCap.Round;

          scaleLine.X1 = 0;
          scaleLine.Y1 = gridXOffset + maxY - linePosOnGrid;

          scaleLine.X2 = SafeActualWidth;
          scaleLine.Y2 = gridXOffset + maxY - linePosOnGrid;
        }
        else
        {
          scaleLine = new Line();
          scaleLine.Stroke = scaleInfo.LineBrush;
          scaleLine.StrokeThickness = .75;
          scaleLine.StrokeEndLineCap = PenLineCap.Round;

          scaleLine.X1 = whichScale == PenScale.Left ? 0 : SafeActualWidth - gridRightMargin;
          scaleLine.Y1 = gridXOffset + maxY - linePosOnGrid;

          scaleLine.X2 = whichScale == PenScale.Left ? gridRightMargin : SafeActualWidth;
          scaleLine.Y2 = gridXOffset + maxY - linePosOnGrid;
        }

        gridChildren.Add(scaleLine);

        TextBlock label = new TextBlock
        {
          Text = yval.ToString(formatString), //Format the string first since it is used later for layout
          FontSize = 8,
          Foreground = scaleInfo.LineBrush,
          Padding = new Thickness(2, 0, 2, 0)
        };

        // The label sits on a panel filled with the chart background, so the grid line does not
        // show through the text.
        StackPanel labelBackground = new StackPanel
        {
          Background = ChartBackgroundBrush
        };

        labelBackground.Children.Add(label);
        gridChildren.Add(labelBackground);

        // The layout pass gives the ActualWidth needed to right-align labels of the right scale;
        // the -6 moves the label up so it sits across its line.
        labelBackground.UpdateLayout();
        labelBackground.SetValue(Canvas.TopProperty, Convert.ToDouble(gridXOffset + maxY - linePosOnGrid - 6));
        labelBackground.SetValue(Canvas.LeftProperty, (double)(whichScale == PenScale.Left ? gridRightMargin : SafeActualWidth - gridRightMargin - labelBackground.ActualWidth));

        yval += yunit;

        // In the decimal case each step is rounded again so repeated addition does not drift; with
        // the halved step no rounding is applied.
        if (yInterval < 0 && deltaDecimals == 0)
          yval = Math.Round(yval, (int)-yInterval);
      }
    }
    /// <summary>
    /// Paints the time scale.
    /// </summary>
    private void SigGenChart_PaintTimeScale()
    {
      //Scale is about 100 pixels wide, but we don't know how wide the actual control is so we're going to guess how big about 80 pixels is
      double maxScaleWidth = 80;

      TimeSpan rangeToRender = right.Subtract(left);
      // Holds the seconds covered by 80 pixels, not ticks: one hour on 800 pixels gives 3600 / 800
      // * 80 = 360.
      double ticksPerPixel = rangeToRender.TotalSeconds / this.SafeActualWidth * maxScaleWidth;

      long ticksBetweenLines;
      long ticksBetweenMarks;
      string timeScaleFormat;

      // Candidate line spacings in seconds, from one second to about a year.
      long[] gridIntervals = new long[]{  1, //1 second
                                        5, //5 seconds
                                        10, //10 seconds
                                        60, //1 minute
                                        60 * 5, //5 minutes
                                        60 * 10,  //10 minutes
                                        60 * 30, //30 minutes
                                        60 * 60, //1 hour
                                        60 * 60 * 4, //4 hours
                                        60 * 60 * 12, //12 hours
                                        60 * 60 * 24, //24 hours
                                        60 * 60 * 24 * 7, //7 days
                                        60 * 60 * 24 * 7 * 4, //4 weeks
                                        60 * 60 * 24 * 7 * 4 * 3,  //3 months
                                        60 * 60 * 24 * 7 * 52}; //1 year

      // Defaults: marks every 0.1 s, labelled lines every second; these are used when 80 pixels
      // cover under one second.
      ticksBetweenMarks = ticksPerSecond / 10;
      ticksBetweenLines = ticksPerSecond;
      timeScaleFormat = StringResolver.GetInternedString(3132);

      if (ticksPerPixel >= 1)
      {
        double prevInterval = 0;

        // Picks the first spacing larger than the seconds per 80 pixels for labelled lines and the
        // spacing before it for marks; 360 gives lines every 600 s and marks every 300 s.
        foreach (long currInterval in gridIntervals)
        {
          if (currInterval <= ticksPerPixel)
          {
            prevInterval = currInterval;
            continue;
          }
          else
          {
            ticksBetweenLines = currInterval * ticksPerSecond;
            ticksBetweenMarks = (long)(prevInterval * ticksPerSecond);

            // Coarser spacings switch to other resolved formats, tested in order: above one day,
            // above four hours, above thirty minutes.
            if (currInterval > 24 * 60 * 60)
            {
              timeScaleFormat = StringResolver.GetInternedString(3122);
            }
            else if (currInterval > 4 * 60 * 60)
            {
              timeScaleFormat = StringResolver.GetInternedString(3120);
            }
            else if (currInterval > 30 * 60)
            {
              timeScaleFormat = StringResolver.GetInternedString(3126);
            }

            break;
          }
        }
      }

      UIElementCollection gridChildren = GridCanvas.Children;

      //Create the horizontal axis lines
      Line axisLine = new Line();
      axisLine.Stroke = TimeScaleForegroundBrush;
      axisLine.StrokeThickness = 0.5;
      axisLine.X1 = 0;
      axisLine.Y1 = gridXOffset + maxY + gridBottomMargin;
      axisLine.X2 = SafeActualWidth;
      axisLine.Y2 = gridXOffset + maxY + gridBottomMargin;

      gridChildren.Add(axisLine);

      //Start the vertical lines on the first mark after the left time
      long releventLeftTick = left.Ticks / ticksBetweenMarks * ticksBetweenMarks + ticksBetweenMarks;

      // The same pixels-per-tick ratio as xpixelstick.
      double ticksToPixelsRate = SafeActualWidth / (right.Subtract(left).Ticks);


      //Paint a mark every 'ticksBetweenMarks'
      double labelY = gridXOffset + maxY + gridBottomMargin;
      while (releventLeftTick < right.Ticks)
      {
        // Marks on a multiple of the line spacing get a label and a full-height line; the others
        // get a short tick between the plot bottom and the axis.
        bool hasLabel = ((releventLeftTick % ticksBetweenLines) == 0);

        //Convert from ticks to screen units
        long releventLeftPixel = releventLeftTick - left.Ticks;
        long linePosOnGrid = (long)(releventLeftPixel * ticksToPixelsRate);


        Line t = new Line();
        t.Stroke = TimeScaleForegroundBrush;
        t.StrokeThickness = .5;
        t.X1 = linePosOnGrid;
        t.Y1 = hasLabel ? 0 : gridXOffset + maxY;
        t.X2 = linePosOnGrid;
        t.Y2 = gridXOffset + maxY + gridBottomMargin;

        gridChildren.Add(t);

        if (hasLabel)
        {
          TextBlock timeScaleLabel = new TextBlock();
          // The tick count is read as UTC and shown in local time using the chosen format.
          timeScaleLabel.Text = new DateTime(releventLeftTick, DateTimeKind.Utc).ToLocalTime().ToString(timeScaleFormat);
          timeScaleLabel.FontSize = 8;
          timeScaleLabel.Foreground = TimeScaleForegroundBrush;

          timeScaleLabel.SetValue(Canvas.TopProperty, labelY);

          gridChildren.Add(timeScaleLabel);

          //Adjust the label to center on its mark, but don't allow the lables to run off the edge of the screen
          double xpos = linePosOnGrid - (timeScaleLabel.ActualWidth / 2);
          if (xpos < 0)
            xpos = 0;
          else if (SafeActualWidth < xpos + timeScaleLabel.ActualWidth)
            xpos = SafeActualWidth - timeScaleLabel.ActualWidth;

          timeScaleLabel.SetValue(Canvas.LeftProperty, xpos);
        }

        releventLeftTick += ticksBetweenMarks;
      }

      DateTime localLeft = left.ToLocalTime();
      DateTime localRight = right.ToLocalTime();

      TextBlock leftObsTime = new TextBlock
      {
        FontSize = 10,
        Foreground = TimeScaleForegroundBrush,
        Margin = new Thickness(2, 0, 0, 0)
      };

      TextBlock rightObsTime = new TextBlock
      {
        FontSize = 10,
        Foreground = TimeScaleForegroundBrush,
        Margin = new Thickness(0, 0, 2, 0)
      };

      double dataFromTopMargin = labelY;

      TextBlock dateTimeInfo = new TextBlock
      {
        FontSize = 10,
        Foreground = TimeScaleForegroundBrush
      };

      // On one local date, the date goes in the centre and times on both sides. Under three days,
      // each side shows a short date and a time. Otherwise only dates are shown.
      if (localLeft.Date == localRight.Date)
      {
        dateTimeInfo.Text = localLeft.Date.ToLongDateString();
        leftObsTime.Text = localLeft.ToLongTimeString();
        rightObsTime.Text = localRight.ToLongTimeString();
      }
      else if (this.right.Subtract(this.left).TotalDays < 3)
      {
        leftObsTime.Text = localLeft.ToShortDateString() + " " + localLeft.ToLongTimeString();
        rightObsTime.Text = localRight.ToShortDateString() + " " + localRight.ToLongTimeString();
      }
      else
      {
        leftObsTime.Text = localLeft.ToShortDateString();
        rightObsTime.Text = localRight.ToShortDateString();
      }


      // Named so SigGenChart_ResetSamplingDescription can find and right-align it later; it sits
      // 22 pixels below the axis at the right edge.
      TextBlock samplingRate = new TextBlock
      {
        FontSize = 10,
        Foreground = TimeScaleForegroundBrush,
        Text = this.samplingRate,
        Margin = new Thickness(0, 0, 2, 0),
        Name = "SAMPLINGRATE"
      };

      gridChildren.Add(samplingRate);
      samplingRate.UpdateLayout();
      samplingRate.SetValue(Canvas.TopProperty, (double)(dataFromTopMargin + 22));
      samplingRate.SetValue(Canvas.LeftProperty, SafeActualWidth - samplingRate.ActualWidth);

      gridChildren.Add(dateTimeInfo);
      dateTimeInfo.UpdateLayout();
      dateTimeInfo.SetValue(Canvas.TopProperty, (double)(dataFromTopMargin + 10));
      dateTimeInfo.SetValue(Canvas.LeftProperty, (double)(SafeActualWidth / 2 - dateTimeInfo.ActualWidth / 2));

      // Prefixes are added after the date text is chosen, so all three cases get them.
      leftObsTime.Text = Strings.strTimelineFrom + " " + leftObsTime.Text;
      rightObsTime.Text = Strings.strTimelineTo + " " + rightObsTime.Text;

      // With UsePenThickness the description is shown at the lower left, and the range ends become
      // buttons that raise RangeRequested; otherwise they are plain text.
      if (usePenThickness)
      {
        var trendChartLegend = new TextBlock
          {
            FontSize = 10,
            Foreground = this.TimeScaleForegroundBrush,
            Text = Description,
            Margin = new Thickness(2, 0, 0, 0)
          };

        gridChildren.Add(trendChartLegend);
        trendChartLegend.UpdateLayout();
        trendChartLegend.SetValue(Canvas.TopProperty, dataFromTopMargin + 22);
        trendChartLegend.SetValue(Canvas.LeftProperty, (double)0);

        // The style is looked up by key; a missing resource leaves Style null.
        var leftObsTimeButton = new Button
          {
            Name = "leftObsTimeButton",
            Style = this.Resources["CustomButtonStyle"] as Style,
            Padding = new Thickness(2, -1, 2, -1),
            Content = leftObsTime
          };

        gridChildren.Add(leftObsTimeButton);

        leftObsTimeButton.SetValue(Canvas.TopProperty, dataFromTopMargin + 11);
        leftObsTimeButton.SetValue(Canvas.LeftProperty, (double)0);
        leftObsTimeButton.Click += new RoutedEventHandler(TimelineButton_Click);

        var rightObsTimeButton = new Button
          {
            Name = "rightObsTimeButton",
            Style = this.Resources["CustomButtonStyle"] as Style,
            Padding = new Thickness(2, -1, 2, -1),
            Content = rightObsTime
          };

        gridChildren.Add(rightObsTimeButton);
        rightObsTimeButton.UpdateLayout();
        rightObsTimeButton.SetValue(Canvas.TopProperty, dataFromTopMargin + 11);
        rightObsTimeButton.SetValue(Canvas.LeftProperty, SafeActualWidth - rightObsTimeButton.ActualWidth);
        rightObsTimeButton.Click += new RoutedEventHandler(TimelineButton_Click);
      }
      else
      {
        gridChildren.Add(leftObsTime);
        leftObsTime.SetValue(Canvas.TopProperty, dataFromTopMargin + 11);
        leftObsTime.SetValue(Canvas.LeftProperty, (double)0);

        gridChildren.Add(rightObsTime);
        rightObsTime.UpdateLayout();
        rightObsTime.SetValue(Canvas.TopProperty, dataFromTopMargin + 11);
        rightObsTime.SetValue(Canvas.LeftProperty, SafeActualWidth - rightObsTime.ActualWidth);
      }

    }
    /// <summary>
    /// Reports the current range in local time, not the range that was clicked.
    /// </summary>
    private void TimelineButton_Click(object sender, RoutedEventArgs e)
    {

      if (RangeRequested != null)
      {
        RangeRequested(new RangeRequestedEventArgs(left.ToLocalTime(), right.ToLocalTime()));
      }

    }
    /// <summary>
    /// Detaches the range button handlers and then clears every GridCanvas child, so scales and the
    /// time axis must be painted again afterwards.
    /// </summary>
    private void UnHookToggleEventHandlers()
    {
      var leftbutton = GridCanvas.FindName("leftObsTimeButton") as Button;
      var rightButton = GridCanvas.FindName("rightObsTimeButton") as Button;

      if (leftbutton != null) { leftbutton.Click -= new RoutedEventHandler(TimelineButton_Click); }
      if (rightButton != null) { rightButton.Click -= new RoutedEventHandler(TimelineButton_Click); }

      this.GridCanvas.Children.Clear();
    }

    #region CHART_RENDERING
    /// <summary>
    /// Clears the scales, the plotted series and the time range.
    /// </summary>
    public void Clear()
    {
      // Resetting left and right to MinValue makes the next RenderData with a real range take the
      // full-repaint path.
      lock (this)
      {
        SigGenChart_ResetSamplingDescription(SamplingRate.Live);
        UnHookToggleEventHandlers();
        GraphCanvas.Children.Clear();

        SpotCanvas.Children.Clear();
        seriesMap.DetachAll();
        left = right = DateTime.MinValue;
        spots.Clear2();
      }
    }

    /// <summary>
    /// Renders updates within the current time range.
    /// </summary>
    /// <param name="dataObservations">The data observations.</param>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <param name="penMap">The pen map.</param>
    public void RenderUpdates(DataObservation[] dataObservations, DateTime left, DateTime right, Dictionary<Guid, Pen> penMap)
    {
      // Uses the stored range instead of the left and right arguments, so RenderData sees no
      // change and only adds points. Observations after the stored right edge are dropped first.
      // The nested lock on the same instance is reentrant.
      lock (this)
      {
        RenderData(
          dataObservations.Where(NotInFuture).ToArray(),
          this.left,
          this.right,
          penMap);
      }
    }

    /// <summary>
    /// Compares against the stored right edge.
    /// </summary>
    private bool NotInFuture(DataObservation observation)
    {
      return observation.Timestamp <= right;
    }

    /// <summary>
    /// Renders the observations for the given time range.
    /// </summary>
    /// <param name="dataObservations">The data observations.</param>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <param name="penMap">The pen map.</param>
    public void RenderData(IEnumerable<DataObservation> dataObservations, DateTime left, DateTime right, Dictionary<Guid, Pen> penMap)
    {
      lock (this)
      {
        // A changed range triggers a full rebuild of scales and curves; an equal range only
        // appends.
        if (this.left != left || this.right != right)
        {
          this.left = left;
          this.right = right;
          RenderChart(dataObservations, penMap, true);
        }
        else
        {
          RenderChart(dataObservations, penMap, false);
        }
      }
    }
    /// <summary>
    /// Collects the observations already held by all series that fall inside the current range,
    /// plus, for each series, the point just before left so its line still runs in from the left
    /// edge.
    /// </summary>
    private List<DataObservation> GetPastData()
    {
      List<DataObservation> allData = new List<DataObservation>();

      foreach (List<PenSeries> s in seriesMap.Values)
      {
        foreach (PenSeries draperSeries in s)
        {
          ObservationRecord prevDraw = null;

          foreach (ObservationRecord observationMark in draperSeries.Points)
          {
            if (observationMark.Observation.Timestamp >= left && observationMark.Observation.Timestamp <= right)
            {
              if (prevDraw != null && prevDraw.Observation.Timestamp < left)
              {
                allData.Add(prevDraw.Observation);
              }
              allData.Add(observationMark.Observation);
            }
            else
            {
              if (observationMark.Observation.Timestamp > right && prevDraw != null && prevDraw.Observation.Timestamp <= right)
              {
                allData.Add(prevDraw.Observation);
              }
            }

            prevDraw = observationMark;
          }
        }
      }

      return allData;
    }

    /// <summary>
    /// When repaintScales is set, or when an auto-ranged scale must grow, everything is cleared and
    /// drawn again. Otherwise the new observations are appended to the existing curves. Afterwards
    /// AddPoints refreshes the dashed live extensions.
    /// </summary>
    private void RenderChart(IEnumerable<DataObservation> dataObservations, Dictionary<Guid, Pen> penMap, bool repaintScales)
    {
      if (repaintScales)
      {
        // Order matters: SigGenChart_SetDrawingCoordinates sets maxY before the time scale uses
        // it, and SigGenChart_ComputeTimeScale sets xpixelstick before any point is plotted.
        UnHookToggleEventHandlers();

        UIElementCollection chartUpdateTargets = GraphCanvas.Children;
        chartUpdateTargets.Clear();

        SpotCanvas.Children.Clear();
        spots.Clear2();
        seriesMap.DetachAll();

        SigGenChart_SetDrawingCoordinates();
        SigGenChart_ComputeTimeScale();
        SigGenChart_PaintTimeScale();

        // Zero marks both scales as unused until their factors are computed below, so
        // SigGenChart_PaintScale skips a side without data.
        leftScaleInfo.Scale = rightScaleInfo.Scale = 0;

        bool useFixedLeftScale = false;
        bool useFixedRightScale = false;

        // A fixed range keeps the caller's values, except that NaN or double.MinValue become 0.
        if (leftScaleInfo.IsVisible)
        {
          useFixedLeftScale = true;
          if ((double.IsNaN(leftScaleInfo.Maximum) || leftScaleInfo.Maximum == double.MinValue))
          {
            leftScaleInfo.Maximum = 0;
          }
          if ((double.IsNaN(leftScaleInfo.Minimum) || leftScaleInfo.Minimum == double.MinValue))
          {
            leftScaleInfo.Minimum = 0;
          }
        }

        if (rightScaleInfo.IsVisible)
        {
          useFixedRightScale = true;
          if ((double.IsNaN(rightScaleInfo.Maximum) || rightScaleInfo.Maximum == double.MinValue))
          {
            rightScaleInfo.Maximum = 0;
          }
          if ((double.IsNaN(rightScaleInfo.Minimum) || rightScaleInfo.Minimum == double.MinValue))
          {
            rightScaleInfo.Minimum = 0;
          }
        }

        //Only calc the min-max roundings if there is a missing value
        if (!useFixedLeftScale || !useFixedRightScale)
        {
          double calculatedMinLeft;
          double calculatedMaxLeft;
          double calculatedMinRight;
          double calculatedMaxRight;

          RoundMinMax(dataObservations, penMap, out calculatedMinLeft, out calculatedMaxLeft, out calculatedMinRight, out calculatedMaxRight);

          if (!useFixedLeftScale)
          {
            // Extremes still at their seed values mean no OK observation belongs to that side, so
            // its scale stays unused.
            useFixedLeftScale = calculatedMinLeft == double.MaxValue || calculatedMaxLeft == double.MinValue ? false : true;
            if (useFixedLeftScale)
            {
              leftScaleInfo.Minimum = calculatedMinLeft;
              leftScaleInfo.Maximum = calculatedMaxLeft;
            }
          }

          if (!useFixedRightScale)
          {
            useFixedRightScale = calculatedMinRight == double.MaxValue || calculatedMaxRight == double.MinValue ? false : true;
            if (useFixedRightScale)
            {
              rightScaleInfo.Minimum = calculatedMinRight;
              rightScaleInfo.Maximum = calculatedMaxRight;
            }
          }
        }

        if (useFixedLeftScale)
        {
          // A flat range is widened by 5 each way, so all values of 20 give 15..25, and the scale
          // factor never divides by zero.
          if (leftScaleInfo.Minimum == leftScaleInfo.Maximum)
          {
            leftScaleInfo.Minimum -= 5;
            leftScaleInfo.Maximum += 5;
          }

          SigGenChart_CalculateLeftScaleFactors();

          if (ShowLeftScale)
          {
            SigGenChart_PaintScale(PenScale.Left, leftScaleInfo);
          }
        }

        if (useFixedRightScale)
        {
          if (rightScaleInfo.Minimum == rightScaleInfo.Maximum)
          {
            rightScaleInfo.Minimum -= 5;
            rightScaleInfo.Maximum += 5;
          }

          SigGenChart_CalculateRightScaleFactors();
          if (ShowRightScale)
          {
            SigGenChart_PaintScale(PenScale.Right, rightScaleInfo);
          }
        }

        // The label takes the sampling rate of the first observation. Empty input returns before
        // plotting and AddPoints, leaving only the grid drawn.
        if (useFixedLeftScale || useFixedRightScale)
        {
          DataObservation[] dataObsArray = dataObservations as DataObservation[] ?? dataObservations.ToArray();
          if (dataObsArray.Length > 0)
          {
            SigGenChart_ResetSamplingDescription(dataObsArray[0].SamplingRate);
          }
          else
            return;
        }
      }
      else if (!(this.leftScaleInfo.IsVisible && this.rightScaleInfo.IsVisible))
      {
        double minLeftObs;
        double maxLeftObs;
        double minRightObs;
        double maxRightObs;

        RoundMinMax(dataObservations, penMap, out minLeftObs, out maxLeftObs, out minRightObs, out maxRightObs);

        // A fixed side counts as having observations, so only auto-ranged sides are checked below.
        bool leftHasObs = (this.leftScaleInfo.IsVisible) ? true : (minLeftObs != double.MaxValue && maxLeftObs != double.MinValue);
        bool rightHasObs = (this.rightScaleInfo.IsVisible) ? true : (minRightObs != double.MaxValue && maxRightObs != double.MinValue);
        bool needsRepaint = false;

        if (!this.leftScaleInfo.IsVisible)
        {
          if (leftHasObs)
          {
            // Ranges only grow, never shrink: a scale of 0..100 that receives 130 becomes 0..130
            // and forces a repaint.
            if (minLeftObs < leftScaleInfo.Minimum || maxLeftObs > leftScaleInfo.Maximum)
            {
              leftScaleInfo.Maximum = Math.Max(maxLeftObs, leftScaleInfo.Maximum);
              leftScaleInfo.Minimum = Math.Min(minLeftObs, leftScaleInfo.Minimum);

              if ((leftScaleInfo.Minimum == leftScaleInfo.Maximum))
              {
                leftScaleInfo.Minimum -= 5;
                leftScaleInfo.Maximum += 5;
              }

              needsRepaint = true;
              SigGenChart_CalculateLeftScaleFactors();
            }
          }
        }

        if (!this.rightScaleInfo.IsVisible)
        {
          if (rightHasObs)
          {
            if (minRightObs < rightScaleInfo.Minimum || maxRightObs > rightScaleInfo.Maximum)
            {
              rightScaleInfo.Maximum = Math.Max(maxRightObs, rightScaleInfo.Maximum);
              rightScaleInfo.Minimum = Math.Min(minRightObs, rightScaleInfo.Minimum);

              if ((rightScaleInfo.Minimum == rightScaleInfo.Maximum))
              {
                rightScaleInfo.Minimum -= 5;
                rightScaleInfo.Maximum += 5;
              }

              needsRepaint = true;
              SigGenChart_CalculateRightScaleFactors();
            }
          }
        }

        if (needsRepaint)
        {
          // Points already plotted in range are collected and placed before the new ones, so the
          // whole range is redrawn under the new scale; maxY is kept from the last full rebuild.
          List<DataObservation> previousData = GetPastData();
          previousData.AddRange(dataObservations);
          dataObservations = previousData.ToArray();

          UnHookToggleEventHandlers();

          GraphCanvas.Children.Clear();
          SpotCanvas.Children.Clear();
          spots.Clear2();
          seriesMap.DetachAll();
          SigGenChart_ComputeTimeScale();
          SigGenChart_PaintTimeScale();
          if (showLeftScale)
            SigGenChart_PaintScale(PenScale.Left, leftScaleInfo);
          if (showRightScale)
            SigGenChart_PaintScale(PenScale.Right, rightScaleInfo);
        }
      }

      foreach (DataObservation dataObservation in dataObservations)
      {
        //Ignore messages later than the current time range
        if (dataObservation.Timestamp > this.right)
          continue;

        //Live data does not change the sampling rate description
        if (this.currentSamplingRate != dataObservation.SamplingRate)
        {
          if (dataObservation.SamplingRate == SamplingRate.Live)
            continue;

          SigGenChart_ResetSamplingDescription(dataObservation.SamplingRate);
        }

        // Observations without a pen in penMap are not drawn.
        if (!penMap.ContainsKey(dataObservation.DataPointId))
          continue;

        Pen pen = penMap[dataObservation.DataPointId];

        if (!seriesMap.ContainsKey(dataObservation.DataPointId))
          seriesMap.Add(dataObservation.DataPointId, new List<PenSeries>());

        List<PenSeries> observationSeriesList = seriesMap[dataObservation.DataPointId];

        // Continues on the newest curve of this data point; its last record decides which branch
        // below applies.
        PenSeries draperSeries = observationSeriesList.LastOrDefault();

        ObservationRecord prevMark = null;
        if (draperSeries != null)
          prevMark = draperSeries.Points.LastOrDefault();

        // No earlier point: only an OK observation starts a curve.
        if (prevMark == null)
        {
          //Start a new series
          if (dataObservation.Status == ObservationStatusCode.Ok)
          {
            draperSeries = new PenSeries(pen, UsePenThickness, pen.Scale == PenScale.Left ? leftScaleInfo : rightScaleInfo, this.SafeActualWidth, this.SafeActualHeight);
            observationSeriesList.Add(draperSeries);

            GraphCanvas.Children.Add(draperSeries.Curve);
            SigGenChart_PlotPoint(draperSeries, prevMark, dataObservation);
          }
        }
        else if (prevMark.Observation.Status == ObservationStatusCode.Ok)
        {
          if (dataObservation.Status == ObservationStatusCode.Ok)
          {
            //normal plotting... somewhere along the current line
            SigGenChart_PlotPoint(draperSeries, prevMark, dataObservation);
          }
          else
          {
            // A non-OK value after an OK one stays on the same curve; for Line pens
            // SigGenChart_PlotPoint continues it flat.
            SigGenChart_PlotPoint(draperSeries, prevMark, dataObservation);
          }
        }
        else
        {
          // After a non-OK point, only an OK observation starts a new curve; two non-OK points in
          // a row draw nothing.
          if (dataObservation.Status == ObservationStatusCode.Ok)
          {
            //Start a new series
            draperSeries = new PenSeries(pen, UsePenThickness, pen.Scale == PenScale.Left ? leftScaleInfo : rightScaleInfo, this.SafeActualWidth, this.SafeActualHeight);
            observationSeriesList.Add(draperSeries);

            GraphCanvas.Children.Add(draperSeries.Curve);
            SigGenChart_PlotPoint(draperSeries, prevMark, dataObservation);
          }
        }
      }

      // Refreshes layout on each curve once after all points are added.
      foreach (List<PenSeries> ss in seriesMap.Values)
      {
        foreach (PenSeries s in ss)
        {
          s.Curve.UpdateLayout();
        }
      }

      // Redraws the dashed live extensions after every render.
      AddPoints();
    }

    /// <summary>
    /// Multiplies the value by LivePen.ScaleFactor for live pens; other pens, and a factor of 1,
    /// return the value unchanged. SigGenChart_PlotPoint applies it to the previous period's last
    /// value.
    /// </summary>
    private double AdjustPenThickness(double pos, Pen pen)
    {
      var liveDataPen = pen as LivePen;

      if (liveDataPen != null)
      {
        if ((pen as LivePen).ScaleFactor != 1)
        {
          try
          {
            return pos * (pen as LivePen).ScaleFactor;
          }
          catch (OverflowException)
          {
            return 0;
          }
        }
        else
          return pos;
      }

      return pos;
    }

    /// <summary>
    /// Computes the horizontal pixels per tick.
    /// </summary>
    private void SigGenChart_ComputeTimeScale()
    {
      // 800 pixels over one hour (36,000,000,000 ticks) give about 2.2e-8 pixels per tick.
      xpixelstick = this.SafeActualWidth / this.right.Subtract(this.left).Ticks;
    }

    private void SigGenChart_PlotPoint(PenSeries line, ObservationRecord previousMark, DataObservation observation)
    {
      //Ignore observations that are not newer than the previous one
      if (previousMark != null && previousMark.Observation != null && previousMark.Observation.Timestamp >= observation.Timestamp)
        return;

      // With maxY 250, Minimum 0 and Scale 0.25, a value of 400 lands at y = 250 + 5 - 100 = 155.
      double x = observation.Timestamp.Subtract(left).Ticks * xpixelstick;
      double yPosval = maxY + gridXOffset - (observation.ScaledValue - line.Axis.Minimum) * line.Axis.Scale;

      if (previousMark != null)
      {
        double prevY = previousMark.Location.Y;

        // The sampling rate's numeric value is used as a period in seconds. When an aggregated
        // previous point ended on a different value and the next point comes more than one period
        // later, a point at that last value is inserted one period after it. A 60 s point at 10:00
        // followed by one at 10:05 inserts a point at 10:01.
        if ((int)previousMark.Observation.SamplingRate != 0 && previousMark.Observation.ScaledLastValue != previousMark.Observation.ScaledValue)
        {
          int period = (int)previousMark.Observation.SamplingRate;

          if (observation.Timestamp > previousMark.Observation.Timestamp.AddSeconds(period))
          {
            //Plot the last value of the previous period
            DateTime lastTime = previousMark.Observation.Timestamp.AddSeconds(period);
            double lastValue = previousMark.Observation.LastValue;
            double scaledLastValue = AdjustPenThickness(lastValue, line.SourcePen);
            // Points before left are held at x = -10, just off the canvas, instead of far to the
            // left.
            double lastX = Math.Max(lastTime.Subtract(left).Ticks * xpixelstick, -10);
            prevY = maxY + gridXOffset - (scaledLastValue - line.Axis.Minimum) * line.Axis.Scale;

            if (line.SourcePen.PenStyle != PenStyle.Hlc)
            {
              // Bar pens step horizontally at the old level and then vertically to the new one;
              // Line pens go straight to the inserted point.
              if (line.SourcePen.PenStyle == PenStyle.Bar)
                line.Curve.Points.Add(new Point(lastX, previousMark.Location.Y));

              if (line.SourcePen.PenStyle == PenStyle.Bar || line.SourcePen.PenStyle == PenStyle.Line)
                line.Curve.Points.Add(new Point(lastX, prevY));

              PlotPointNode(line, lastX, prevY);
            }

            // A synthetic observation carrying the inserted last value lets hover show that extra
            // point too.
            if (usePenThickness)
            {
              DataObservation lastObservation = new DataObservation
              {
                DataPointId = observation.DataPointId,
                Status = ObservationStatusCode.Ok,
                SamplingRate = previousMark.Observation.SamplingRate,
                Timestamp = lastTime,
                Value = lastValue,
                MinValue = lastValue,
                MaxValue = lastValue,
                LastValue = lastValue,
                ScaledValue = scaledLastValue,
                ScaledMinValue = scaledLastValue,
                ScaledMaxValue = scaledLastValue,
                ScaledLastValue = scaledLastValue,
                IsScalingApplied = true
              };

              spots.AddSpot(new ObservationSpot(line.SourcePen, lastObservation, new Point(lastX, previousMark.Location.Y), line.SourcePen.Brush));
            }
          }
        }

        // The previous record's Offset moves to the new x at the previous level; for Bar pens this
        // corner keeps the bar flat until the new timestamp.
        previousMark.Offset = new Point(Math.Max(x, -10), prevY);
        if (previousMark.Observation.Status == ObservationStatusCode.Ok && line.SourcePen.PenStyle == PenStyle.Bar)
          line.Curve.Points.Add(previousMark.Offset);
      }

      Point newPoint = new Point(Math.Max(x, -10), yPosval);

      // OK observations get a record with a pixel location. Non-OK records keep the observation
      // only, leaving Location at its default.
      if (observation.Status == ObservationStatusCode.Ok)
      {
        var points = line.Points;
        points.Add(new ObservationRecord()
        {
          Observation = observation,
          Location = newPoint
        });

        if (line.SourcePen.PenStyle == PenStyle.Hlc)
        {
          //Plot a PlotHLCNode
          PlotHlcNode(line, observation);
        }
        else
        {
          if (line.SourcePen.PenStyle == PenStyle.Line || line.SourcePen.PenStyle == PenStyle.Bar)
          {
            //Continuing along the same path
            line.Curve.Points.Add(newPoint);
          }

          //Plot a PlotPointNode
          PlotPointNode(line, newPoint.X, newPoint.Y);
        }
      }
      else
      {
        var points = line.Points;
        points.Add(new ObservationRecord()
        {
          Observation = observation
        });

        // For Line pens a non-OK point extends the previous level horizontally to the new x.
        if (previousMark != null)
        {
          if (line.SourcePen.PenStyle == PenStyle.Line)
          {
            //Horizontal line from the previous value
            newPoint.Y = previousMark.Offset.Y;

            line.Curve.Points.Add(newPoint);
          }

          //Plot a PlotPointNode
          PlotPointNode(line, newPoint.X, previousMark.Offset.Y);
        }
      }

      // A hover spot is added for every observation, OK or not.
      if (usePenThickness)
      {
        var observationIndicator = new ObservationSpot(line.SourcePen, observation, newPoint, line.SourcePen.Brush);

        spots.AddSpot(observationIndicator);
      }
    }
    /// <summary>
    /// Draws a high-low bar from ScaledMaxValue to ScaledMinValue plus a tick at ScaledLastValue.
    /// The tick is 75 % of one period wide and at least 2 pixels: a 60 s period at 800 pixels per
    /// hour gives 60 * 800 / 3600 * 0.75 = 10.
    /// </summary>
    private void PlotHlcNode(PenSeries line, DataObservation observation)
    {
      double barHeight;
      int ixVal, iyPosMin, iyPosMax, ibarHeight;

      ixVal = (int)(observation.Timestamp.Subtract(left).Ticks * xpixelstick);

      barHeight = System.Math.Max(2, (new TimeSpan(0, 0, (int)observation.SamplingRate)).Ticks * xpixelstick * 0.75);

      iyPosMax = (int)(maxY + gridXOffset - (observation.ScaledMaxValue - line.Axis.Minimum) * line.Axis.Scale);
      iyPosMin = (int)(maxY + gridXOffset - (observation.ScaledMinValue - line.Axis.Minimum) * line.Axis.Scale);
      ibarHeight = (int)barHeight;

      int yPosVal = (int)(maxY + gridXOffset - (observation.ScaledLastValue - line.Axis.Minimum) * line.Axis.Scale);

      //Plot the upper or vertical part of the node
      if ((int)observation.SamplingRate != 0)
      {
        Line hlcBar = new Line
        {
          Width = GraphCanvas.ActualWidth,
          Height = GraphCanvas.ActualHeight,
          Stroke = line.SourcePen.Brush,
          StrokeThickness = 1,
          X1 = ixVal,
          X2 = ixVal,
          Y1 = iyPosMax,
          Y2 = iyPosMin,
          Visibility = line.SourcePen.IsVisible ? Visibility.Visible : Visibility.Collapsed
        };

        GraphCanvas.Children.Add(hlcBar);
        // Segments are kept on the series as well as added to the canvas.
        line.Segments.Add(hlcBar);
      }

      //Plot the lower or hoizontal part of the node
      Line hlcMark = new Line
      {

        Width = GraphCanvas.ActualWidth,
        Height = GraphCanvas.ActualHeight,
        Stroke = line.SourcePen.Brush,
        StrokeThickness = 1,
        X1 = ixVal,
        X2 = ixVal + ibarHeight,
        Y1 = yPosVal,
        Y2 = yPosVal,
        Visibility = line.SourcePen.IsVisible ? Visibility.Visible : Visibility.Collapsed
      };

      GraphCanvas.Children.Add(hlcMark);
      line.Segments.Add(hlcMark);
    }
    private void PlotPointNode(PenSeries line, double x, double yPos)
    {
      const double ELLIPSEWIDTHHEIGHT = 5;

      // Markers are drawn only with UsePenThickness: a 5-pixel white circle centred on (x, yPos)
      // in the pen's colour.
      if (usePenThickness)
      {
        //Draw a node
        Ellipse plotNode = new Ellipse
        {
          Height = ELLIPSEWIDTHHEIGHT,
          Width = ELLIPSEWIDTHHEIGHT,
          Fill = new SolidColorBrush(Colors.White),
          Stroke = line.SourcePen.Brush,
          StrokeThickness = 1,
          Visibility = line.SourcePen.IsVisible ? Visibility.Visible : Visibility.Collapsed
        };

        plotNode.SetValue(Canvas.TopProperty, (double)(yPos - ELLIPSEWIDTHHEIGHT / 2));
        plotNode.SetValue(Canvas.LeftProperty, (double)(x - ELLIPSEWIDTHHEIGHT / 2));

        GraphCanvas.Children.Add(plotNode);
        line.Markers.Add(plotNode);
      }
    }

    private void AddPoints()
    {
      // The live edge is two seconds before now. A range that starts later returns early; a range
      // that ends earlier clamps the edge to the right border.
      DateTime now = DateTime.UtcNow;

      DateTime min = now.AddSeconds(-2);

      TimeSpan d = min.Subtract(left);

      double currentPos = d.Ticks * xpixelstick;
      if (currentPos < 0)
        return;

      if (currentPos > SafeActualWidth)
        currentPos = SafeActualWidth;

      lock (pointSets)
      {
        // Every call starts by removing and disposing the previous dashed traces.
        foreach (DashedTrace node in pointSets)
        {
          GraphCanvas.Children.Remove(node.DashedLine);
          node.Dispose();
        }

        pointSets.Clear();

        foreach (List<PenSeries> series in seriesMap.Values)
        {
          // Only the newest curve of each data point is used, and only if its first point has a
          // sampling rate of zero.
          PenSeries lastDataPointWithSamplingRate0 = series.LastOrDefault();
          if (lastDataPointWithSamplingRate0 == null ||
              lastDataPointWithSamplingRate0.Points.Count <= 0 ||
              lastDataPointWithSamplingRate0.Points[0] == null)
            continue;

          if ((int)lastDataPointWithSamplingRate0.Points[0].Observation.SamplingRate != 0)
            continue;

          ObservationRecord lastDataMark = lastDataPointWithSamplingRate0.Points.LastOrDefault();

          if (lastDataMark == null || lastDataMark.Observation == null)
            continue;

          // The last point must be OK and left of the live edge to get an extension.
          if (lastDataMark.Observation.Status != ObservationStatusCode.Ok)
            continue;

          Point pos = lastDataMark.Location;
          if (pos.X >= currentPos)
            continue;

          // A flat dashed line from the last plotted point to the live edge at the same height.
          DashedTrace newLine = new DashedTrace(lastDataPointWithSamplingRate0);
          newLine.DashedLine.Points.Add(new Point(lastDataMark.Location.X, lastDataMark.Location.Y));
          newLine.DashedLine.Points.Add(new Point(currentPos, lastDataMark.Location.Y));

          GraphCanvas.Children.Add(newLine.DashedLine);
          pointSets.Add(newLine);
        }
      }
    }
    #endregion




    #region RENDER_SCALES_AND_LABELS

    /// <summary>
    /// Sets the drawing coordinates.
    /// </summary>
    private void SigGenChart_SetDrawingCoordinates()
    {
      // Plot height left after the top offset, the bottom label band and the margin.
      maxY = SafeActualHeight - gridYOffset - gridBottomMargin;
    }
    /// <summary>
    /// Calculates the left scale factor.
    /// </summary>
    private void SigGenChart_CalculateLeftScaleFactors()
    {
        // Pixels per value unit: a height of 300 with range 0..1000 gives 253 / 1000 = 0.253.
        leftScaleInfo.Scale = (SafeActualHeight - gridYOffset - gridBottomMargin) / (leftScaleInfo.Maximum - leftScaleInfo.Minimum);
    }
    /// <summary>
    /// Calculates the right scale factor.
    /// </summary>
    private void SigGenChart_CalculateRightScaleFactors()
    {
        rightScaleInfo.Scale = (SafeActualHeight - gridYOffset - gridBottomMargin) / (rightScaleInfo.Maximum - rightScaleInfo.Minimum);
    }

    /// <summary>
    /// Rounds the min max.
    /// </summary>
    /// <param name="dataObservations">The data observations.</param>
    /// <param name="penMap">The pen map.</param>
    /// <param name="minLeftObs">The min left obs.</param>
    /// <param name="maxLeftObs">The max left obs.</param>
    /// <param name="minRightObs">The min right obs.</param>
    /// <param name="maxRightObs">The max right obs.</param>
    private void RoundMinMax(IEnumerable<DataObservation> dataObservations, Dictionary<Guid, Pen> penMap, out double minLeftObs, out double maxLeftObs, out double minRightObs, out double maxRightObs)
    {
      // Finds the extremes without rounding them: ScaledValue of each OK observation, plus
      // ScaledLastValue when the sampling rate is nonzero. Any pen not on the left scale counts
      // toward the right. Seeds of MaxValue and MinValue signal "no data" to RenderChart unless
      // ScaleFromZero seeds them with 0.
      minLeftObs = ScaleFromZero ? 0 : double.MaxValue;
      minRightObs = ScaleFromZero ? 0 : double.MaxValue;
      maxLeftObs = ScaleFromZero ? 0 : double.MinValue;
      maxRightObs = ScaleFromZero ? 0 : double.MinValue;

      foreach (DataObservation obs in dataObservations)
      {
        if (obs.Status != ObservationStatusCode.Ok)
          continue;

        if (!penMap.ContainsKey(obs.DataPointId))
          continue;

        Pen pen = penMap[obs.DataPointId];

        if (pen.Scale == PenScale.Left)
        {
          if (obs.ScaledValue < minLeftObs)
            minLeftObs = obs.ScaledValue;
          if (maxLeftObs < obs.ScaledValue)
            maxLeftObs = obs.ScaledValue;

          if ((int)obs.SamplingRate != 0)
          {
            if (obs.ScaledLastValue < minLeftObs)
              minLeftObs = obs.ScaledLastValue;
            if (maxLeftObs < obs.ScaledLastValue)
              maxLeftObs = obs.ScaledLastValue;
          }
        }
        else
        {
          if (obs.ScaledValue < minRightObs)
            minRightObs = obs.ScaledValue;
          if (maxRightObs < obs.ScaledValue)
            maxRightObs = obs.ScaledValue;

          if ((int)obs.SamplingRate != 0)
          {
            if (obs.ScaledLastValue < minRightObs)
              minRightObs = obs.ScaledLastValue;
            if (maxRightObs < obs.ScaledLastValue)
              maxRightObs = obs.ScaledLastValue;
          }
        }
      }
    }

    #endregion
  }
}
