/*
 * A panel with definition, state and acknowledgement sections; Visible is true when any one of the
 * three has Visibility.Visible, and false only when all three are Hidden or Collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Alarm
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class AlarmDetailPanel : UserControl
    {
        public AlarmDetailPanel()
        {
            InitializeComponent();
        }

        public bool Visible
        {
            get
            {
                if (DefinitionDetails.Visibility == Visibility.Visible ||
                    StateDetails.Visibility == Visibility.Visible ||
                    AckDetails.Visibility == Visibility.Visible)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
