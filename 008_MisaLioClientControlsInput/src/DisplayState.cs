/*
 * Names a display's keypad state; NumericDisplay redraws a newly set Value only while
 * KeypadCollapsed.
 */
using System.Windows;

namespace MisaLio.Client.Controls.Input {
    public enum DisplayState:byte{
        KeypadCollapsed,
        KeypadExpanded
    }
}
