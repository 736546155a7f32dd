/*
 * Draws a straight pipe segment whose look follows three inherited properties: IsFilled, FillColor
 * and PipeColor. OnApplyTemplate finds two named rectangles in the control template and then
 * pushes the current values through the three Apply overrides. Each Apply method does nothing
 * until its rectangle has been found.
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
    public abstract class StraightPipeBase : PipeBase
    {

        private Rectangle _pipeRectangle;
        private Rectangle _fillRectangle;


        public StraightPipeBase() { }

        /// <summary>
        /// Before the template is applied _fillRectangle is null and the call is skipped;
        /// OnApplyTemplate replays it later with the current IsFilled.
        /// </summary>
        protected override void ApplyIsFilled(bool value)
        {
            if (_fillRectangle != null)
            {
                _fillRectangle.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Recolours only the middle stop (index 1) of the fill's linear gradient, so the
        /// template's brush needs at least two stops.
        /// </summary>
        protected override void ApplyFillColor(Color value)
        {
            if (_fillRectangle != null)
            {               
                LinearGradientBrush brush = _fillRectangle.GetValue(Rectangle.FillProperty) as LinearGradientBrush;
                brush.GradientStops[1].Color = value;
            }
        }

        /// <summary>
        /// Sets the outer stops 0 and 2 to the same colour and leaves stop 1 as the template
        /// defined it, so the brush needs at least three stops.
        /// </summary>
        protected override void ApplyPipeColor(Color value)
        {
            if (_pipeRectangle != null)
            {
                LinearGradientBrush brush = _pipeRectangle.GetValue(Rectangle.FillProperty) as LinearGradientBrush;
                brush.GradientStops[0].Color = value;
                brush.GradientStops[2].Color = value;
            }
        }

        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If a part is missing or is not a Rectangle, its field stays null and the matching
            // Apply method skips it.
            _fillRectangle = GetTemplateChild("fillRectangle") as Rectangle;
            _pipeRectangle = GetTemplateChild("pipeRectangle") as Rectangle;
            // Values set before the template existed were skipped by the null checks, so they are
            // replayed here.
            ApplyIsFilled(IsFilled);
            ApplyFillColor(FillColor);
            ApplyPipeColor(PipeColor);
        }
    }

        /// <summary>
        /// Adds no behaviour of its own; everything comes from StraightPipeBase, as with
        /// VerticalPipe below.
        /// </summary>
        public class HorizontalPipe : StraightPipeBase
        {
           public HorizontalPipe()
            {
            }
        }

        public class VerticalPipe : StraightPipeBase
        {
            public VerticalPipe() { }

        }

}
