using System;
using System.Windows;
using System.Windows.Controls;

namespace MisaLio.Client.Controls.Input
{
    /// <summary>
    /// Base class for displays that can have their values changed
    /// </summary>
    public abstract class DisplayBase : InteractiveControlBase {
        /// <summary>
        /// Constructs a base display
        /// </summary>
        public DisplayBase() {
            Click += OnClick;
        }

        /// <summary>
        /// Encapsulates the behavior when the button is clicked
        /// </summary>
        /// <param name="sender">Control generating the event.</param>
        /// <param name="e">Event arguments.</param>
        protected abstract void OnClick(Object sender, RoutedEventArgs e);
        
    }
    
    /// <summary>
    /// Display base class that is parameterized with a value type
    /// </summary>
    public abstract class TypedDisplayBase<T>: DisplayBase {
        /// <summary>
        /// Name of an optional keypad element
        /// </summary>
        public static readonly DependencyProperty KeypadProperty =
            DependencyProperty.Register("Keypad", typeof(String), typeof(TypedDisplayBase<T>), null);
        /// <summary>
        /// Identifies the Value dependency property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(T), typeof(TypedDisplayBase<T>), new PropertyMetadata(OnValuePropertyChanged));
         /// <summary>
        /// Called to express the value of this display as an editable string
        /// </summary>
        protected abstract String ValueAsString();
        /// <summary>
        /// Called to convert the internal work value to the
        /// value of this control type.
        /// </summary>
        protected abstract T WorkValueAsValue(); 
        /// <summary>
        /// Called when a keypad key is pressed of any character
        /// key type
        /// </summary>
        protected abstract void OnCharacterKeypadKeyPressed(KeypadKeys key, string text); 
        /// <summary>
        /// Called to update the display's actual value after the keypad is closed.
        /// </summary>
        /// <param name="newValue"></param>
        protected abstract void ApplyValue(T newValue);

        /// <summary>
        /// Saved visibility state of the keypad
        /// </summary>
        protected Visibility _savedKeypadVisibility;
        /// <summary>
        /// Save enabled state while showing the keypad
        /// </summary>
        protected Boolean _savedEnabledState = true;
        /// <summary>
        /// Resolved reference to the keypad parameter
        /// </summary>
        private KeypadBase _keypad;
        /// <summary>
        /// Work value for displays with keypads
        /// </summary>
        protected String _workValue = String.Empty;
        /// <summary>
        /// Current state of the display
        /// </summary>
        protected DisplayState _state;

        /// <summary>
        /// Controls the display of the keypad when one is attached 
        /// </summary>
        public DisplayState State {
            get {
                return _state;
            }
            set {
                _state = value;
                if (_state == DisplayState.KeypadExpanded) {
                    // snapshot the enabled state
                    // and disable the display to prevent updating its value.
                    _savedEnabledState = IsEnabled;
                    _workValue = ValueAsString();
                    IsEnabled = false;
                    // If we have a registered keypad, show it
                    if (_keypad != null) {
                        _savedKeypadVisibility = _keypad.Visibility;
                        _keypad.Visibility = Visibility.Visible;
                        _keypad.KeypadKeyPressed += OnKeypadKeyPressed; 
                        UpdateLayout();
                        _keypad.Focus();
                    }
                
                } else {
                    // Restore the enabled state.
                    IsEnabled = _savedEnabledState; 
                    // We should always have a keypad, but need to guard it.
                    if (_keypad != null) {
                        _keypad.KeypadKeyPressed -= OnKeypadKeyPressed; 
                        _keypad.Visibility = _savedKeypadVisibility;
                    }
                    Focus();
                    VisualStateManager.GoToState(this, "Normal", true);
                    
                }

            }
        }
        /// <summary>
        /// Called when a key is pressed on the keypad we are responsible for
        /// </summary>
        /// <param name="sender">Keypad raising the event</param>
        /// <param name="key">Key being clicked</param>
        /// <param name="text">Text for a character key</param>
        private void OnKeypadKeyPressed(KeypadBase sender, KeypadKeys key, string text)
        {
            if (key == KeypadKeys.Enter || key == KeypadKeys.Cancel) {
                // User wants to signal completion of his work.
                State = DisplayState.KeypadCollapsed; 
                // First update the internal value from the current value
                ApplyValue(Value);
                
                // IF we were accepting input, update the view model value
                // from the revised internal value.
                if (key == KeypadKeys.Enter) {
                    SetValue(TypedDisplayBase<T>.ValueProperty, WorkValueAsValue()); 
                }

            } else {
                // Do type specific processing
                OnCharacterKeypadKeyPressed(key, text); 
            }
        }

        /// <summary>
        /// Gets and sets the name of the keypad to expand when the display is active
        /// </summary>
        public string Keypad {
            get { return (String)GetValue(KeypadProperty); }
            set { SetValue(KeypadProperty, value); }
        }
        /// <summary>
        /// Called to activate a keypad
        /// </summary>
        /// <param name="sender">Control generating the event.</param>
        /// <param name="e">Event arguments.</param>
        protected override void OnClick(Object sender, RoutedEventArgs e) {
            // Expand the keypad if there is one
            State = DisplayState.KeypadExpanded;
        }

        /// <summary>
        /// This is called when the control is being assigned a template
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // Look up the named keypad element if there is one.
            // Get our parent and check that it is a panel
            // Note we use .Parent so that this works inside a MessageBox template.
            Panel panelParent = Parent as Panel;
            if (panelParent == null) {
                throw new ArgumentException("Display must have a Panel/Grid/Canvas as a parent");
            }
            string keypadName = Keypad;
            if (keypadName != null && keypadName.Trim().Length > 0) {
                // Look up the keypad by name
                object elementKeypad = panelParent.FindName(keypadName);
                if (elementKeypad == null) {
                    throw new ArgumentException("Cannot find a keypad named " + keypadName);
                }
                _keypad = elementKeypad as KeypadBase;
                if (_keypad == null) {
                    throw new ArgumentException("Keypad object named " + keypadName + " is not a keypad");
                }
            } 
        }

        /// <summary>
        /// Gets and sets the value displayed.
        /// </summary>
        public virtual T Value {
            get {
                return GetValue(ValueProperty) == null ? default(T) : (T)GetValue(ValueProperty);
            }
            set {
                // Don't allow changing the value if the keypad is
                // showing 
                if (_state == DisplayState.KeypadCollapsed) {
                    ApplyValue(value); 
                }
                SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// Called when the value property is changed.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            TypedDisplayBase<T> display = d as TypedDisplayBase<T>;
            if (display != null) {
                // Don't allow changing the value if the keypad is
                // showing 
                if (display._state == DisplayState.KeypadCollapsed) {
                    display.ApplyValue(display.Value); 
                }
            }
            
        }

    }
}
