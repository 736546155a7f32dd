/*
 * Box-style sensor head that only sets the inherited ScreenColor to light grey when constructed.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class BoxSensorHead : ScreenSensorHeadBase
    {
        public BoxSensorHead()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
