/*
 * A user control, hidden from designer toolboxes, whose visual content comes entirely from its
 * XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Trend
{
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class DataPointIcon : UserControl
    {
        public DataPointIcon()
        {
            // Builds the elements declared in the XAML.
            InitializeComponent();
        }
    }
}
