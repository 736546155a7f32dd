/*
 * Base of the joints: the derived control puts its fill and pipe rectangles of the template into
 * _fills and _pipes, and this class paints them as a straight pipe paints its two rectangles.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MisaLio.Client.Controls
{
    public abstract class JointBase : PipeBase
    {
        protected Rectangle[] _fills;
        protected Rectangle[] _pipes;

        protected override void ApplyIsFilled(bool value)
        {
            if (_fills != null)
                foreach (Rectangle fill in _fills)
                    fill.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void ApplyFillColor(Color value)
        {
            if (_fills != null)
                foreach (Rectangle fill in _fills)
                    (fill.Fill as LinearGradientBrush).GradientStops[1].Color = value;
        }

        protected override void ApplyPipeColor(Color value)
        {
            if (_pipes != null)
                foreach (Rectangle pipe in _pipes)
                {
                    LinearGradientBrush brush = pipe.Fill as LinearGradientBrush;
                    brush.GradientStops[0].Color = value;
                    brush.GradientStops[2].Color = value;
                }
        }
    }
}
