/*
 * Water flow meter control; the constructor sets the inherited ScreenColor, so any later
 * assignment overrides this light grey.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class WaterFlowMeter : ScreenSensorHeadBase
    {
        public WaterFlowMeter()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
