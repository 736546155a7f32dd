/*
 * Draws a valve from named template parts and exposes four dependency properties. ValveColor tints
 * the cuff, nut and shaft. IsOpen switches between the on lever and the off lever with the sign
 * grid, while OpenColor and ClosedColor tint the two levers. Each property's changed callback
 * forwards the value to a matching Apply method. OnApplyTemplate looks up the parts and calls all
 * four Apply methods, so values set earlier take effect. The Apply methods skip parts that are
 * still null, so they can run before the template exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using System.Windows.Controls.Primitives;

namespace MisaLio.Client.Controls.Plumbing.Pipes
{
    // All valves are similar, so base class only

    public abstract class ValveBase : InteractiveControlBase
    {      
        /// <summary>
        /// Template parts; null until OnApplyTemplate, and still null afterwards if the template
        /// lacks a part of that name and type.
        /// </summary>
        private Rectangle _cuff;
        private Rectangle _nut;
        private Rectangle _shaft;
        private Rectangle _leverOn;
        private Rectangle _leverOff;
        private Grid _signGrid;

        public ValveBase()
        {
        }
        #region dependency properties 

        // Dependency property

        public static readonly DependencyProperty ValveColorProperty =
            DependencyProperty.Register("ValveColor", typeof(Color), typeof(ValveBase), new PropertyMetadata(OnValveColorPropertyChanged));


        // Handle when the ValveColor dependency property changes
        private static void OnValveColorPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback receives the owner as a DependencyObject; the as cast and null check
            // skip anything that is not a ValveBase.
            ValveBase control = d as ValveBase;
            if (control != null)
            {
                // Reads the property back rather than using e.NewValue; after the value is stored,
                // both hold the same colour.
                control.ApplyValveColor(control.ValveColor);
            }
        }

        public Color ValveColor
        {
            get { return (Color)GetValue(ValveColorProperty); }
            set
            {
                // Calling ApplyValveColor directly repaints even when SetValue stores an equal
                // value and the callback does not fire. Bindings and styles set the value without
                // this setter, so they depend on the callback.
                ApplyValveColor(value);
                SetValue(ValveColorProperty, value);
            }
        }

        protected void ApplyValveColor(Color value)
        {
            // Cuff, nut and shaft use the same scheme: stops 0 and 2 get the colour and stop 1
            // keeps the template's value, so each brush needs three stops.
            if (_cuff != null)
            {
                LinearGradientBrush brush = _cuff.GetValue(Rectangle.FillProperty) as LinearGradientBrush;
                brush.GradientStops[0].Color = value;
                brush.GradientStops[2].Color = value;
            }
            if(_nut != null)
            {
                LinearGradientBrush brush = _nut.GetValue(Rectangle.FillProperty) as LinearGradientBrush;
                brush.GradientStops[0].Color = value;
                brush.GradientStops[2].Color = value;
            }
            if (_shaft != null)
            {
                LinearGradientBrush brush = _shaft.GetValue(Rectangle.FillProperty) as LinearGradientBrush;
                brush.GradientStops[0].Color = value;
                brush.GradientStops[2].Color = value;
            }
        }


        // Dependency property

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ValveBase), new PropertyMetadata(OnIsOpenPropertyChanged));


        // Handle when the IsOpen dependency property changes
        private static void OnIsOpenPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ValveBase control = d as ValveBase;
            if (control != null)
            {
                control.ApplyIsOpen(control.IsOpen);
            }
        }

        private void ApplyIsOpen(bool value)
        {
            if (_leverOff != null)
            {
                // Closed shows leverOff and signGrid, and open shows only leverOn, so one lever is
                // visible once all parts exist.
                _leverOff.Visibility = !value ? Visibility.Visible : Visibility.Collapsed;
            }
            if (_signGrid != null)
            {
                _signGrid.Visibility = !value ? Visibility.Visible : Visibility.Collapsed;
            }            
            if (_leverOn != null)
            {
                _leverOn.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// IsOpen was registered without a default, so it starts false and a new valve shows as
        /// closed.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            // Unlike the colour setters, this relies only on the changed callback to update the
            // parts.
            set { SetValue(IsOpenProperty, value); }
        }


        public static readonly DependencyProperty OpenColorProperty =
            DependencyProperty.Register("OpenColor", typeof(Color), typeof(ValveBase), new PropertyMetadata(OnOpenColorPropertyChanged));

        // Handle when the OpenColor dependency property changes
        private static void OnOpenColorPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ValveBase control = d as ValveBase;
            if (control != null)
            {
                control.ApplyOpenColor(control.OpenColor);
            }
        }

        private void ApplyOpenColor(Color value)
        {
            if (_leverOn != null)
            {
                // Only stop 1 of the lever's radial gradient is recoloured; the template's brush
                // must be a RadialGradientBrush with at least two stops.
                RadialGradientBrush brush = _leverOn.GetValue(Rectangle.FillProperty) as RadialGradientBrush;
                brush.GradientStops[1].Color = value;
            }
        }

        public Color OpenColor
        {
            get { return (Color)GetValue(OpenColorProperty); }
            set
            {
                ApplyOpenColor(value);
                SetValue(OpenColorProperty, value);
            }
        }

        public static readonly DependencyProperty ClosedColorProperty =
            DependencyProperty.Register("ClosedColor", typeof(Color), typeof(ValveBase), new PropertyMetadata(OnClosedColorPropertyChanged));

        // Handle when the ClosedColor dependency property changes
        private static void OnClosedColorPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ValveBase control = d as ValveBase;
            if (control != null)
            {
                control.ApplyClosedColor(control.ClosedColor);
            }
        }

        private void ApplyClosedColor(Color value)
        {
            if (_leverOff != null)
            {
                // Mirrors ApplyOpenColor for the off lever.
                RadialGradientBrush brush = _leverOff.GetValue(Rectangle.FillProperty) as RadialGradientBrush;
                brush.GradientStops[1].Color = value;
            }
        }

        public Color ClosedColor
        {
            get { return (Color)GetValue(ClosedColorProperty); }
            set
            {
                ApplyClosedColor(value);
                SetValue(ClosedColorProperty, value);
            }
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts are looked up after base.OnApplyTemplate has run.
            _cuff = GetTemplateChild("cuff") as Rectangle;
            _nut = GetTemplateChild("nut") as Rectangle;
            _shaft = GetTemplateChild("shaft") as Rectangle;
            _leverOn = GetTemplateChild("leverOn") as Rectangle;
            _leverOff = GetTemplateChild("leverOff") as Rectangle;
            _signGrid = GetTemplateChild("signGrid") as Grid;
            // Each Apply call touches different parts or different properties of a part, so the
            // replay order does not change the result.
            ApplyValveColor(ValveColor);
            ApplyIsOpen(IsOpen);
            ApplyOpenColor(OpenColor);
            ApplyClosedColor(ClosedColor);
        }        
    }

    /// <summary>
    /// The valve variants carry no code; they differ only by type, as do LeftValve, RightValve and
    /// TopValve.
    /// </summary>
    public class BottomValve : ValveBase
    {
        public BottomValve()
        {
        }
    }

    public class LeftValve : ValveBase
    {
        public LeftValve()
        {
        }
    }

    public class RightValve : ValveBase
    {
        public RightValve()
        {
        }
    }

    public class TopValve : ValveBase
    {
        public TopValve()
        {
        }
    }
}
