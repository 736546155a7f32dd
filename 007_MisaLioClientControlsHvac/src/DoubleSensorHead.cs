/*
 * Double sensor head whose only behaviour is giving the inherited ScreenColor a light grey
 * starting value.
 */
using System.Windows.Media;

namespace MisaLio.Client.Controls.Hvac
{
    public class DoubleSensorHead : ScreenSensorHeadBase
    {
        public DoubleSensorHead()
        {
            ScreenColor = Colors.LightGray;
        }
    }
}
