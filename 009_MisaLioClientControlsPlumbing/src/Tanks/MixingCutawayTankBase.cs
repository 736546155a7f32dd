/*
 * Adds a mixer to the cut-away tank: a post and blades tinted with InteriorColor, and a storyboard
 * that animates the blade transform at a pace set by SpeedPercent. The storyboard comes from a
 * XAML resource dictionary loaded in the constructor, and its first child animation is taken after
 * the template is applied. A subclass must then call one of the ApplyRotationAnimation methods to
 * aim that animation at the blade transform and start it. Until _rotationAnimation is set,
 * SpeedPercent changes are stored but have no visible effect.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Resources;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MisaLio.Client.Controls.Plumbing.Tanks
{
    public abstract class MixingCutawayTankBase : CutawayTankBase
    {
        #region Private members

        /// <summary>
        /// Loaded from the embedded resource dictionary under the key bladeAnimationStoryboard.
        /// </summary>
        private Storyboard _animationStoryboard;
        /// <summary>
        /// First child of the storyboard; it is null until OnApplyTemplate, and while it is null
        /// ApplySpeedPercent does nothing.
        /// </summary>
        private DoubleAnimation _rotationAnimation;
        private Rectangle _mixingPost;
        private Grid _mixingBladeGrid;
        private Grid _mixingGrid;

        #endregion

        #region Constructors

        public MixingCutawayTankBase()
        {
            // Removes the runtime type's own name from its full name to get its namespace. For a
            // subclass in MisaLio.Client.Controls.Plumbing.Tanks, the stream read is
            // MisaLio.Client.Controls.Plumbing.Tanks.Templates.xaml from the subclass's assembly.
            string[] toRemove = this.GetType().ToString().Split('.');
            string s = this.GetType().ToString().Replace("." + toRemove[toRemove.Length - 1], string.Empty);

            using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(s + ".Templates.xaml"))
            {
                using (TextReader textReader = new StreamReader(stream))
                {
                    ResourceDictionary resources = ((ResourceDictionary)XamlReader.Load(textReader.ReadToEnd()));
                    _animationStoryboard = (Storyboard)resources["bladeAnimationStoryboard"];
                }
            }
            SetValue(SpeedPercentProperty, 0.0);
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);

            // The mixer grid gets the same one-fifteenth-of-width inset as the cut-away paths, so
            // it lines up with them.
            if (e.NewSize.Height != 0 && _mixingGrid != null)
            {
                double thickness = e.NewSize.Width / 15;
                _mixingGrid.Margin = new Thickness(thickness, thickness, thickness, thickness);
            }
        }

        #endregion

        #region Tank Speed Percent Property

        public static readonly DependencyProperty SpeedPercentProperty =
            DependencyProperty.Register("SpeedPercent", typeof(double), typeof(MixingCutawayTankBase), 
            new PropertyMetadata(OnSpeedPercentPropertyChanged));

        private static void OnSpeedPercentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MixingCutawayTankBase ct = d as MixingCutawayTankBase;
            if (ct != null)
            {
                ct.ApplySpeedPercent(ct.SpeedPercent);
            }
        }

        private void ApplySpeedPercent(double value)
        {
            if (_rotationAnimation != null)
            {
                // Speed sets the duration of one animation cycle in bands: 0 or less stops the
                // storyboard, 100 or more uses 100 ms, and values below 33 use 5 s.
                if (value <= 0)
                {
                    _animationStoryboard.Stop();
                }
                else if(value >= 100)
                {
                    _rotationAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 100));
                    // Begin is called only from the stopped state, so changing the speed of a
                    // running animation sets its duration without another Begin call.
                    if (_animationStoryboard.GetCurrentState() == ClockState.Stopped)
                    {
                        _animationStoryboard.Begin();
                    }
                }
                else
                {
                    // Integer division creates steps: 33 to 65 gives 1000/1 = 1000 ms, 66 to 98
                    // gives 500 ms, and 99 gives 333 ms.
                    if (value >= 33)
                    {
                        _rotationAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, (1000 / ((int)value / 33))));
                    }
                    else
                    {
                        _rotationAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 5));
                    }
                    if (_animationStoryboard.GetCurrentState() == ClockState.Stopped)
                    {
                        _animationStoryboard.Begin();
                    }
                }
            }
        }

        public double SpeedPercent
        {
            get { return (double)GetValue(SpeedPercentProperty); }
            set { ApplySpeedPercent(value); SetValue(SpeedPercentProperty, value); }
        }

        #endregion

        /// <summary>
        /// Also tints the mixer: stops 0 and 2 of the post's linear brush, and stop 1 of each blade
        /// ellipse's radial brush.
        /// </summary>
        protected override void ApplyInteriorColor(Color value)
        {
            base.ApplyInteriorColor(value);

            if (_mixingPost != null)
            {
                LinearGradientBrush lgb = _mixingPost.GetValue(System.Windows.Shapes.Shape.FillProperty) as LinearGradientBrush;
                lgb.GradientStops[0].Color = value;
                lgb.GradientStops[2].Color = value;
            }
            if (_mixingBladeGrid != null)
            {
                foreach (Ellipse e in _mixingBladeGrid.Children)
                {
                    if(e != null)
                    { 
                        RadialGradientBrush rgb = e.GetValue(System.Windows.Shapes.Shape.FillProperty) as RadialGradientBrush;
                        rgb.GradientStops[1].Color = value;
                    }
                }
            }
        }

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            // The mixer parts are fetched before base.OnApplyTemplate, because the base re-applies
            // InteriorColor through this override.
            _mixingPost = GetTemplateChild("mixingPost") as Rectangle;
            _mixingBladeGrid = GetTemplateChild("mixingBladeGrid") as Grid;
            _mixingGrid = GetTemplateChild("mixingGrid") as Grid;

            base.OnApplyTemplate();

            if (_animationStoryboard != null)
            {
                // Only the storyboard's first child is used as the rotation; the storyboard comes
                // from the constructor's dictionary, not from the template.
                _rotationAnimation = _animationStoryboard.Children[0] as DoubleAnimation;
            }
        }

        #endregion

        /// <summary>
        /// Targets ScaleTransform.ScaleX on the template part bladeTransform, sets the animation to
        /// repeat 10,000,000 times, and re-applies the current speed, which starts it when
        /// SpeedPercent is above 0.
        /// </summary>
        protected void ApplyRotationAnimationVertical()
        {
            if (_rotationAnimation != null)
            {
                Storyboard.SetTarget(_rotationAnimation, this.GetTemplateChild("bladeTransform"));
                Storyboard.SetTargetProperty(_rotationAnimation, new PropertyPath("ScaleTransform.ScaleX"));
                _rotationAnimation.RepeatBehavior = new RepeatBehavior(10000000);
                ApplySpeedPercent(this.SpeedPercent);
            }
        }

        /// <summary>
        /// Same steps as the vertical version, but it animates ScaleY.
        /// </summary>
        protected void ApplyRotationAnimationHorizontal()
        {
            if (_rotationAnimation != null)
            {
                Storyboard.SetTarget(_rotationAnimation, this.GetTemplateChild("bladeTransform"));
                Storyboard.SetTargetProperty(_rotationAnimation, new PropertyPath("ScaleTransform.ScaleY"));
                _rotationAnimation.RepeatBehavior = new RepeatBehavior(10000000);
                ApplySpeedPercent(this.SpeedPercent);
            }
        }
    }
}
