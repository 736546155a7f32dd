/*
 * Cut-away tank laid out sideways: on each resize the base sets the inner margins, then the end
 * caps are arranged horizontally.
 */
using System.Windows;

namespace MisaLio.Client.Controls.Plumbing.Tanks
{
    public class HorizontalCutawayTank : CutawayTankBase
    {
        public HorizontalCutawayTank()
        {
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);

            ArrangeHorizontal(e);
        }
    }
}
