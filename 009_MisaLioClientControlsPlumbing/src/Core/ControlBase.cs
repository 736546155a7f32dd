/*
 * Core of the control libraries (assembly MisaLio.Client.Controls, used by the Hvac, Input and
 * Plumbing libraries): every control is a content control whose default style is looked up by its
 * own type in the Themes/generic.xaml of the assembly that defines it.
 */
using System.Windows.Controls;

namespace MisaLio.Client.Controls
{
    public abstract class ControlBase : ContentControl
    {
        public ControlBase()
        {
            DefaultStyleKey = GetType();
        }
    }
}
