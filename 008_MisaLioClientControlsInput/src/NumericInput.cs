using System.Windows.Controls;
using System;
using System.Windows;
using System.Globalization;

namespace MisaLio.Client.Controls.Input {
    /// <summary>
    /// Represents a control that allows the user to select a key from a numeric 
    /// keypad, or a calcualtor simulation.
    /// </summary>
    public class NumericKeypad : KeypadBase {
        /// <summary>
        /// Initializes a new instance of the NumericKeypad class.
        /// </summary>
        public NumericKeypad() {
        }
    }

    /// <summary>
    /// Represents a control that allows the user to enter numeric values.
    /// </summary>
    public class NumericDisplay : TypedDisplayBase<double> {
        private TextBlock _displayTextBlock;
        /// <summary>
        /// Gets or sets a string value representing the display format of a 
        /// numeric value.
        /// </summary>
        public string Format {
            get {
                return _format;
            }
            set {
                _format = value;
            }
        }

        //Two decimal places
        string _format = "#,##0.00";

        NumberFormatInfo _numberFormatInfo; //used for parsing our string value

        /// <summary>
        /// Initializes a new instance of the NumericDisplay class.
        /// </summary>
        public NumericDisplay() {
            _numberFormatInfo = CultureInfo.CurrentCulture.NumberFormat;
        }

        void ApplyStringValue(string newValue) {
            if (_displayTextBlock != null) {
                _displayTextBlock.Text = newValue;
            }
        }

        /// <inheritdoc/>
        protected override void ApplyValue(double newValue) {
            ApplyStringValue(newValue.ToString(_format));
        }
            
        /// <summary>
        /// Called when a numeric display is instantiated from its representing 
        /// xaml value.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            _displayTextBlock = GetTemplateChild("displayTextBlock") as TextBlock;
            ApplyValue((double)GetValue(ValueProperty));
        }

        /// <inheritdoc/>
        protected override string ValueAsString() {
            return Value.ToString(_format);
        }
        /// <inheritdoc/>
        protected override double WorkValueAsValue() {
            double value = 0d;
            Double.TryParse(_workValue,
                NumberStyles.Currency | NumberStyles.Float | NumberStyles.AllowThousands,
                _numberFormatInfo, out value);
            return value;
        }

        /// <summary>
        /// Gets or sets the value of this control.
        /// </summary>
        public override double Value {
            get {
                return base.Value;
            }
            set {
                //Force the display even if the keypad is active.
                if (_state == DisplayState.KeypadCollapsed) {
                    ApplyValue(value);
                }
                 SetValue(ValueProperty, value);
            }
        }

        /// <inheritdoc/>
        protected override void OnCharacterKeypadKeyPressed(
            KeypadKeys key, string text) {

            //keep a copy we can revert back to
            string prevWorkValue = _workValue;
            //special backend handling of some keys
            switch (key) {
                case KeypadKeys.Backspace:
                    if (_workValue.Length > 0) {
                        _workValue = _workValue.Remove(_workValue.Length - 1);
                    }
                    break;
                case KeypadKeys.Subtract:
                    if (_workValue.Trim().StartsWith("-")) {
                        _workValue = _workValue.TrimStart('-');
                    }
                    else {
                        _workValue = "-" + _workValue.Trim();
                    }
                    break;
                default:
                    _workValue += text;
                    double result;
                    //Make sure we are still a valid value 
                    if (!Double.TryParse(_workValue,
                        NumberStyles.Currency | NumberStyles.Float | NumberStyles.AllowThousands, _numberFormatInfo, out result)) {
                            //Revert if not
                            _workValue = prevWorkValue;
                    }
                    break;
            }
            //We let the display know we have a new value.
            ApplyStringValue(_workValue);
        }
    }
}
