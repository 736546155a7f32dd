/*
 * Gauge sensor head whose constructor gives the inherited ScreenColor its light grey starting
 * value.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class GaugeSensorHead : ScreenSensorHeadBase
    {
        public GaugeSensorHead()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
