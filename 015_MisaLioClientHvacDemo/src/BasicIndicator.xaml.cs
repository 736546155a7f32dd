/*
 * Shows a status badge: a frame and a text whose border, background and text colours and whose
 * message switch between an active set and an inactive set. Each setting is a dependency property,
 * usable from XAML and bindings, whose change callback passes the new value to a CLR setter of the
 * same name. Every setter, IsActive included, stores the value in a private field and then calls
 * ApplyStatus, which repaints the frame and text from the fields for the current state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MisaLio.Client.HvacDemo
{
    public partial class BasicIndicator : UserControl
    {
        public BasicIndicator()
        {
            InitializeComponent();
        }



        #region dependency property definitions for display
        /// <summary>
        /// None of these registrations gives a default value, so a callback runs only once a value
        /// is actually assigned, and until then the field initializers below decide the look.
        /// Because the dependency property path and the CLR setter write to the same field,
        /// whichever was set last is what gets painted.
        /// </summary>
        public static readonly DependencyProperty ActiveBackgroundColorProperty = DependencyProperty.Register("ActiveBackgroundColor", typeof(Color), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnActiveBackgroundColorPropertyChanged)));
        public static readonly DependencyProperty ActiveBorderColorProperty = DependencyProperty.Register("ActiveBorderColor", typeof(Color), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnActiveBorderColorPropertyChanged)));
        public static readonly DependencyProperty ActiveMessageProperty = DependencyProperty.Register("ActiveMessage", typeof(string), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnActiveMessagePropertyChanged)));
        public static readonly DependencyProperty ActiveTextColorProperty = DependencyProperty.Register("ActiveTextColor", typeof(Color), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnActiveTextColorPropertyChanged)));
        public static readonly DependencyProperty InactiveBackgroundColorProperty = DependencyProperty.Register("InactiveBackgroundColor", typeof(Color), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnInactiveBackgroundColorPropertyChanged)));
        public static readonly DependencyProperty InactiveBorderColorProperty = DependencyProperty.Register("InactiveBorderColor", typeof(Color), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnInactiveBorderColorPropertyChanged)));
        public static readonly DependencyProperty InactiveTextColorProperty = DependencyProperty.Register("InactiveTextColor", typeof(Color), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnInactiveTextColorPropertyChanged)));
        public static readonly DependencyProperty InactiveMessageProperty = DependencyProperty.Register("InactiveMessage", typeof(string), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnInactiveMessagePropertyChanged)));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(BasicIndicator), new PropertyMetadata(new PropertyChangedCallback(OnIsActivePropertyChanged)));

        /// <summary>
        /// Defaults: active is black text reading ACTIVE, inactive is gray text reading INACTIVE,
        /// and all borders and backgrounds start transparent. These setters are write-only and do
        /// not call SetValue, and ApplyStatus reads the field, not the dependency property.
        /// </summary>
        Color _activeBorderColor = Colors.Transparent;
        public Color ActiveBorderColor { set { _activeBorderColor = value; ApplyStatus(); } }

        Color _activeTextColor = Colors.Black;
        public Color ActiveTextColor { set { _activeTextColor = value; ApplyStatus(); } }

        Color _inactiveBorderColor = Colors.Transparent;
        public Color InactiveBorderColor { set { _inactiveBorderColor = value; ApplyStatus(); } }

        Color _inactiveTextColor = Colors.Gray;
        public Color InactiveTextColor { set { _inactiveTextColor = value; ApplyStatus(); } }
    
        Color _activeBackgroundColor = Colors.Transparent;
        public Color ActiveBackgroundColor { set { _activeBackgroundColor = value; ApplyStatus(); } }
    
        Color _inactiveBackgroundColor = Colors.Transparent;
        public Color InactiveBackgroundColor { set { _inactiveBackgroundColor = value; ApplyStatus(); } }

        string _activeMessage = "ACTIVE";
        public string ActiveMessage { set { _activeMessage = value; ApplyStatus(); } }

        string _inactiveMessage = "INACTIVE";
        public string InactiveMessage { set { _inactiveMessage = value; ApplyStatus(); } }
        #endregion

        #region dependency property definitions for active state
        /// <summary>
        /// Each callback casts the sender and, if it is a BasicIndicator, hands the new value to
        /// the matching setter. The cast of NewValue matches the type given in Register, for
        /// example Color for ActiveBackgroundColor and string for ActiveMessage.
        /// </summary>
        private static void OnActiveBackgroundColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.ActiveBackgroundColor = (Color)e.NewValue;
        }
        private static void OnActiveBorderColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.ActiveBorderColor = (Color)e.NewValue;
        }
        private static void OnActiveMessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.ActiveMessage = (string)e.NewValue;
        }
        private static void OnActiveTextColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.ActiveTextColor = (Color)e.NewValue;
        }
        private static void OnInactiveBackgroundColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.InactiveBackgroundColor = (Color)e.NewValue;
        }
        private static void OnInactiveBorderColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.InactiveBorderColor = (Color)e.NewValue;
        }
        private static void OnInactiveMessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.InactiveMessage = (string)e.NewValue;
        }
        private static void OnInactiveTextColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.InactiveTextColor = (Color)e.NewValue;
        }
        /// <summary>
        /// IsActive takes the same path. Binding IsActive to true runs this callback, then the
        /// IsActive setter, then ApplyStatus, which shows the active message in the active colours.
        /// </summary>
        private static void OnIsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BasicIndicator control = (d as BasicIndicator);
            if (null != control)
                control.IsActive = (bool)e.NewValue;
        }
        #endregion

        /// <summary>
        /// Current state, false by default, so a new indicator is treated as inactive. Unlike the
        /// other settings, it can be read back.
        /// </summary>
        private bool _isActive = false;
        public bool IsActive 
        { 
            get { return _isActive; }
            set { _isActive = value; ApplyStatus(); }
        }

        /// <summary>
        /// Repaints for whichever state _isActive holds and builds new brushes on every call.
        /// Changing a colour of the state that is not shown still triggers a repaint, but the
        /// visible result does not change.
        /// </summary>
        private void ApplyStatus()
        {
            // MessageFrame and Message exist only after InitializeComponent has loaded the XAML. A
            // property set before then is still stored in its field, but it is painted only by a
            // later call. The constructor never calls this method, so the frame and text keep
            // their XAML look until some property is set.
            if( MessageFrame != null && Message != null) {
                // Example: with IsActive true and only ActiveMessage set to RUNNING, the frame
                // gets a transparent border and background, and the text reads RUNNING in black.
                if (_isActive)
                {
                    MessageFrame.BorderBrush = new SolidColorBrush(_activeBorderColor);
                    MessageFrame.Background = new SolidColorBrush(_activeBackgroundColor);
                    Message.Foreground = new SolidColorBrush(_activeTextColor);
                    Message.Text = _activeMessage;
                }
                else
                {
                    MessageFrame.BorderBrush = new SolidColorBrush(_inactiveBorderColor);
                    MessageFrame.Background = new SolidColorBrush(_inactiveBackgroundColor);
                    Message.Foreground = new SolidColorBrush(_inactiveTextColor);
                    Message.Text = _inactiveMessage;
                }
            }
        }
    }
}
