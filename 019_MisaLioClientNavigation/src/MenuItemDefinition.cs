/*
 * A plain data holder with one text value and three independent flags, none validated or linked to
 * each other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Navigation
{
    public class MenuItemDefinition
    {
        public string Text { get; set; }
        public bool IsChecked { get; set; }
        public bool IsEditable { get; set; }
        public bool IsSeparator { get; set; }
    }
}
