namespace MisaLio.Client.Controls.Input
{
    /// <summary>
    /// Represents the display or static text associated with a keypad key
    /// </summary>
    public class KeyText {
        /// <summary>
        /// Text to wrap when shift and caps lock are off
        /// </summary>
        public string LowerText;
        /// <summary>
        /// Text to be wrapped when shift or caps lock are on
        /// </summary>
        public string UpperText;
        /// <summary>
        /// Associated text for a key
        /// </summary>
        /// <param name="lowerText">Non-Caps/Shift value of this text</param>
        /// <param name="upperText">Caps/Shift value of this text</param>
        public KeyText(string lowerText, string upperText) {
            LowerText = lowerText;
            UpperText = upperText;
        }
    };

}
