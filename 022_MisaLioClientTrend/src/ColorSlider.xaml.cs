using System.Windows.Controls;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Sets the value (brightness) of the RgbHsvColor in its DataContext.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class ColorSlider : UserControl
    {
        public ColorSlider()
        {
            InitializeComponent();
        }
    }
}
