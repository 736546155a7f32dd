/*
 * Keeps one pen's line, markers and segments in step with that pen's visibility, colour and
 * thickness. The constructor builds the polyline and subscribes to the pen's PropertyChanged
 * event. From then on, OnPenPropertyChanged restyles every shape held in the Markers and Segments
 * lists. Detach undoes the subscription and empties Points, and it must be called so the pen stops
 * updating the shapes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections.Generic;

namespace MisaLio.Client.Trend
{
    internal class PenSeries
    {
        private Polyline linePath;
        private TrendSeriesOptions order;
        private Pen pen;
        /// <summary>
        /// Shapes in these lists are shown, hidden and restroked with the pen, but the handler
        /// never changes their thickness.
        /// </summary>
        private List<Ellipse> circlePath = new List<Ellipse>();
        private List<Line> linePointPath = new List<Line>();
        private List<ObservationRecord> vertexData;
        private bool disposed;
        private bool zoomed;
        public List<Line> Segments { get { return linePointPath; } }

        public List<Ellipse> Markers { get { return circlePath; } }

        public Polyline Curve { get { return linePath; } }

        public TrendSeriesOptions Axis { get { return order; } }

        public Pen SourcePen { get { return pen; } }

        public List<ObservationRecord> Points { get { return vertexData; } }


        /// <summary>
        /// A zoomed series draws at 1.3 times the pen thickness, so a thickness of 2 gives 2.6;
        /// otherwise it draws at a fixed 1.
        /// </summary>
        public PenSeries(Pen pen, bool isZoomed, TrendSeriesOptions order, double width, double height)
        {
            Polyline poly = new Polyline();
            poly.Stroke = pen.Brush;
            poly.StrokeThickness = isZoomed ? (pen.Thickness * 1.3) : 1;
            this.zoomed = isZoomed;
            poly.Height = height;
            poly.Width = width;
            poly.StrokeLineJoin = PenLineJoin.Round;
            poly.StrokeStartLineCap = PenLineCap.Round;
            poly.StrokeEndLineCap = PenLineCap.Round;
            poly.UseLayoutRounding = true;
            this.linePath = poly;

            this.vertexData = new List<ObservationRecord>();
            this.order = order;
            this.pen = pen;
            pen.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPenPropertyChanged);
            linePath.Visibility = pen.IsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The lock and the disposed flag make every call after the first do nothing. The removal
        /// matches the handler added in the constructor because delegates compare equal by target
        /// and method.
        /// </summary>
        public void Detach()
        {
            lock (this)
                if (!disposed)
                {
                    pen.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPenPropertyChanged);
                    vertexData.Clear();
                    disposed = true;
                }
        }

        private void OnPenPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Pen pen = sender as Pen;
            if (null == pen)
                return;
            // A visibility change collapses or shows the polyline and every marker and segment
            // together.
            if (e.PropertyName.Equals("IsVisible"))
            {
                linePath.Visibility = pen.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                foreach (Ellipse ell in circlePath)
                {
                    ell.Visibility = pen.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
                foreach (Line line in linePointPath)
                {
                    line.Visibility = pen.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            // Brush and Thickness are exclusive branches. Each event carries one property name, so
            // at most one branch runs.
            if (e.PropertyName.Equals("Brush"))
            {
                linePath.Stroke = pen.Brush;
                foreach (Ellipse ell in circlePath)
                {
                    ell.Stroke = pen.Brush;
                }
                foreach (Line line in linePointPath)
                {
                    line.Stroke = pen.Brush;
                }
            }
            else if (e.PropertyName.Equals("Thickness"))
                this.linePath.StrokeThickness = zoomed ? ((double)pen.Thickness * 1.3) : 1;

            //need call update method here.
            (linePath.Parent as Canvas).UpdateLayout();
        }
    }

}
