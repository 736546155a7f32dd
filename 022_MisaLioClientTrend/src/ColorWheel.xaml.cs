using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MisaLio.Client.Resources.Trends;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Picks hue (left to right) and saturation (full at the top) of the RgbHsvColor in its DataContext.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class ColorWheel : UserControl
    {
        public ColorWheel()
        {
            InitializeComponent();
        }

        private void OnPick(object sender, MouseButtonEventArgs e)
        {
            RgbHsvColor color = DataContext as RgbHsvColor;
            if (color == null)
                return;
            Point position = e.GetPosition(Pad);
            color.H = 360 * Math.Max(0, Math.Min(1, position.X / Pad.ActualWidth));
            color.S = 1 - Math.Max(0, Math.Min(1, position.Y / Pad.ActualHeight));
        }
    }
}
