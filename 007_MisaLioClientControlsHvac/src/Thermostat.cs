/*
 * Thermostat control whose constructor builds ScreenColor from explicit ARGB components instead of
 * a named Colors value.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class Thermostat : ScreenSensorHeadBase
    {
        public Thermostat()
        {
            // Alpha 255 makes the colour fully opaque; the next three bytes are red, green and
            // blue.
            ScreenColor = Color.FromArgb(255, 173, 255, 47);
        }
    }
}
