/*
 * Base for all tank controls: it captures the tank's template parts (end caps, gaskets, body and a
 * percentage label) and drives them from dependency properties for colour, fill level and label
 * styling. Each property follows one pattern: a static change callback and the CLR setter both
 * call an Apply method, and each Apply method does nothing while its template part is null.
 * OnApplyTemplate then pushes every current value to the new parts, so values set during
 * construction appear once the template exists. Resizing goes through the virtual OnSizeChanged,
 * where subclasses call ArrangeVertical or ArrangeHorizontal to place the end caps.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MisaLio.Client.Controls.Plumbing.Tanks
{
    public abstract class TankBase : ControlBase
    {
        #region Private members

        private Border _fillPercentBorder;
        private TextBlock _fillPercentText;
        /// <summary>
        /// Protected so subclasses can reach the end caps; both caps carry a RadialGradientBrush
        /// whose second stop takes TankColor.
        /// </summary>
        protected System.Windows.Shapes.Ellipse _topSection;
        /// <summary>
        /// The gasket and body rectangles use LinearGradientBrushes whose first and third stops
        /// take TankColor.
        /// </summary>
        private System.Windows.Shapes.Rectangle _topGasketSection;
        private System.Windows.Shapes.Rectangle _centerSection;
        private System.Windows.Shapes.Rectangle _bottomGasketSection;
        protected System.Windows.Shapes.Ellipse _bottomSection;

        #endregion

        #region Constructors

        public TankBase()
        {
            // These defaults raise change callbacks, but no template parts exist yet, so they
            // reach the visuals only in OnApplyTemplate. With the #0.00 format, 42.5 shows as
            // 42.50%.
            SetValue(TankColorProperty, Colors.Black);
            SetValue(FillPercentProperty, 0.0);
            SetValue(FillPercentForegroundProperty, Colors.Black);
            SetValue(FillPercentBackgroundProperty, Colors.White);
            SetValue(FillPercentVisibilityProperty, true);
            SetValue(FillPercentFontSizeProperty, 14.0);
            SetValue(FillPercentFontFamilyProperty, new FontFamily("Arial"));
            SetValue(FormatProperty, "#0.00");

            // Routes every resize into the virtual handler, so subclasses need not subscribe
            // themselves.
            SizeChanged += OnSizeChanged;
        }

        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gives each end cap a negative margin equal to its rendered height on the side that faces
        /// the body: the bottom of the top cap and the top of the bottom cap. ActualHeight comes
        /// from the last layout pass, and nothing changes while either cap is missing or the new
        /// height is zero.
        /// </summary>
        protected void ArrangeVertical(SizeChangedEventArgs e)
        {
            if (_topSection != null && _bottomSection != null)
            {
                if (e.NewSize.Height != 0)
                {
                    _topSection.Margin = new Thickness(0, 0, 0, -_topSection.ActualHeight);
                    _bottomSection.Margin = new Thickness(0, -_bottomSection.ActualHeight, 0, 0);
                }
            }
        }

        /// <summary>
        /// Horizontal counterpart: a negative right margin on the top cap and a negative left
        /// margin on the bottom cap, both sized from the top cap's ActualWidth; it is skipped when
        /// the new width is zero.
        /// </summary>
        protected void ArrangeHorizontal(SizeChangedEventArgs e)
        {
            if (_topSection != null && _bottomSection != null)
            {
                if (e.NewSize.Width != 0)
                {
                    _topSection.Margin = new Thickness(0, 0, -_topSection.ActualWidth, 0);
                    _bottomSection.Margin = new Thickness(-_topSection.ActualWidth, 0, 0, 0);
                }
            }
        }

        #endregion

        #region Tank Format Property

        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(string), typeof(TankBase), 
            new PropertyMetadata(OnFormatPropertyChanged));

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            // Apply runs before SetValue so the visuals update even when the value is unchanged
            // and no callback fires; when the value does change, the callback applies it a second
            // time. Bindings and styles bypass this setter and rely on the callback alone.
            set { ApplyFormat(value); SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Each callback reads the stored value back from the instance instead of using e.NewValue;
        /// after a change the two are equal.
        /// </summary>
        private static void OnFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyFormat(ct.Format);
            }
        }

        private void ApplyFormat(string value)
        {
            if (_fillPercentText != null)
            {
                // Rebuilds the label from the current FillPercent, so a new format shows at once;
                // with the format "0", 7.4 becomes 7%.
                _fillPercentText.Text = FillPercent.ToString(value) + "%";
            }
        }

        #endregion

        #region Tank Color Property

        public static readonly DependencyProperty TankColorProperty =
            DependencyProperty.Register("TankColor", typeof(Color), typeof(TankBase), 
            new PropertyMetadata(OnTankColorPropertyChanged));

        private static void OnTankColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyTankColor(ct.TankColor);
            }
        }

        private void ApplyTankColor(Color value)
        {
            if (_topSection != null)
            {
                // Only the second stop of each cap's radial brush and the outer stops of each
                // rectangle's linear brush are tinted; the other stops keep their template
                // colours.
                RadialGradientBrush rgb = _topSection.GetValue(System.Windows.Shapes.Shape.FillProperty) as RadialGradientBrush;
                rgb.GradientStops[1].Color = value;
            }
            if (_bottomSection != null)
            {
                RadialGradientBrush rgb = _bottomSection.GetValue(System.Windows.Shapes.Shape.FillProperty) as RadialGradientBrush;
                rgb.GradientStops[1].Color = value;
            }
            if (_topGasketSection != null)
            {
                LinearGradientBrush lgb = _topGasketSection.GetValue(System.Windows.Shapes.Shape.FillProperty) as LinearGradientBrush;
                lgb.GradientStops[0].Color = value;
                lgb.GradientStops[2].Color = value;
            }
            if (_bottomGasketSection != null)
            {
                LinearGradientBrush lgb = _bottomGasketSection.GetValue(System.Windows.Shapes.Shape.FillProperty) as LinearGradientBrush;
                lgb.GradientStops[0].Color = value;
                lgb.GradientStops[2].Color = value;
            }
            if (_centerSection != null)
            {
                LinearGradientBrush lgb = _centerSection.GetValue(System.Windows.Shapes.Shape.FillProperty) as LinearGradientBrush;
                lgb.GradientStops[0].Color = value;
                lgb.GradientStops[2].Color = value;
            }
        }

        public Color TankColor
        {
            get { return (Color)GetValue(TankColorProperty); }
            set { ApplyTankColor(value); SetValue(TankColorProperty, value); }
        }

        #endregion

        #region FillPercentForeground property

        public static readonly DependencyProperty FillPercentForegroundProperty =
            DependencyProperty.Register("FillPercentForeground", typeof(Color), typeof(TankBase), 
            new PropertyMetadata(OnFillPercentForegroundPropertyChanged));

        private static void OnFillPercentForegroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyFillPercentForeground(ct.FillPercentForeground);
            }
        }

        private void ApplyFillPercentForeground(Color value)
        {
            if (_fillPercentText != null)
            {
                // The foreground colour draws both the label text and the label's border.
                _fillPercentText.Foreground = new SolidColorBrush(value);
            }
            if (_fillPercentBorder != null)
            {
                _fillPercentBorder.BorderBrush = new SolidColorBrush(value);
            }
        }

        public Color FillPercentForeground
        {
            get { return (Color)GetValue(FillPercentForegroundProperty); }
            set { ApplyFillPercentForeground(value); SetValue(FillPercentForegroundProperty, value); }
        }

        #endregion

        #region FillPercentBackground property

        public static readonly DependencyProperty FillPercentBackgroundProperty =
            DependencyProperty.Register("FillPercentBackground", typeof(Color), typeof(TankBase), 
            new PropertyMetadata(OnFillPercentBackgroundPropertyChanged));

        private static void OnFillPercentBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyFillPercentBackground(ct.FillPercentBackground);
            }
        }

        private void ApplyFillPercentBackground(Color value)
        {
            if (_fillPercentBorder != null)
            {
                _fillPercentBorder.Background = new SolidColorBrush(value);
            }
        }

        public Color FillPercentBackground
        {
            get { return (Color)GetValue(FillPercentBackgroundProperty); }
            set { ApplyFillPercentBackground(value); SetValue(FillPercentBackgroundProperty, value); }
        }

        #endregion

        #region FillPercentFontSize property

        public static readonly DependencyProperty FillPercentFontSizeProperty =
            DependencyProperty.Register("FillPercentFontSize", typeof(double), typeof(TankBase), 
            new PropertyMetadata(OnFillPercentFontSizePropertyChanged));

        private static void OnFillPercentFontSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyFillPercentFontSize(ct.FillPercentFontSize);
            }
        }

        private void ApplyFillPercentFontSize(double value)
        {
            if (_fillPercentText != null)
            {
                _fillPercentText.FontSize = value;
            }
        }

        public double FillPercentFontSize
        {
            get { return (double)GetValue(FillPercentFontSizeProperty); }
            set { ApplyFillPercentFontSize(value); SetValue(FillPercentFontSizeProperty, value); }
        }

        #endregion

        #region FillPercentFontFamily property

        public static readonly DependencyProperty FillPercentFontFamilyProperty =
            DependencyProperty.Register("FillPercentFontFamily", typeof(FontFamily), typeof(TankBase), 
            new PropertyMetadata(OnFillPercentFontFamilyPropertyChanged));

        private static void OnFillPercentFontFamilyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyFillPercentFontFamily(ct.FillPercentFontFamily);
            }
        }

        private void ApplyFillPercentFontFamily(FontFamily value)
        {
            if (_fillPercentText != null)
            {
                _fillPercentText.FontFamily = value;
            }
        }

        public FontFamily FillPercentFontFamily
        {
            get { return (FontFamily)GetValue(FillPercentFontFamilyProperty); }
            set { ApplyFillPercentFontFamily(value); SetValue(FillPercentFontFamilyProperty, value); }
        }

        #endregion

        #region FillPercent property

        public static readonly DependencyProperty FillPercentProperty =
            DependencyProperty.Register("FillPercent", typeof(double), typeof(TankBase), 
            new PropertyMetadata(OnFillPercentPropertyChanged));

        private static void OnFillPercentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyFillPercent(ct.FillPercent);
            }
        }

        protected virtual void ApplyFillPercent(double value)
        {
            // Virtual so cut-away tanks can also move their fill clip; this base only rewrites the
            // label using Format.
            if (_fillPercentText != null)
            {
                _fillPercentText.Text = value.ToString(Format) + "%";
            }
        }

        /// <summary>
        /// FillPercent is not clamped here; values outside 0 to 100 are stored and shown in the
        /// label as they are.
        /// </summary>
        public double FillPercent
        {
            get { return (double)GetValue(FillPercentProperty); }
            set { ApplyFillPercent(value); SetValue(FillPercentProperty, value); }
        }

        #endregion

        #region FillPercentVisibility property

        public static readonly DependencyProperty FillPercentVisibilityProperty =
            DependencyProperty.Register("FillPercentVisibility", typeof(bool), typeof(TankBase), 
            new PropertyMetadata(OnFillPercentVisibilityPropertyChanged));

        private static void OnFillPercentVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TankBase ct = d as TankBase;
            if (ct != null)
            {
                ct.ApplyFillPercentVisibility(ct.FillPercentVisibility);
            }
        }

        private void ApplyFillPercentVisibility(bool value)
        {
            if (_fillPercentBorder != null)
            {
                // Collapsed rather than Hidden, so the hidden label gives up its layout space.
                _fillPercentBorder.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool FillPercentVisibility
        {
            get { return (bool)GetValue(FillPercentVisibilityProperty); }
            set { ApplyFillPercentVisibility(value); SetValue(FillPercentVisibilityProperty, value); }
        }

        #endregion

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            // After base.OnApplyTemplate, the parts are read by name; any part that is missing or
            // of another type stays null, and the Apply methods skip it.
            base.OnApplyTemplate();

            _fillPercentBorder = GetTemplateChild("fillPercentBorder") as Border;
            _fillPercentText = GetTemplateChild("fillPercentText") as TextBlock;
            _topSection = GetTemplateChild("topSection") as System.Windows.Shapes.Ellipse;
            _topGasketSection = GetTemplateChild("topGasketSection") as System.Windows.Shapes.Rectangle;
            _centerSection = GetTemplateChild("centerSection") as System.Windows.Shapes.Rectangle;
            _bottomGasketSection = GetTemplateChild("bottomGasketSection") as System.Windows.Shapes.Rectangle;
            _bottomSection = GetTemplateChild("bottomSection") as System.Windows.Shapes.Ellipse;

            // Pushes every current value onto the new parts. ApplyFillPercent is virtual, so
            // subclass overrides run here using whatever parts they fetched before calling this
            // method.
            ApplyFormat(this.Format);
            ApplyTankColor(this.TankColor);
            ApplyFillPercent(this.FillPercent);
            ApplyFillPercentForeground(this.FillPercentForeground);
            ApplyFillPercentBackground(this.FillPercentBackground);
            ApplyFillPercentFontSize(this.FillPercentFontSize);
            ApplyFillPercentFontFamily(this.FillPercentFontFamily);
            ApplyFillPercentVisibility(this.FillPercentVisibility);
        }

        #endregion
    }
}
