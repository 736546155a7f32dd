using System.Windows.Controls.Primitives;


namespace MisaLio.Client.Controls.Input {
    public enum Lang {
        EN,
        GE,
        NO,
        RU
    }

    /// <summary>
    /// Represents a control that allows the user to input alphanumeric characters 
    /// using a virtual keyboard.
    /// </summary>
    public class TextKeypad : KeypadBase {
        /// <summary>
        /// Initializes a new instance of the TextKeypad class.
        /// </summary>
        public TextKeypad() {
            _useRegister = true;
            _shiftButtonPressed = true;
        }




    }

}
