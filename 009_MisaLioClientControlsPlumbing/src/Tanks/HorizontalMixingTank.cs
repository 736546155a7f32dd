/*
 * Sideways mixing tank: each resize sets the base margins and then arranges the end caps
 * horizontally, and once the template is applied, the blade animation is aimed at the transform's
 * ScaleY.
 */
using System.Windows;
using System.Windows.Controls;

namespace MisaLio.Client.Controls.Plumbing.Tanks
{
    public class HorizontalMixingTank : MixingCutawayTankBase
    {
        public HorizontalMixingTank()
        {
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);

            ArrangeHorizontal(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ApplyRotationAnimationHorizontal();
        }
    }
}
