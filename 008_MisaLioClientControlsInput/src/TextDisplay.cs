using System.Windows.Controls;

namespace MisaLio.Client.Controls.Input {
    /// <summary>
    /// Represents a control that displays a string value.
    /// </summary>
    public class TextDisplay : TypedDisplayBase<string> {
        TextBlock _displayTextBlock;

        /// <summary>
        /// Initializes a new instance of the TextDisplay class.
        /// </summary>
        public TextDisplay() {
        }

        /// <inheritdoc/>
        protected override void ApplyValue(string newValue) {
            if (_displayTextBlock != null) {
                _displayTextBlock.Text = newValue;
            }
        }

        /// <summary>
        /// Called when a text display is instantiated from its representing 
        /// xaml value.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            _displayTextBlock = GetTemplateChild("displayTextBlock") as TextBlock;
        }


        /// <inheritdoc/>
        protected override void OnCharacterKeypadKeyPressed(
            KeypadKeys key, string text) {

            //special backend handling of some keys
            switch (key) {
                case KeypadKeys.Backspace:
                    if (_workValue.Length > 0) {
                        _workValue = _workValue.Remove(_workValue.Length - 1);
                    }
                    break;
                default:
                    _workValue += text;
                    break;
            }
            //We let the display know we have a new value.
            ApplyValue(_workValue);
        }
        /// <inheritdoc/>
        protected override string ValueAsString() {
            return Value;
        }
        /// <inheritdoc/>
        protected override string WorkValueAsValue() {
            return _workValue;
        }




    }

}
