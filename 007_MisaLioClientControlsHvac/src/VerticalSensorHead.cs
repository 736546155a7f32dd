/*
 * Vertical sensor head; construction sets the inherited ScreenColor to light grey.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class VerticalSensorHead : ScreenSensorHeadBase
    {
        public VerticalSensorHead()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
