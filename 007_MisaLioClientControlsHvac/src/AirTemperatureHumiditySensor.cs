/*
 * Air temperature and humidity sensor control that adds only a light grey ScreenColor set in its
 * constructor.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class AirTemperatureHumiditySensor : ScreenSensorHeadBase
    {
        public AirTemperatureHumiditySensor()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
