/*
 * Three tank controls adapt their base classes to an upright layout. On each size change they run
 * the base handling first and then ArrangeVertical with the same event data. The mixing tank also
 * starts its vertical rotation animation once its template is applied.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;


namespace MisaLio.Client.Controls.Plumbing.Tanks
{
    #region vertitcal tanks

    /// <summary>
    /// Vertical Cutaway Tank
    /// </summary>
    public class VerticalCutawayTank : CutawayTankBase
    {
        #region ctor

        public VerticalCutawayTank()
        {
        }

        #endregion

        /// <summary>
        /// When sets the dimentions, recalculates the settings:  
        /// </summary>
        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);
            // Runs after the base handler, so the vertical arrangement is the last step of each
            // size change.
            ArrangeVertical(e);
        }
    }
    /// <summary>
    /// Vertiacal Mixing Tank
    /// </summary>
    public class VerticalMixingTank : MixingCutawayTankBase
    {
        public VerticalMixingTank()
        {
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);
            ArrangeVertical(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after base.OnApplyTemplate, so the rotation setup follows the base template
            // handling.
            ApplyRotationAnimationVertical();
        }
    }

    public class VerticalTank : TankBase
    {
        public VerticalTank()
        {
        }
        /// <summary>
        /// When sets the dimensions, recalculates the settings
        /// </summary>
        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);
            ArrangeVertical(e);
        }
    }

    #endregion

    
}
