/*
 * Shows a chart point label through a single text block named PenName; its code only loads the
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Trend
{
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class SpotMarker : UserControl
    {
        public SpotMarker()
        {
            InitializeComponent();
        }
    }
}
