/*
 * Implements the shared behaviour of an on-screen keyboard control that turns template button
 * clicks and physical key presses into a keypad key plus the text that key produces. Each input is
 * first resolved to a KeypadKeys value through one of three lookup tables, and that value is then
 * resolved to lower or upper text through the table of the current language. The result is raised
 * through KeypadKeyPressed. Two shift flags decide which text is used, and a Language button
 * cycles through the four language tables, relabelling every template button each time.
 * OnApplyTemplate must run before any button is wired to these handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Globalization;

namespace MisaLio.Client.Controls.Input
{
    /// <summary>
    /// Abstract base for keypad controls. The derived control's template supplies Button parts
    /// named after KeypadKeys values, plus an optional "Language" button, and this class wires them
    /// up and keeps their stickers in step with the current language and shift state.
    /// </summary>
    public abstract class KeypadBase : ControlBase
    {
        #region Delegates

        /// <summary>
        /// The text argument is the UpperText or LowerText of the key in the current language,
        /// chosen by IsUpperRegisterActive. For control keys it is the label itself, such as
        /// "Back", "Enter" or "Shift", so subscribers should branch on key rather than on text for
        /// those.
        /// </summary>
        public delegate void KeypadKeyPressedHandler(KeypadBase sender, KeypadKeys key, string text);

        #endregion

        #region Private

        /// <summary>
        /// Maps the upper-cased name of each KeypadKeys value to that value, for example
        /// "BACKSPACE" to Backspace. OnClick upper-cases the clicked button's Name before looking
        /// it up, so matching a button to a key ignores case.
        /// </summary>
        Dictionary<string, KeypadKeys> _btnToKeyMap;

        /// <summary>
        /// Maps physical keyboard keys to keypad keys. It holds only digits, letters, Space and a
        /// few control and numeric-pad keys, and punctuation keys are resolved through
        /// _platformKeyCodeToKey instead.
        /// </summary>
        Dictionary<Key, KeypadKeys> _keyboardToKeyMap;
        /// <summary>
        /// The key-to-text table of the current language. It always refers to one of the four
        /// tables in _languageMap, is replaced by SetLang, and is read by both the stickers and the
        /// event text.
        /// </summary>
        Dictionary<KeypadKeys, KeyText> _keyToTextMap;
        /// <summary>
        /// Fallback table consulted by OnKeyPressed only when the key arrives as Key.Unknown. It is
        /// keyed by the raw platform key code of the event.
        /// </summary>
        Dictionary<int, KeypadKeys> _platformKeyCodeToKey;

        /// <summary>
        /// When false, which is its default, UpdateSticker shows only the lower text on every
        /// button. This class reads the flag but never assigns it.
        /// </summary>
        protected bool _useRegister;
        /// <summary>
        /// Tracks the physical Shift key, so it is true only between its KeyDown and KeyUp.
        /// </summary>
        protected bool _shiftKeyPressed;
        /// <summary>
        /// Tracks the on-screen Shift buttons as a toggle. It flips on each click and stays set
        /// until clicked again, and unlike _shiftKeyPressed it also changes the stickers.
        /// </summary>
        protected bool _shiftButtonPressed;

        /// <summary>
        /// Captured once from the current culture in the constructor. A later culture change does
        /// not alter the Decimal text already stored in the tables.
        /// </summary>
        protected NumberFormatInfo _numberFormatInfo;
        /// <summary>
        /// Holds one complete key-to-text table per language. Every key in the three lookup tables
        /// has an entry in each of these four tables, which is what lets the indexer lookups in
        /// OnKeyPressed and OnClick succeed.
        /// </summary>
        private Dictionary<Lang, Dictionary<KeypadKeys, KeyText>> _languageMap;
        private Lang _currentLang;

        /// <summary>
        /// Backing delegate for KeypadKeyPressed. It is null while nobody is subscribed, and both
        /// input handlers test it before doing their work.
        /// </summary>
        private KeypadKeyPressedHandler _onKeypadKeyPressed;

        #endregion

        #region Events

        /// <summary>
        /// Explicit accessors store handlers in _onKeypadKeyPressed, so the input handlers can
        /// invoke the combined delegate directly.
        /// </summary>
        public event KeypadKeyPressedHandler KeypadKeyPressed
        {
            add { _onKeypadKeyPressed += value; }
            remove { _onKeypadKeyPressed -= value; }
        }

        #endregion

        public KeypadBase()
        {
            // The culture's decimal separator becomes the lower text of the Decimal key in the EN,
            // GE and NO tables. Under a culture that uses a comma, that key types ",".
            _numberFormatInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            _btnToKeyMap = new Dictionary<string, KeypadKeys>();
            #region _btnToKeyMap

            // Dictionary.Add throws on a duplicate key, so each KeypadKeys name may appear only
            // once in this table.
            _btnToKeyMap.Add(KeypadKeys.D0.ToString().ToUpper(), KeypadKeys.D0);
            _btnToKeyMap.Add(KeypadKeys.D1.ToString().ToUpper(), KeypadKeys.D1);
            _btnToKeyMap.Add(KeypadKeys.D2.ToString().ToUpper(), KeypadKeys.D2);
            _btnToKeyMap.Add(KeypadKeys.D3.ToString().ToUpper(), KeypadKeys.D3);
            _btnToKeyMap.Add(KeypadKeys.D4.ToString().ToUpper(), KeypadKeys.D4);
            _btnToKeyMap.Add(KeypadKeys.D5.ToString().ToUpper(), KeypadKeys.D5);
            _btnToKeyMap.Add(KeypadKeys.D6.ToString().ToUpper(), KeypadKeys.D6);
            _btnToKeyMap.Add(KeypadKeys.D7.ToString().ToUpper(), KeypadKeys.D7);
            _btnToKeyMap.Add(KeypadKeys.D8.ToString().ToUpper(), KeypadKeys.D8);
            _btnToKeyMap.Add(KeypadKeys.D9.ToString().ToUpper(), KeypadKeys.D9);
            _btnToKeyMap.Add(KeypadKeys.Backspace.ToString().ToUpper(), KeypadKeys.Backspace);
            _btnToKeyMap.Add(KeypadKeys.Subtract.ToString().ToUpper(), KeypadKeys.Subtract);
            _btnToKeyMap.Add(KeypadKeys.Decimal.ToString().ToUpper(), KeypadKeys.Decimal);
            _btnToKeyMap.Add(KeypadKeys.Enter.ToString().ToUpper(), KeypadKeys.Enter);
            _btnToKeyMap.Add(KeypadKeys.Cancel.ToString().ToUpper(), KeypadKeys.Cancel);
            _btnToKeyMap.Add(KeypadKeys.Apostrophe.ToString().ToUpper(), KeypadKeys.Apostrophe);
            _btnToKeyMap.Add(KeypadKeys.Equality.ToString().ToUpper(), KeypadKeys.Equality);
            _btnToKeyMap.Add(KeypadKeys.Q.ToString().ToUpper(), KeypadKeys.Q);
            _btnToKeyMap.Add(KeypadKeys.W.ToString().ToUpper(), KeypadKeys.W);
            _btnToKeyMap.Add(KeypadKeys.E.ToString().ToUpper(), KeypadKeys.E);
            _btnToKeyMap.Add(KeypadKeys.R.ToString().ToUpper(), KeypadKeys.R);
            _btnToKeyMap.Add(KeypadKeys.T.ToString().ToUpper(), KeypadKeys.T);
            _btnToKeyMap.Add(KeypadKeys.Y.ToString().ToUpper(), KeypadKeys.Y);
            _btnToKeyMap.Add(KeypadKeys.U.ToString().ToUpper(), KeypadKeys.U);
            _btnToKeyMap.Add(KeypadKeys.I.ToString().ToUpper(), KeypadKeys.I);
            _btnToKeyMap.Add(KeypadKeys.O.ToString().ToUpper(), KeypadKeys.O);
            _btnToKeyMap.Add(KeypadKeys.P.ToString().ToUpper(), KeypadKeys.P);
            _btnToKeyMap.Add(KeypadKeys.LeftBracket.ToString().ToUpper(), KeypadKeys.LeftBracket);
            _btnToKeyMap.Add(KeypadKeys.RightBracket.ToString().ToUpper(), KeypadKeys.RightBracket);
            _btnToKeyMap.Add(KeypadKeys.BackSlash.ToString().ToUpper(), KeypadKeys.BackSlash);
            _btnToKeyMap.Add(KeypadKeys.A.ToString().ToUpper(), KeypadKeys.A);
            _btnToKeyMap.Add(KeypadKeys.S.ToString().ToUpper(), KeypadKeys.S);
            _btnToKeyMap.Add(KeypadKeys.D.ToString().ToUpper(), KeypadKeys.D);
            _btnToKeyMap.Add(KeypadKeys.F.ToString().ToUpper(), KeypadKeys.F);
            _btnToKeyMap.Add(KeypadKeys.G.ToString().ToUpper(), KeypadKeys.G);
            _btnToKeyMap.Add(KeypadKeys.H.ToString().ToUpper(), KeypadKeys.H);
            _btnToKeyMap.Add(KeypadKeys.J.ToString().ToUpper(), KeypadKeys.J);
            _btnToKeyMap.Add(KeypadKeys.K.ToString().ToUpper(), KeypadKeys.K);
            _btnToKeyMap.Add(KeypadKeys.L.ToString().ToUpper(), KeypadKeys.L);
            _btnToKeyMap.Add(KeypadKeys.Semicolon.ToString().ToUpper(), KeypadKeys.Semicolon);
            _btnToKeyMap.Add(KeypadKeys.Quote.ToString().ToUpper(), KeypadKeys.Quote);
            _btnToKeyMap.Add(KeypadKeys.LeftShift.ToString().ToUpper(), KeypadKeys.LeftShift);
            _btnToKeyMap.Add(KeypadKeys.Z.ToString().ToUpper(), KeypadKeys.Z);
            _btnToKeyMap.Add(KeypadKeys.X.ToString().ToUpper(), KeypadKeys.X);
            _btnToKeyMap.Add(KeypadKeys.C.ToString().ToUpper(), KeypadKeys.C);
            _btnToKeyMap.Add(KeypadKeys.V.ToString().ToUpper(), KeypadKeys.V);
            _btnToKeyMap.Add(KeypadKeys.B.ToString().ToUpper(), KeypadKeys.B);
            _btnToKeyMap.Add(KeypadKeys.N.ToString().ToUpper(), KeypadKeys.N);
            _btnToKeyMap.Add(KeypadKeys.M.ToString().ToUpper(), KeypadKeys.M);
            _btnToKeyMap.Add(KeypadKeys.Comma.ToString().ToUpper(), KeypadKeys.Comma);
            _btnToKeyMap.Add(KeypadKeys.Slash.ToString().ToUpper(), KeypadKeys.Slash);
            _btnToKeyMap.Add(KeypadKeys.RightShift.ToString().ToUpper(), KeypadKeys.RightShift);
            _btnToKeyMap.Add(KeypadKeys.Space.ToString().ToUpper(), KeypadKeys.Space);

            #endregion
            // Key.Decimal and Key.Subtract here are the numeric-pad keys. Key.Escape is treated as
            // Cancel, and Key.Back as Backspace.
            _keyboardToKeyMap = new Dictionary<Key, KeypadKeys>();
            #region _keyboardToKeyMap

            _keyboardToKeyMap.Add(Key.D0, KeypadKeys.D0);
            _keyboardToKeyMap.Add(Key.D1, KeypadKeys.D1);
            _keyboardToKeyMap.Add(Key.D2, KeypadKeys.D2);
            _keyboardToKeyMap.Add(Key.D3, KeypadKeys.D3);
            _keyboardToKeyMap.Add(Key.D4, KeypadKeys.D4);
            _keyboardToKeyMap.Add(Key.D5, KeypadKeys.D5);
            _keyboardToKeyMap.Add(Key.D6, KeypadKeys.D6);
            _keyboardToKeyMap.Add(Key.D7, KeypadKeys.D7);
            _keyboardToKeyMap.Add(Key.D8, KeypadKeys.D8);
            _keyboardToKeyMap.Add(Key.D9, KeypadKeys.D9);

            _keyboardToKeyMap.Add(Key.Enter, KeypadKeys.Enter);
            _keyboardToKeyMap.Add(Key.Back, KeypadKeys.Backspace);
            _keyboardToKeyMap.Add(Key.Decimal, KeypadKeys.Decimal);
            _keyboardToKeyMap.Add(Key.Subtract, KeypadKeys.Subtract);
            _keyboardToKeyMap.Add(Key.Escape, KeypadKeys.Cancel);

            _keyboardToKeyMap.Add(Key.Q, KeypadKeys.Q);
            _keyboardToKeyMap.Add(Key.W, KeypadKeys.W);
            _keyboardToKeyMap.Add(Key.E, KeypadKeys.E);
            _keyboardToKeyMap.Add(Key.R, KeypadKeys.R);
            _keyboardToKeyMap.Add(Key.T, KeypadKeys.T);
            _keyboardToKeyMap.Add(Key.Y, KeypadKeys.Y);
            _keyboardToKeyMap.Add(Key.U, KeypadKeys.U);
            _keyboardToKeyMap.Add(Key.I, KeypadKeys.I);
            _keyboardToKeyMap.Add(Key.O, KeypadKeys.O);
            _keyboardToKeyMap.Add(Key.P, KeypadKeys.P);
          
            _keyboardToKeyMap.Add(Key.A, KeypadKeys.A);
            _keyboardToKeyMap.Add(Key.S, KeypadKeys.S);
            _keyboardToKeyMap.Add(Key.D, KeypadKeys.D);
            _keyboardToKeyMap.Add(Key.F, KeypadKeys.F);
            _keyboardToKeyMap.Add(Key.G, KeypadKeys.G);
            _keyboardToKeyMap.Add(Key.H, KeypadKeys.H);
            _keyboardToKeyMap.Add(Key.J, KeypadKeys.J);
            _keyboardToKeyMap.Add(Key.K, KeypadKeys.K);
            _keyboardToKeyMap.Add(Key.L, KeypadKeys.L);

            _keyboardToKeyMap.Add(Key.Z, KeypadKeys.Z);
            _keyboardToKeyMap.Add(Key.X, KeypadKeys.X);
            _keyboardToKeyMap.Add(Key.C, KeypadKeys.C);
            _keyboardToKeyMap.Add(Key.V, KeypadKeys.V);
            _keyboardToKeyMap.Add(Key.B, KeypadKeys.B);
            _keyboardToKeyMap.Add(Key.N, KeypadKeys.N);
            _keyboardToKeyMap.Add(Key.M, KeypadKeys.M);
            
            _keyboardToKeyMap.Add(Key.Space, KeypadKeys.Space);

            #endregion
            // Entries cover punctuation keys that arrive as Key.Unknown. For example, an event
            // with Key.Unknown and a platform code of 189 resolves to Subtract.
            _platformKeyCodeToKey = new Dictionary<int, KeypadKeys>();
            #region _platformKeyCodeToKey

            _platformKeyCodeToKey.Add(186, KeypadKeys.Semicolon );
            _platformKeyCodeToKey.Add(187, KeypadKeys.Equality);
            _platformKeyCodeToKey.Add(188, KeypadKeys.Comma);
            _platformKeyCodeToKey.Add(189, KeypadKeys.Subtract);
            _platformKeyCodeToKey.Add(190, KeypadKeys.Decimal);
            _platformKeyCodeToKey.Add(191, KeypadKeys.Slash);
            _platformKeyCodeToKey.Add(192, KeypadKeys.Apostrophe);
            _platformKeyCodeToKey.Add(219, KeypadKeys.LeftBracket);
            _platformKeyCodeToKey.Add(221, KeypadKeys.RightBracket);
            _platformKeyCodeToKey.Add(220, KeypadKeys.BackSlash);
            _platformKeyCodeToKey.Add(222, KeypadKeys.Quote);

            #endregion
            #region _keyToTextMap (EN)

            // Each KeyText takes the lower text first and the upper text second. Control keys
            // carry the same label twice, which makes UpdateSticker draw them as a single centred
            // label.
            var enKeyToTextMap = new Dictionary<KeypadKeys, KeyText>();
            enKeyToTextMap.Add(KeypadKeys.D0, new KeyText("0", ")"));
            enKeyToTextMap.Add(KeypadKeys.D1, new KeyText("1", "!"));
            enKeyToTextMap.Add(KeypadKeys.D2, new KeyText("2", "@"));
            enKeyToTextMap.Add(KeypadKeys.D3, new KeyText("3", "#"));
            enKeyToTextMap.Add(KeypadKeys.D4, new KeyText("4", "$"));
            enKeyToTextMap.Add(KeypadKeys.D5, new KeyText("5", "%"));
            enKeyToTextMap.Add(KeypadKeys.D6, new KeyText("6", "^"));
            enKeyToTextMap.Add(KeypadKeys.D7, new KeyText("7", "&"));
            enKeyToTextMap.Add(KeypadKeys.D8, new KeyText("8", "*"));
            enKeyToTextMap.Add(KeypadKeys.D9, new KeyText("9", "("));
            enKeyToTextMap.Add(KeypadKeys.Backspace, new KeyText("Back", "Back"));
            enKeyToTextMap.Add(KeypadKeys.Subtract, new KeyText("-", "_"));
            // Only the lower text follows the culture. The upper text is fixed.
            enKeyToTextMap.Add(KeypadKeys.Decimal, new KeyText(_numberFormatInfo.NumberDecimalSeparator, ">"));
            enKeyToTextMap.Add(KeypadKeys.Enter, new KeyText("Enter", "Enter"));
            enKeyToTextMap.Add(KeypadKeys.Cancel, new KeyText("Cancel", "Cancel"));
            enKeyToTextMap.Add(KeypadKeys.Apostrophe, new KeyText("`", "~"));
            enKeyToTextMap.Add(KeypadKeys.Equality, new KeyText("=", "+"));
            enKeyToTextMap.Add(KeypadKeys.Q, new KeyText("q", "Q"));
            enKeyToTextMap.Add(KeypadKeys.W, new KeyText("w", "W"));
            enKeyToTextMap.Add(KeypadKeys.E, new KeyText("e", "E"));
            enKeyToTextMap.Add(KeypadKeys.R, new KeyText("r", "R"));
            enKeyToTextMap.Add(KeypadKeys.T, new KeyText("t", "T"));
            enKeyToTextMap.Add(KeypadKeys.Y, new KeyText("y", "Y"));
            enKeyToTextMap.Add(KeypadKeys.U, new KeyText("u", "U"));
            enKeyToTextMap.Add(KeypadKeys.I, new KeyText("i", "I"));
            enKeyToTextMap.Add(KeypadKeys.O, new KeyText("o", "O"));
            enKeyToTextMap.Add(KeypadKeys.P, new KeyText("p", "P"));
            enKeyToTextMap.Add(KeypadKeys.LeftBracket, new KeyText("[", "{"));
            enKeyToTextMap.Add(KeypadKeys.RightBracket, new KeyText("]", "}"));
            enKeyToTextMap.Add(KeypadKeys.BackSlash, new KeyText("\\", "|"));
            enKeyToTextMap.Add(KeypadKeys.A, new KeyText("a", "A"));
            enKeyToTextMap.Add(KeypadKeys.S, new KeyText("s", "S"));
            enKeyToTextMap.Add(KeypadKeys.D, new KeyText("d", "D"));
            enKeyToTextMap.Add(KeypadKeys.F, new KeyText("f", "F"));
            enKeyToTextMap.Add(KeypadKeys.G, new KeyText("g", "G"));
            enKeyToTextMap.Add(KeypadKeys.H, new KeyText("h", "H"));
            enKeyToTextMap.Add(KeypadKeys.J, new KeyText("j", "J"));
            enKeyToTextMap.Add(KeypadKeys.K, new KeyText("k", "K"));
            enKeyToTextMap.Add(KeypadKeys.L, new KeyText("l", "L"));
            enKeyToTextMap.Add(KeypadKeys.Semicolon, new KeyText(";", ":"));
            enKeyToTextMap.Add(KeypadKeys.Quote, new KeyText("'", "\""));
            enKeyToTextMap.Add(KeypadKeys.LeftShift, new KeyText("Shift", "Shift"));
            enKeyToTextMap.Add(KeypadKeys.Z, new KeyText("z", "Z"));
            enKeyToTextMap.Add(KeypadKeys.X, new KeyText("x", "X"));
            enKeyToTextMap.Add(KeypadKeys.C, new KeyText("c", "C"));
            enKeyToTextMap.Add(KeypadKeys.V, new KeyText("v", "V"));
            enKeyToTextMap.Add(KeypadKeys.B, new KeyText("b", "B"));
            enKeyToTextMap.Add(KeypadKeys.N, new KeyText("n", "N"));
            enKeyToTextMap.Add(KeypadKeys.M, new KeyText("m", "M"));
            enKeyToTextMap.Add(KeypadKeys.Comma, new KeyText(",", "<"));
            enKeyToTextMap.Add(KeypadKeys.Slash, new KeyText("/", "?"));
            enKeyToTextMap.Add(KeypadKeys.RightShift, new KeyText("Shift", "Shift"));
            enKeyToTextMap.Add(KeypadKeys.Space, new KeyText(" ", " "));

            #endregion
            #region RU

            // The Russian table keeps the same keys and reassigns letter and punctuation positions
            // to Cyrillic characters. Its Decimal position types a letter rather than a separator.
            var ruKeyToTextMap = new Dictionary<KeypadKeys, KeyText>();
            ruKeyToTextMap.Add(KeypadKeys.D0, new KeyText("0", ")"));
            ruKeyToTextMap.Add(KeypadKeys.D1, new KeyText("1", "!"));
            ruKeyToTextMap.Add(KeypadKeys.D2, new KeyText("2", "@"));
            ruKeyToTextMap.Add(KeypadKeys.D3, new KeyText("3", "#"));
            ruKeyToTextMap.Add(KeypadKeys.D4, new KeyText("4", "$"));
            ruKeyToTextMap.Add(KeypadKeys.D5, new KeyText("5", "%"));
            ruKeyToTextMap.Add(KeypadKeys.D6, new KeyText("6", "^"));
            ruKeyToTextMap.Add(KeypadKeys.D7, new KeyText("7", "&"));
            ruKeyToTextMap.Add(KeypadKeys.D8, new KeyText("8", "*"));
            ruKeyToTextMap.Add(KeypadKeys.D9, new KeyText("9", "("));
            ruKeyToTextMap.Add(KeypadKeys.Backspace, new KeyText("Back", "Back"));
            ruKeyToTextMap.Add(KeypadKeys.Subtract, new KeyText("-", "_"));
            // Unlike the other three tables, this Decimal entry does not use _numberFormatInfo.
            ruKeyToTextMap.Add(KeypadKeys.Decimal, new KeyText("ю", "Ю"));
            ruKeyToTextMap.Add(KeypadKeys.Enter, new KeyText("Enter", "Enter"));
            ruKeyToTextMap.Add(KeypadKeys.Cancel, new KeyText("Cancel", "Cancel"));
            ruKeyToTextMap.Add(KeypadKeys.Apostrophe, new KeyText("ё", "Ё"));
            ruKeyToTextMap.Add(KeypadKeys.Equality, new KeyText("=", "+"));
            ruKeyToTextMap.Add(KeypadKeys.Q, new KeyText("й", "Й"));
            ruKeyToTextMap.Add(KeypadKeys.W, new KeyText("ц", "Ц"));
            ruKeyToTextMap.Add(KeypadKeys.E, new KeyText("у", "У"));
            ruKeyToTextMap.Add(KeypadKeys.R, new KeyText("к", "К"));
            ruKeyToTextMap.Add(KeypadKeys.T, new KeyText("е", "Е"));
            ruKeyToTextMap.Add(KeypadKeys.Y, new KeyText("н", "Н"));
            ruKeyToTextMap.Add(KeypadKeys.U, new KeyText("г", "Г"));
            ruKeyToTextMap.Add(KeypadKeys.I, new KeyText("ш", "Ш"));
            ruKeyToTextMap.Add(KeypadKeys.O, new KeyText("щ", "Щ"));
            ruKeyToTextMap.Add(KeypadKeys.P, new KeyText("з", "З"));
            ruKeyToTextMap.Add(KeypadKeys.LeftBracket, new KeyText("х", "Х"));
            ruKeyToTextMap.Add(KeypadKeys.RightBracket, new KeyText("ъ", "Ъ"));
            ruKeyToTextMap.Add(KeypadKeys.BackSlash, new KeyText("\\", "/"));
            ruKeyToTextMap.Add(KeypadKeys.A, new KeyText("ф", "Ф"));
            ruKeyToTextMap.Add(KeypadKeys.S, new KeyText("ы", "Ы"));
            ruKeyToTextMap.Add(KeypadKeys.D, new KeyText("в", "В"));
            ruKeyToTextMap.Add(KeypadKeys.F, new KeyText("а", "А"));
            ruKeyToTextMap.Add(KeypadKeys.G, new KeyText("п", "П"));
            ruKeyToTextMap.Add(KeypadKeys.H, new KeyText("р", "Р"));
            ruKeyToTextMap.Add(KeypadKeys.J, new KeyText("о", "О"));
            ruKeyToTextMap.Add(KeypadKeys.K, new KeyText("л", "Л"));
            ruKeyToTextMap.Add(KeypadKeys.L, new KeyText("д", "Д"));
            ruKeyToTextMap.Add(KeypadKeys.Semicolon, new KeyText("ж", "Ж"));
            ruKeyToTextMap.Add(KeypadKeys.Quote, new KeyText("э", "Э"));
            ruKeyToTextMap.Add(KeypadKeys.LeftShift, new KeyText("Shift", "Shift"));
            ruKeyToTextMap.Add(KeypadKeys.Z, new KeyText("я", "Я"));
            ruKeyToTextMap.Add(KeypadKeys.X, new KeyText("ч", "Ч"));
            ruKeyToTextMap.Add(KeypadKeys.C, new KeyText("с", "С"));
            ruKeyToTextMap.Add(KeypadKeys.V, new KeyText("м", "М"));
            ruKeyToTextMap.Add(KeypadKeys.B, new KeyText("и", "И"));
            ruKeyToTextMap.Add(KeypadKeys.N, new KeyText("т", "Т"));
            ruKeyToTextMap.Add(KeypadKeys.M, new KeyText("ь", "Ь"));
            ruKeyToTextMap.Add(KeypadKeys.Comma, new KeyText("б", "Б"));
            ruKeyToTextMap.Add(KeypadKeys.Slash, new KeyText(".", ","));
            ruKeyToTextMap.Add(KeypadKeys.RightShift, new KeyText("Shift", "Shift"));
            ruKeyToTextMap.Add(KeypadKeys.Space, new KeyText(" ", " "));
            #endregion
            #region _keyToTextMap (GE)

            // The German table swaps the Y and Z positions and puts umlauts on the bracket,
            // semicolon and quote positions.
            var geKeyToTextMap = new Dictionary<KeypadKeys, KeyText>();
            geKeyToTextMap.Add(KeypadKeys.D0, new KeyText("0", ")"));
            geKeyToTextMap.Add(KeypadKeys.D1, new KeyText("1", "!"));
            geKeyToTextMap.Add(KeypadKeys.D2, new KeyText("2", "@"));
            geKeyToTextMap.Add(KeypadKeys.D3, new KeyText("3", "#"));
            geKeyToTextMap.Add(KeypadKeys.D4, new KeyText("4", "$"));
            geKeyToTextMap.Add(KeypadKeys.D5, new KeyText("5", "%"));
            geKeyToTextMap.Add(KeypadKeys.D6, new KeyText("6", "^"));
            geKeyToTextMap.Add(KeypadKeys.D7, new KeyText("7", "&"));
            geKeyToTextMap.Add(KeypadKeys.D8, new KeyText("8", "*"));
            geKeyToTextMap.Add(KeypadKeys.D9, new KeyText("9", "("));
            geKeyToTextMap.Add(KeypadKeys.Backspace, new KeyText("Back", "Back"));
            geKeyToTextMap.Add(KeypadKeys.Subtract, new KeyText("-", "_"));
            geKeyToTextMap.Add(KeypadKeys.Decimal, new KeyText(_numberFormatInfo.NumberDecimalSeparator, ">"));
            geKeyToTextMap.Add(KeypadKeys.Enter, new KeyText("Enter", "Enter"));
            geKeyToTextMap.Add(KeypadKeys.Cancel, new KeyText("Cancel", "Cancel"));
            geKeyToTextMap.Add(KeypadKeys.Apostrophe, new KeyText("^", "^"));
            geKeyToTextMap.Add(KeypadKeys.Equality, new KeyText("=", "+"));
            geKeyToTextMap.Add(KeypadKeys.Q, new KeyText("q", "Q"));
            geKeyToTextMap.Add(KeypadKeys.W, new KeyText("w", "W"));
            geKeyToTextMap.Add(KeypadKeys.E, new KeyText("e", "E"));
            geKeyToTextMap.Add(KeypadKeys.R, new KeyText("r", "R"));
            geKeyToTextMap.Add(KeypadKeys.T, new KeyText("t", "T"));
            // The Y key types z here, and the Z key at its own entry types y.
            geKeyToTextMap.Add(KeypadKeys.Y, new KeyText("z", "Z"));
            geKeyToTextMap.Add(KeypadKeys.U, new KeyText("u", "U"));
            geKeyToTextMap.Add(KeypadKeys.I, new KeyText("i", "I"));
            geKeyToTextMap.Add(KeypadKeys.O, new KeyText("o", "O"));
            geKeyToTextMap.Add(KeypadKeys.P, new KeyText("p", "P"));
            geKeyToTextMap.Add(KeypadKeys.LeftBracket, new KeyText("ü", "Ü"));
            geKeyToTextMap.Add(KeypadKeys.RightBracket, new KeyText("+", "+"));
            geKeyToTextMap.Add(KeypadKeys.BackSlash, new KeyText("\\", "|"));
            geKeyToTextMap.Add(KeypadKeys.A, new KeyText("a", "A"));
            geKeyToTextMap.Add(KeypadKeys.S, new KeyText("s", "S"));
            geKeyToTextMap.Add(KeypadKeys.D, new KeyText("d", "D"));
            geKeyToTextMap.Add(KeypadKeys.F, new KeyText("f", "F"));
            geKeyToTextMap.Add(KeypadKeys.G, new KeyText("g", "G"));
            geKeyToTextMap.Add(KeypadKeys.H, new KeyText("h", "H"));
            geKeyToTextMap.Add(KeypadKeys.J, new KeyText("j", "J"));
            geKeyToTextMap.Add(KeypadKeys.K, new KeyText("k", "K"));
            geKeyToTextMap.Add(KeypadKeys.L, new KeyText("l", "L"));
            geKeyToTextMap.Add(KeypadKeys.Semicolon, new KeyText("ö", "Ö"));
            geKeyToTextMap.Add(KeypadKeys.Quote, new KeyText("ä", "Ä"));
            geKeyToTextMap.Add(KeypadKeys.LeftShift, new KeyText("Shift", "Shift"));
            geKeyToTextMap.Add(KeypadKeys.Z, new KeyText("y", "Y"));
            geKeyToTextMap.Add(KeypadKeys.X, new KeyText("x", "X"));
            geKeyToTextMap.Add(KeypadKeys.C, new KeyText("c", "C"));
            geKeyToTextMap.Add(KeypadKeys.V, new KeyText("v", "V"));
            geKeyToTextMap.Add(KeypadKeys.B, new KeyText("b", "B"));
            geKeyToTextMap.Add(KeypadKeys.N, new KeyText("n", "N"));
            geKeyToTextMap.Add(KeypadKeys.M, new KeyText("µ", "M"));
            geKeyToTextMap.Add(KeypadKeys.Comma, new KeyText(",", "<"));
            geKeyToTextMap.Add(KeypadKeys.Slash, new KeyText("ß", "ß"));
            geKeyToTextMap.Add(KeypadKeys.RightShift, new KeyText("Shift", "Shift"));
            geKeyToTextMap.Add(KeypadKeys.Space, new KeyText(" ", " "));

            #endregion
            #region _keyToTextMap (NO)

            // In the Norwegian table several keys carry the same character in both cases, such as
            // Subtract giving "+" either way.
            var noKeyToTextMap = new Dictionary<KeypadKeys, KeyText>();
            noKeyToTextMap.Add(KeypadKeys.D0, new KeyText("0", ")"));
            noKeyToTextMap.Add(KeypadKeys.D1, new KeyText("1", "!"));
            noKeyToTextMap.Add(KeypadKeys.D2, new KeyText("2", "@"));
            noKeyToTextMap.Add(KeypadKeys.D3, new KeyText("3", "#"));
            noKeyToTextMap.Add(KeypadKeys.D4, new KeyText("4", "$"));
            noKeyToTextMap.Add(KeypadKeys.D5, new KeyText("5", "%"));
            noKeyToTextMap.Add(KeypadKeys.D6, new KeyText("6", "^"));
            noKeyToTextMap.Add(KeypadKeys.D7, new KeyText("7", "&"));
            noKeyToTextMap.Add(KeypadKeys.D8, new KeyText("8", "*"));
            noKeyToTextMap.Add(KeypadKeys.D9, new KeyText("9", "("));
            noKeyToTextMap.Add(KeypadKeys.Backspace, new KeyText("Back", "Back"));
            // Keyboard and button input for Subtract therefore yields "+" while this language is
            // active.
            noKeyToTextMap.Add(KeypadKeys.Subtract, new KeyText("+", "+"));
            noKeyToTextMap.Add(KeypadKeys.Decimal, new KeyText(_numberFormatInfo.NumberDecimalSeparator, ">"));
            noKeyToTextMap.Add(KeypadKeys.Enter, new KeyText("Enter", "Enter"));
            noKeyToTextMap.Add(KeypadKeys.Cancel, new KeyText("Cancel", "Cancel"));
            noKeyToTextMap.Add(KeypadKeys.Apostrophe, new KeyText("|", "|"));
            noKeyToTextMap.Add(KeypadKeys.Equality, new KeyText("\\", "\\"));
            noKeyToTextMap.Add(KeypadKeys.Q, new KeyText("q", "Q"));
            noKeyToTextMap.Add(KeypadKeys.W, new KeyText("w", "W"));
            noKeyToTextMap.Add(KeypadKeys.E, new KeyText("e", "E"));
            noKeyToTextMap.Add(KeypadKeys.R, new KeyText("r", "R"));
            noKeyToTextMap.Add(KeypadKeys.T, new KeyText("t", "T"));
            noKeyToTextMap.Add(KeypadKeys.Y, new KeyText("y", "Y"));
            noKeyToTextMap.Add(KeypadKeys.U, new KeyText("u", "U"));
            noKeyToTextMap.Add(KeypadKeys.I, new KeyText("i", "I"));
            noKeyToTextMap.Add(KeypadKeys.O, new KeyText("o", "O"));
            noKeyToTextMap.Add(KeypadKeys.P, new KeyText("p", "P"));
            noKeyToTextMap.Add(KeypadKeys.LeftBracket, new KeyText("å", "Å"));
            noKeyToTextMap.Add(KeypadKeys.RightBracket, new KeyText("\"", "\""));
            noKeyToTextMap.Add(KeypadKeys.BackSlash, new KeyText("'", "'"));
            noKeyToTextMap.Add(KeypadKeys.A, new KeyText("a", "A"));
            noKeyToTextMap.Add(KeypadKeys.S, new KeyText("s", "S"));
            noKeyToTextMap.Add(KeypadKeys.D, new KeyText("d", "D"));
            noKeyToTextMap.Add(KeypadKeys.F, new KeyText("f", "F"));
            noKeyToTextMap.Add(KeypadKeys.G, new KeyText("g", "G"));
            noKeyToTextMap.Add(KeypadKeys.H, new KeyText("h", "H"));
            noKeyToTextMap.Add(KeypadKeys.J, new KeyText("j", "J"));
            noKeyToTextMap.Add(KeypadKeys.K, new KeyText("k", "K"));
            noKeyToTextMap.Add(KeypadKeys.L, new KeyText("l", "L"));
            noKeyToTextMap.Add(KeypadKeys.Semicolon, new KeyText("ø", "Ø"));
            noKeyToTextMap.Add(KeypadKeys.Quote, new KeyText("æ", "Æ"));
            noKeyToTextMap.Add(KeypadKeys.LeftShift, new KeyText("Shift", "Shift"));
            noKeyToTextMap.Add(KeypadKeys.Z, new KeyText("z", "Z"));
            noKeyToTextMap.Add(KeypadKeys.X, new KeyText("x", "X"));
            noKeyToTextMap.Add(KeypadKeys.C, new KeyText("c", "C"));
            noKeyToTextMap.Add(KeypadKeys.V, new KeyText("v", "V"));
            noKeyToTextMap.Add(KeypadKeys.B, new KeyText("b", "B"));
            noKeyToTextMap.Add(KeypadKeys.N, new KeyText("n", "N"));
            noKeyToTextMap.Add(KeypadKeys.M, new KeyText("m", "M"));
            noKeyToTextMap.Add(KeypadKeys.Comma, new KeyText(",", "<"));
            noKeyToTextMap.Add(KeypadKeys.Slash, new KeyText("-", "-"));
            noKeyToTextMap.Add(KeypadKeys.RightShift, new KeyText("Shift", "Shift"));
            noKeyToTextMap.Add(KeypadKeys.Space, new KeyText(" ", " "));

            #endregion

            // The order of these adds does not affect cycling. IncrementLanguage works on the
            // enum's numeric values, not on this dictionary.
            _languageMap = new Dictionary<Lang, Dictionary<KeypadKeys, KeyText>>();
            _languageMap.Add(Lang.EN, enKeyToTextMap);
            _languageMap.Add(Lang.GE, geKeyToTextMap);
            _languageMap.Add(Lang.NO, noKeyToTextMap);
            _languageMap.Add(Lang.RU, ruKeyToTextMap);
      
            // Selecting EN here guarantees _keyToTextMap is non-null before OnApplyTemplate
            // enumerates it.
            SetLang(Lang.EN);
        }

        /// <summary>
        /// Инициализировать _keyToTextMap.
        /// </summary>
        private void SetLang(Lang lang)
        {
            // A language with no table is ignored, leaving both the current table and _currentLang
            // as they were.
            if (_languageMap.ContainsKey(lang))
            {
                _keyToTextMap = _languageMap[lang];
                _currentLang = lang;
            }
        }

        /// <summary>
        /// Returns the enum value one above lang, wrapping from RU back to EN. If lang + 1 names a
        /// value with no table in _languageMap, SetLang keeps the current language.
        /// </summary>
        private Lang IncrementLanguage(Lang lang)
        {
            if (lang == Lang.RU)
                return Lang.EN;

            // Enum arithmetic: the result is whichever Lang value is numerically next after lang.
            return lang + 1;
        }


        /// <summary>
        /// Replaces the button's content with a freshly built label for keyText. It is called for
        /// every button on each language or shift change, so earlier content is discarded each
        /// time.
        /// </summary>
        private void UpdateSticker(Button btn, KeyText keyText)
        {
            // A missing template part gives a null button here, and that key is simply skipped.
            if (btn != null)
            {
                //Стикер без регистра
                if (!_useRegister)
                {
                    // With _useRegister off, the shift state is ignored and the label is always
                    // the lower text.
                    btn.Content = new TextBlock() { Text = keyText.LowerText };
                    return;
                }

                //Стикер с регистром
                if (keyText.LowerText.ToUpper().Equals(keyText.UpperText.ToUpper()))
                {
                    //регистр не важен
                    StackPanel sp1 = new StackPanel();
                    // Two blank lines give this single label the same height as a two-line
                    // sticker. The label is then overlaid on them in the same grid cell and
                    // centred vertically.
                    sp1.Children.Add(new TextBlock() { Text = " " });
                    sp1.Children.Add(new TextBlock() { Text = " " });
                    var g1 = new Grid();
                    g1.Children.Add(sp1);
                    // Only the on-screen Shift toggle is consulted here, so holding the physical
                    // Shift key changes the emitted text but not the sticker.
                    g1.Children.Add(new TextBlock() { Text = _shiftButtonPressed ? keyText.UpperText : keyText.LowerText, VerticalAlignment = System.Windows.VerticalAlignment.Center });

                    btn.Content = g1;
                }
                else
                {
                    //Регистр важен
                    StackPanel sp = new StackPanel();
                    // Upper text sits above lower text, as on a printed keyboard key, regardless
                    // of the shift state.
                    sp.Children.Add(new TextBlock() { Text = keyText.UpperText });
                    sp.Children.Add(new TextBlock() { Text = keyText.LowerText });

                    btn.Content = sp;
                }

            }
        }

        #region OnApplyTemplate

        /// <summary>
        /// Runs whenever a template is applied. It wires keyboard events, button clicks and the
        /// language button, then refreshes the shift weight, the language label and all stickers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The control is forced enabled here, overriding any earlier IsEnabled value when the
            // template is applied.
            this.IsEnabled = true;
            #region Подписка на кнопки мыши
            // Removing the handlers before adding them keeps one subscription each if the template
            // is applied more than once.
            this.KeyDown -= new KeyEventHandler(OnKeyPressed);
            this.KeyUp -= new KeyEventHandler(OnKeyReleased);
            this.KeyDown += new KeyEventHandler(OnKeyPressed);
            this.KeyUp += new KeyEventHandler(OnKeyReleased);

            Button btn;
            KeyText keyText;
            // Only keys present in the current language table are looked for. Every table holds
            // the same key set, so the language chosen does not change which buttons get wired.
            foreach (KeypadKeys keyText_Key in _keyToTextMap.Keys)
            {
                // Template part names must match the enum names exactly, such as "Backspace". This
                // differs from OnClick, which matches names case-insensitively.
                btn = GetTemplateChild(keyText_Key.ToString()) as Button;
                if (btn!=null)
                {
                    // Unsubscribing first prevents a button from raising OnClick twice after a
                    // repeated template application.
                    btn.Click -= OnClick;
                    btn.Click += OnClick;
                    keyText = _keyToTextMap[keyText_Key];
                    UpdateSticker(btn, keyText);
                }
            }
            // The language button is optional. Without it, the language stays EN unless SetLang is
            // reached another way.
            var languageButton = GetTemplateChild("Language") as Button;
            if(languageButton!=null)
            {
                languageButton.Click -= OnLanguageClick;
                languageButton.Click += OnLanguageClick;
            }

            // UpdateButtonStickers repeats the sticker pass done in the loop above, after the
            // shift and language state have been applied.
            UpdateShiftButtons();
            UpdateLanguageButton();
            UpdateButtonStickers();          
            #endregion
        }

        /// <summary>
        /// Labels the language button with the current language and the one a click will switch to,
        /// such as "RU -&gt; EN".
        /// </summary>
        private void UpdateLanguageButton()
        {
            var languageButton = GetTemplateChild("Language") as Button;
            if (languageButton != null)
            {
                // Uses the same increment as OnLanguageClick, so the label always predicts the
                // next click's result.
                var newLang = IncrementLanguage(_currentLang);
                languageButton.Content = new TextBlock() 
                {
                    Text = _currentLang.ToString()+" -> "+newLang.ToString() 
                };
            }
        }

        /// <summary>
        /// Advances to the next language, then relabels the language button and every key sticker,
        /// so the new characters appear at once.
        /// </summary>
        private void OnLanguageClick(object sender, RoutedEventArgs e)
        {
            // The stickers must be rebuilt after SetLang, because they read _keyToTextMap, which
            // SetLang replaces.
            SetLang(IncrementLanguage(_currentLang));
            UpdateLanguageButton();
            UpdateButtonStickers();
        }

        #endregion

       #region Key_Up_DOWN

        /// <summary>
        /// Only the physical Shift key is tracked on release. Other key releases raise nothing.
        /// </summary>
        protected void OnKeyReleased(object sender, KeyEventArgs e)
        {
            // Ends the momentary uppercase state that OnKeyPressed started.
            if (e.Key == Key.Shift)
            {
                _shiftKeyPressed = false;
            }
        }

        /// <summary>
        /// Either shift source alone turns uppercase on. For example, with the toggle set and no
        /// key held, D2 in the EN table emits "@".
        /// </summary>
        protected bool IsUpperRegisterActive()
        {
            return _shiftButtonPressed || _shiftKeyPressed;
        }

        /// <summary>
        /// Resolves a physical key press to a keypad key and raises KeypadKeyPressed with the
        /// matching text. Keys found in neither lookup table are ignored.
        /// </summary>
        protected void OnKeyPressed(object sender, KeyEventArgs e)
        {
            // Shift only changes state and returns early. It is therefore tracked even when nobody
            // is subscribed to the event.
            if (e.Key == Key.Shift)
            {
                _shiftKeyPressed = true;
                return;
            }

            // Without subscribers, no lookup is done and the key is dropped.
            if (_onKeypadKeyPressed != null)
            {
                KeypadKeys keypadKey = KeypadKeys.Undefined;
                // The WPF key is tried first, and the platform code is used only when the key
                // arrives as Key.Unknown.
                if (_keyboardToKeyMap.ContainsKey(e.Key))
                {
                    keypadKey = _keyboardToKeyMap[e.Key];
                }
                else if (e.Key == Key.Unknown && _platformKeyCodeToKey.ContainsKey(e.PlatformKeyCode))
                {
                    // For example, platform code 222 yields Quote, which types "'" in the EN table
                    // and "э" in the RU table.
                    keypadKey = _platformKeyCodeToKey[e.PlatformKeyCode];
                }
                // Undefined marks a key found in neither table, and such keys raise no event.
                if (keypadKey != KeypadKeys.Undefined)
                {
                    // The text comes from the current language. For example, the A key with Shift
                    // held gives "A" in EN and "Ф" in RU.
                    _onKeypadKeyPressed(this, keypadKey,
                               IsUpperRegisterActive() ? _keyToTextMap[keypadKey].UpperText : _keyToTextMap[keypadKey].LowerText);
                }
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the sticker of every key button from the current language table and shift
        /// state. Keys that have no template part reach UpdateSticker as null and are skipped
        /// there.
        /// </summary>
        private void UpdateButtonStickers()
        {
            Button btn;
            KeyText keyText;
            foreach (KeypadKeys keyText_Key in _keyToTextMap.Keys)
            {
                // The lookup uses the exact enum name, matching the names used in OnApplyTemplate.
                btn = GetTemplateChild(keyText_Key.ToString()) as Button;
                keyText = _keyToTextMap[keyText_Key];
                UpdateSticker(btn, keyText);
            }
        }

        /// <summary>
        /// Shows the on-screen Shift toggle by drawing both Shift buttons extra bold while it is
        /// set. Either button may be absent from the template.
        /// </summary>
        private void UpdateShiftButtons()
        {
            var btn = GetTemplateChild("LeftShift") as Button;
            var rightBtn = GetTemplateChild("RightShift") as Button;

            if (btn != null)
            {
                // Only the toggle is reflected here. Holding the physical Shift key leaves the
                // weight unchanged.
                btn.FontWeight = _shiftButtonPressed ? FontWeights.ExtraBold : FontWeights.Normal;
            }
            if (rightBtn != null)
            {
                rightBtn.FontWeight = _shiftButtonPressed ? FontWeights.ExtraBold : FontWeights.Normal;
            }
        }


        /// <summary>
        /// Handles clicks from every key button. Shift buttons flip the toggle and refresh the
        /// stickers, while any other recognised button raises KeypadKeyPressed with its
        /// current-language text.
        /// </summary>
        protected void OnClick(object sender, RoutedEventArgs e)
        {
            // All of the handling, including the Shift toggle, happens only while at least one
            // subscriber exists.
            if (_onKeypadKeyPressed != null)
            {
                // The clicked button is taken from OriginalSource, and its Name is what identifies
                // the key.
                var btn = e.OriginalSource as Button;
                // Upper-casing lets a button named "enter" or "Enter" both resolve to "ENTER" and
                // so to KeypadKeys.Enter.
                string keypadKeyName = btn.Name.ToUpper();

                // Buttons whose names match no keypad key are ignored, such as the Language
                // button, whose name is not in _btnToKeyMap.
                if (!_btnToKeyMap.ContainsKey(keypadKeyName))
                    return;
                // Both Shift buttons share one toggle, so clicking either one flips the same
                // state.
                if ( _btnToKeyMap[keypadKeyName] == KeypadKeys.LeftShift || _btnToKeyMap[keypadKeyName] == KeypadKeys.RightShift )
                {
                    // Flipping, rather than setting, lets a second click turn uppercase off again.
                    // The weight and the stickers are then refreshed to match.
                    _shiftButtonPressed = !_shiftButtonPressed;
                    UpdateShiftButtons();
                    UpdateButtonStickers();
                }
                else if (_btnToKeyMap.ContainsKey(keypadKeyName))
                {
                    // The key is found again by name. Shift keys never reach this point, so they
                    // raise no event.
                    KeypadKeys keypadKey = _btnToKeyMap[keypadKeyName];
                    // Text selection is the same as in OnKeyPressed, so a click and the matching
                    // physical key give subscribers identical arguments.
                    _onKeypadKeyPressed(this, keypadKey, IsUpperRegisterActive() ? _keyToTextMap[keypadKey].UpperText : _keyToTextMap[keypadKey].LowerText);
                }
            }
        }
    }
}
