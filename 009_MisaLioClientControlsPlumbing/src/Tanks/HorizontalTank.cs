/*
 * Plain tank whose end caps are rearranged horizontally each time the control is resized.
 */
using System.Windows;

namespace MisaLio.Client.Controls.Plumbing.Tanks
{
    public class HorizontalTank : TankBase
    {
        public HorizontalTank()
        {
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);

            ArrangeHorizontal(e);
        }
    }
}
