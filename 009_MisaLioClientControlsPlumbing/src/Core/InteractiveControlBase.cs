/*
 * A control that raises Click when the left mouse button is released over it.
 */
using System.Windows;
using System.Windows.Input;

namespace MisaLio.Client.Controls
{
    public abstract class InteractiveControlBase : ControlBase
    {
        public event RoutedEventHandler Click;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Click != null)
                Click(this, e);
        }
    }
}
