/*
 * Base of the sensor heads: a housing with a screen whose colour is ScreenColor; the reading is
 * the control's content, shown on the screen.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MisaLio.Client.Controls.Hvac
{
    public abstract class ScreenSensorHeadBase : ControlBase
    {
        /// <summary>
        /// Found in the template under the name "screen". It stays null before the template is
        /// applied, or if the template has no Shape of that name; in that case colour changes are
        /// only stored.
        /// </summary>
        private Shape _screen;

        public static readonly DependencyProperty ScreenColorProperty =
            DependencyProperty.Register("ScreenColor", typeof(Color), typeof(ScreenSensorHeadBase), new PropertyMetadata(OnScreenColorPropertyChanged));

        private static void OnScreenColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScreenSensorHeadBase control = d as ScreenSensorHeadBase;
            if (control != null)
                control.ApplyScreenColor(control.ScreenColor);
        }

        private void ApplyScreenColor(Color value)
        {
            // A new brush is made for each change; without a screen part the call does nothing.
            if (_screen != null)
                _screen.Fill = new SolidColorBrush(value);
        }

        public Color ScreenColor
        {
            get { return (Color)GetValue(ScreenColorProperty); }
            set { SetValue(ScreenColorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _screen = GetTemplateChild("screen") as Shape;
            // Paints the screen with the current colour, because a ScreenColor set before the
            // template was applied found no shape to fill.
            ApplyScreenColor(ScreenColor);
        }
    }
}
