/*
 * Code-behind for a user control whose constructor does nothing beyond loading its XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.PipesAndTanksDemo
{
    public partial class Restore : UserControl
    {
        public Restore()
        {
            InitializeComponent();
        }
    }
}
