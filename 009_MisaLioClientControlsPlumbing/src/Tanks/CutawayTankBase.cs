/*
 * Draws a tank with a cut-away window: an interior path, a fill path clipped from the bottom up to
 * show the fill level, and a canvas that hosts the control's content. Template parts are captured
 * in OnApplyTemplate before the base runs, because the base applies FillPercent through the
 * virtual ApplyFillPercent, which needs _fillPath. OnApplyTemplate then re-applies each colour,
 * visibility and content value, so values set before the template existed still reach the visuals.
 * The fill clip is rebuilt whenever the fill level or the fill path's size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MisaLio.Client.Controls.Plumbing.Tanks
{
    public abstract class CutawayTankBase : TankBase
    {
        #region Private members

        /// <summary>
        /// Template part named cutawayPath; the second stop of its RadialGradientBrush carries
        /// InteriorColor.
        /// </summary>
        private Path _cutawayPath;
        /// <summary>
        /// Template part named fillPath; the second stop of its brush carries FillColor, and its
        /// Clip reveals only the filled share.
        /// </summary>
        private Path _fillPath;
        /// <summary>
        /// Last size reported by the fill path; it stays zero until the first SizeChanged, so a
        /// clip built before then is an empty rectangle.
        /// </summary>
        private Size _fillPathSize;
        /// <summary>
        /// Holds at most one child: the current Content when it is a UIElement.
        /// </summary>
        private Canvas _contentCanvas;

        #endregion

        #region Constructors

        public CutawayTankBase()
        {
            // The change callbacks run for these defaults but find no template parts yet, so the
            // visuals get these values in OnApplyTemplate.
            SetValue(FillColorProperty, Colors.Blue);
            SetValue(InteriorColorProperty, Colors.Black);
            SetValue(FillVisibilityProperty, true);
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);

            // Both paths get an even inset of one fifteenth of the control width; a width of 150
            // gives a margin of 10 on every side. A zero height leaves the margins as they were.
            if (e.NewSize.Height != 0)
            {
                double thickness = e.NewSize.Width / 15;
                Thickness t = new Thickness(thickness, thickness, thickness, thickness);
                if (_cutawayPath != null)
                {
                    _cutawayPath.Margin = t;
                }
                if (_fillPath != null)
                {
                    _fillPath.Margin = t;
                }
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            ApplyContent(newContent as UIElement);
        }

        /// <summary>
        /// The canvas child is replaced only when both the canvas and the new content exist, so
        /// null or non-UIElement content leaves the previous child shown.
        /// </summary>
        private void ApplyContent(UIElement newContent)
        {
            if (_contentCanvas != null && newContent != null)
            {
                _contentCanvas.Children.Clear();
                _contentCanvas.Children.Add(newContent);
            }
        }

        #endregion

        #region Tank Fill Color Property

        public static readonly DependencyProperty FillColorProperty =
            DependencyProperty.Register("FillColor", typeof(Color), typeof(CutawayTankBase), 
            new PropertyMetadata(OnFillColorPropertyChanged));

        private static void OnFillColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CutawayTankBase ct = d as CutawayTankBase;
            if (ct != null)
            {
                ct.ApplyFillColor(ct.FillColor);
            }
        }

        private void ApplyFillColor(Color value)
        {
            if (_fillPath != null)
            {
                RadialGradientBrush rgb = _fillPath.GetValue(System.Windows.Shapes.Shape.FillProperty) as RadialGradientBrush;
                rgb.GradientStops[1].Color = value;
            }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { ApplyFillColor(value); SetValue(FillColorProperty, value); }
        }

        #endregion

        #region Tank Interior Color Property

        public static readonly DependencyProperty InteriorColorProperty =
            DependencyProperty.Register("InteriorColor", typeof(Color), typeof(CutawayTankBase), 
            new PropertyMetadata(OnInteriorColorPropertyChanged));

        private static void OnInteriorColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CutawayTankBase ct = d as CutawayTankBase;
            if (ct != null)
            {
                ct.ApplyInteriorColor(ct.InteriorColor);
            }
        }

        protected virtual void ApplyInteriorColor(Color value)
        {
            if (_cutawayPath != null)
            {
                RadialGradientBrush rgb = _cutawayPath.GetValue(System.Windows.Shapes.Shape.FillProperty) as RadialGradientBrush;
                rgb.GradientStops[1].Color = value;
            }
        }

        public Color InteriorColor
        {
            get { return (Color)GetValue(InteriorColorProperty); }
            set { ApplyInteriorColor(value); SetValue(InteriorColorProperty, value); }
        }

        #endregion

        #region FillVisibility property

        public static readonly DependencyProperty FillVisibilityProperty =
            DependencyProperty.Register("FillVisibility", typeof(bool), typeof(CutawayTankBase), 
            new PropertyMetadata(OnFillVisibilityPropertyChanged));

        private static void OnFillVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CutawayTankBase ct = d as CutawayTankBase;
            if (ct != null)
            {
                ct.ApplyFillVisibility(ct.FillVisibility);
            }
        }

        private void ApplyFillVisibility(bool value)
        {
            // The fill is shown or collapsed only once both paths exist; until then the value
            // waits in the property and OnApplyTemplate applies it.
            if (_cutawayPath != null && _fillPath != null)
            {
                _fillPath.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool FillVisibility
        {
            get { return (bool)GetValue(FillVisibilityProperty); }
            set { ApplyFillVisibility(value); SetValue(FillVisibilityProperty, value); }
        }

        #endregion

        protected override void ApplyFillPercent(double value)
        {
            base.ApplyFillPercent(value);

            // The clamp affects only the clip; the base has already written the unclamped value
            // into the label, so 120 shows as 120.00% with a full tank.
            value = Math.Min(Math.Max(value, 0), 100);

            if (_cutawayPath != null && _fillPath != null)
            {
                // The clip keeps the bottom value percent of the path: at 25 percent and a height
                // of 200 the rectangle starts at y 150 and is 50 high.
                _fillPath.Clip = new RectangleGeometry()
                {
                    Rect = new Rect(
                        0,
                        (100 - value) * _fillPathSize.Height / 100,
                        _fillPathSize.Width,
                        (value * _fillPathSize.Height) / 100
                        )
                };
            }
        }

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            // Parts are fetched before base.OnApplyTemplate because the base calls the overridden
            // ApplyFillPercent, which reads _cutawayPath and _fillPath.
            _cutawayPath = GetTemplateChild("cutawayPath") as Path;
            _fillPath = GetTemplateChild("fillPath") as Path;
            // The clip depends on the path's real size, which is known only after layout, so it is
            // recomputed from this handler.
            _fillPath.SizeChanged += FillPath_OnSizeChanged;
            _contentCanvas = GetTemplateChild("contentCanvas") as Canvas;

            base.OnApplyTemplate();

            ApplyFillColor(this.FillColor);
            ApplyInteriorColor(this.InteriorColor);
            ApplyFillVisibility(this.FillVisibility);
            ApplyContent(this.Content as UIElement);
        }

        #endregion

        /// <summary>
        /// Stores the new size and rebuilds the clip from the current FillPercent, clamped to
        /// 0..100, with the same math as ApplyFillPercent.
        /// </summary>
        private void FillPath_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _fillPathSize = e.NewSize;
            double fillPercent = Math.Min(Math.Max(FillPercent, 0), 100);
            _fillPath.Clip = new RectangleGeometry()
            {
                Rect = new Rect(
                    0,
                    (100 - fillPercent) * _fillPathSize.Height / 100,
                    _fillPathSize.Width,
                    (fillPercent * _fillPathSize.Height) / 100
                    )
            };
        }
    }
}
