/*
 * Wall-mounted sensor head; construction assigns light grey to the inherited ScreenColor.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class WallMountedSensorHead : ScreenSensorHeadBase
    {
        public WallMountedSensorHead()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
