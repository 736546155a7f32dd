/*
 * Draws a disk-usage pie from a 0–100 percentage and switches its template parts on and off by
 * drive state. Available and DriveState reach the visuals through ApplyAvailable and
 * ApplyDriveState. These run from the CLR setters and from the dependency-property change
 * callbacks. Each Apply method is a no-op until OnApplyTemplate has found the named parts, so it
 * runs both at that point and on each later change. OnSizeChanged keeps the control square and
 * re-lays the wedge path. The path runs from the centre to the right edge, along the arc, and back
 * to the centre.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MisaLio.Client.M2MDemo
{
    /// <summary>
    /// Good shows the pie, and each other value shows its own message panel over a grey ellipse.
    /// </summary>
    public enum DriveStates { Good, NoDiskInfo, NoDiskInDrive }

    public class DrivePieChart : Control
    {
        #region Override
        public DrivePieChart()
        {
            // The property's unset default is Good, the first enum value, so this assignment
            // changes it and the chart starts in the no-info look.
            this.DefaultStyleKey = typeof(DrivePieChart);
            this.DriveState = DriveStates.NoDiskInfo;
        }
        #endregion

        #region Properties

        public static readonly DependencyProperty AvailableProperty
            = DependencyProperty.Register("Available", typeof(int), typeof(DrivePieChart), new PropertyMetadata(OnAvailablePropertyChanged));

        public int Available
        {
            get { return (int)GetValue(AvailableProperty); }
            set
            {
                // Bindings and direct SetValue calls skip this setter and reach ApplyAvailable
                // through OnAvailablePropertyChanged instead, so the geometry follows either way.
                ApplyAvailable(value);
                SetValue(AvailableProperty, value);
            }
        }

        public static readonly DependencyProperty DriveStateProperty
            = DependencyProperty.Register("DriveState", typeof(DriveStates), typeof(DrivePieChart), new PropertyMetadata(OnDriveStatePropertyChanged));

        public DriveStates DriveState
        {
            get { return (DriveStates)GetValue(DriveStateProperty); }
            set
            {
                ApplyDriveState(value);
                SetValue(DriveStateProperty, value);
            }
        }
        #endregion

        #region EventHandlers
        private static void OnAvailablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback ignores the old and new values in the event arguments and reapplies
            // whatever value the property holds now.
            DrivePieChart control = d as DrivePieChart;
            if (control != null)
            {
                control.ApplyAvailable(control.Available);
            }
        }

        private static void OnDriveStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrivePieChart control = d as DrivePieChart;
            if (control != null)
            {
                control.ApplyDriveState(control.DriveState);
            }
        }


        #endregion

        #region Helper Methods
        /// <summary>
        /// Moves only the arc's end point, because the path's start and first line are set in
        /// OnSizeChanged. The arc sweeps from the rightmost point of the ellipse to the point at
        /// angle 2π·value/100, measured from that rightmost point. Negative values and a missing
        /// arc part leave the drawing unchanged.
        /// </summary>
        protected void ApplyAvailable(int value)
        {
            if (_mainArcSegment != null && value >= 0)
            {
                // The value 150 becomes 50, and 100 is kept as it is.
                if (value > 100) value %= 100;

                double angle = 2 * Math.PI * value / 100.0;

                // At 100 the end point would equal the start point, and an arc with identical ends
                // is not drawn. The tiny offset keeps a full circle visible.
                if (angle >= 2 * Math.PI)
                {
                    angle = 2 * Math.PI - 0.000001;
                }

                _mainArcSegment.Size = new Size(this.ActualWidth / 2.0, this.ActualHeight / 2.0);

                // With a 100×100 control and a value of 25, the angle is π/2, so the point is (50,
                // 0), the top centre. Y is subtracted because screen Y grows downward.
                _mainArcSegment.Point = new Point(
                    this.ActualWidth / 2.0 * (1 + Math.Cos(angle)),
                    this.ActualHeight / 2.0 * (1 - Math.Sin(angle))
                );

                // Above 50 the arc spans more than half the ellipse, so the large-arc flag is
                // needed.
                _mainArcSegment.IsLargeArc = (value > 50);

                // The text shows the value after the modulo step, not the raw input.
                if (_percentText != null) _percentText.Text = value.ToString();
            }
        }

        protected void ApplyDriveState(DriveStates value)
        {
            if (_grayEllipse != null)
            {
                // The grey ellipse covers the pie in both non-Good states.
                _grayEllipse.Visibility = (value != DriveStates.Good) ? Visibility.Visible : Visibility.Collapsed;
            }

            if (_textNoDiskInDrive != null)
            {
                _textNoDiskInDrive.Visibility = (value == DriveStates.NoDiskInDrive) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (_textNoDiskInfo != null)
            {
                _textNoDiskInfo.Visibility = (value == DriveStates.NoDiskInfo) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Template

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Setting Width and Height to the smaller side triggers another layout pass and a
            // further SizeChanged with a square size.
            if (e.NewSize.Height != e.NewSize.Width)
            {
                this.Height = this.Width = Math.Min(e.NewSize.Height, e.NewSize.Width);
            }

            if (_mainPathFigure != null)
            {
                _mainPathFigure.StartPoint = new Point(
                    this.ActualWidth / 2.0,
                    this.ActualHeight / 2.0);
            }
            if (_firstLineSegment != null)
            {
                _firstLineSegment.Point = new Point(
                    this.ActualWidth,
                    this.ActualHeight / 2.0);
            }
            if (_mainArcSegment != null)
            {

                _mainArcSegment.Size = new Size(this.ActualWidth / 2.0, this.ActualHeight / 2.0);
            }
            if (_lastLineSegment != null)
            {
                _lastLineSegment.Point = new Point(
                    this.ActualWidth / 2.0,
                    this.ActualHeight / 2.0);
            }
            // The arc end point depends on the size, so it is recomputed after the path is
            // resized.
            ApplyAvailable(this.Available);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _mainPathFigure = GetTemplateChild("MainPathFigure") as PathFigure;
            _firstLineSegment = GetTemplateChild("FirstLineSegment") as LineSegment;
            _lastLineSegment = GetTemplateChild("LastLineSegment") as LineSegment;
            _mainArcSegment = GetTemplateChild("MainArcSegment") as ArcSegment;

            _percentText = GetTemplateChild("TextPercentAvailable") as TextBlock;
            _textNoDiskInfo = GetTemplateChild("NoDiskInfo") as StackPanel;
            _textNoDiskInDrive = GetTemplateChild("NoDiskInDrive") as StackPanel;
            _grayEllipse = GetTemplateChild("GrayEllipse") as Ellipse;

            // Until the first SizeChanged arrives, the apply call below uses the current
            // ActualWidth and ActualHeight, which may still be 0.
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);

            ApplyAvailable(this.Available);
            ApplyDriveState(this.DriveState);
        }

        /// <summary>
        /// These four template parts are protected so derived controls can reach the path geometry.
        /// </summary>
        protected PathFigure _mainPathFigure = null;
        protected LineSegment _firstLineSegment = null;
        protected LineSegment _lastLineSegment = null;
        protected ArcSegment _mainArcSegment = null;

        private TextBlock _percentText;
        private Ellipse _grayEllipse;
        private StackPanel _textNoDiskInDrive;
        private StackPanel _textNoDiskInfo;
        #endregion
    }
}
