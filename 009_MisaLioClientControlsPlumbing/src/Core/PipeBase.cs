/*
 * Base of the pipes and joints: whether the pipe is filled, the colour of the fill and the colour
 * of the pipe. Each change is handed to the Apply method of the derived control, which paints its
 * template parts.
 */
using System.Windows;
using System.Windows.Media;

namespace MisaLio.Client.Controls
{
    public abstract class PipeBase : ControlBase
    {
        public PipeBase()
        {
            // Sets blue as the fill colour and grey as the pipe colour for each instance. SetValue
            // runs the change callbacks, so the Apply methods run from this constructor, before
            // the derived constructor and before any template exists; they must tolerate missing
            // parts.
            SetValue(FillColorProperty, Colors.Blue);
            SetValue(PipeColorProperty, Colors.Gray);
        }

        /// <summary>
        /// No default value is given, so IsFilled starts false, and ApplyIsFilled runs only once a
        /// different value is set.
        /// </summary>
        public static readonly DependencyProperty IsFilledProperty =
            DependencyProperty.Register("IsFilled", typeof(bool), typeof(PipeBase), new PropertyMetadata(OnIsFilledPropertyChanged));

        public static readonly DependencyProperty FillColorProperty =
            DependencyProperty.Register("FillColor", typeof(Color), typeof(PipeBase), new PropertyMetadata(OnFillColorPropertyChanged));

        public static readonly DependencyProperty PipeColorProperty =
            DependencyProperty.Register("PipeColor", typeof(Color), typeof(PipeBase), new PropertyMetadata(OnPipeColorPropertyChanged));

        /// <summary>
        /// Reads the value back through the property rather than e.NewValue; both give the value
        /// just set.
        /// </summary>
        private static void OnIsFilledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PipeBase control = d as PipeBase;
            if (control != null)
                control.ApplyIsFilled(control.IsFilled);
        }

        private static void OnFillColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PipeBase control = d as PipeBase;
            if (control != null)
                control.ApplyFillColor(control.FillColor);
        }

        private static void OnPipeColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PipeBase control = d as PipeBase;
            if (control != null)
                control.ApplyPipeColor(control.PipeColor);
        }

        public bool IsFilled
        {
            get { return (bool)GetValue(IsFilledProperty); }
            set { SetValue(IsFilledProperty, value); }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public Color PipeColor
        {
            get { return (Color)GetValue(PipeColorProperty); }
            set { SetValue(PipeColorProperty, value); }
        }

        /// <summary>
        /// Derived controls paint their template parts here. This class never calls these methods
        /// when the template is applied, so a derived control must reapply the current values
        /// itself after it finds its parts.
        /// </summary>
        protected abstract void ApplyIsFilled(bool value);

        protected abstract void ApplyFillColor(Color value);

        protected abstract void ApplyPipeColor(Color value);
    }
}
