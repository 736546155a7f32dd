/*
 * Builds a dashed copy of a series' polyline, taking its stroke, thickness and laid-out size once,
 * at construction. Afterwards it follows only the pen's visibility. The constructor subscribes to
 * the pen, so Dispose must be called to stop the pen from updating the copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MisaLio.Client.Trend
{
    internal class DashedTrace : IDisposable
    {
        private Polyline linePath;
        private Pen pen;
        private bool disposed;
        public Polyline DashedLine { get { return linePath; } }
        public DashedTrace(PenSeries penCanvas)
        {
            // Dash lengths count in stroke thicknesses: a 0.5 dash and a 2 gap at thickness 2 give
            // a 1-pixel dash and a 4-pixel gap. With round dash caps, the dashes render as dots.
            DoubleCollection TwoSpace = new DoubleCollection();
            TwoSpace.Add(0.5);
            TwoSpace.Add(2);
            Polyline poly = new Polyline();
            poly.Stroke = penCanvas.Curve.Stroke;
            poly.StrokeThickness = penCanvas.Curve.StrokeThickness;
            // ActualHeight and ActualWidth stay 0 until the source polyline has been laid out.
            poly.Height = penCanvas.Curve.ActualHeight;
            poly.Width = penCanvas.Curve.ActualWidth;
            poly.StrokeDashArray = TwoSpace;
            poly.StrokeDashCap = PenLineCap.Round;
            poly.StrokeLineJoin = PenLineJoin.Round;
            poly.StrokeStartLineCap = PenLineCap.Round;
            poly.StrokeEndLineCap = PenLineCap.Round;
            poly.UseLayoutRounding = true;
            poly.Visibility = penCanvas.SourcePen.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            this.linePath = poly;
            this.pen = penCanvas.SourcePen;
            pen.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPenPropertyChanged);
        }

        void OnPenPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Pen pen = sender as Pen;
            if (null == pen)
                return;
            // Brush and thickness changes are not followed, so the copy keeps the stroke it was
            // built with.
            if (e.PropertyName.Equals("IsVisible"))
            {
                linePath.Visibility = pen.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void Dispose()
        {
                // The lock and flag make repeated Dispose calls do nothing.
                lock (this)
                    if (!disposed)
                    {
                        pen.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPenPropertyChanged);
                        disposed = true;
                    }
        }
    }

}
