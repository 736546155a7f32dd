/*
 * Stand sensor head that adds nothing to its base but a light grey ScreenColor set on
 * construction.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class StandSensorHead : ScreenSensorHeadBase
    {
        public StandSensorHead()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
