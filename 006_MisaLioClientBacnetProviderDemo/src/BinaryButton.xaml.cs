/*
 * A user control that shows a two-state value as a caption and a background colour, and can flip
 * that value on a left mouse press. State is a dependency property whose change callback redraws
 * the control. A click and an assignment from outside therefore both go through the same redraw
 * path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MisaLio.Client.BacnetProviderDemo
{
    public partial class BinaryButton : UserControl
    {
        /// <summary>
        /// Plain auto-property defaulting to false, so clicks do nothing until a caller sets it to
        /// true.
        /// </summary>
        public bool IsClickable
        { get; set; }

        public ButtonState State
        {
            get { return (ButtonState)GetValue(StateProperty); }
            // The setter is protected internal, so only subclasses and code in the same assembly
            // can change the value.
            protected internal set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the stored value actually changes, so assigning the current
        /// state again causes no redraw.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(ButtonState),
                                         typeof(BinaryButton), new PropertyMetadata(OnStatePropertyChanged));

        public BinaryButton()
        {
            this.InitializeComponent();
        }
        private static void OnStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BinaryButton).ChangeVisualState();
        }
        private void ChangeVisualState()
        {
            // Any value other than On or Off shows "???" on grey, so an unexpected state is
            // visible rather than looking like Off.
            switch (State)
            {
                case ButtonState.On:
                    this.Caption.Text = "ON";
                    this.Border.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    break;

                case ButtonState.Off:
                    this.Caption.Text = "OFF";
                    this.Border.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                    break;

                default:
                    this.Caption.Text = "???";
                    this.Border.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                    break;    
            }
        }

        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.IsClickable == false)
            {
                return;
            }
            // toggle values
            if (this.State == ButtonState.On)
            {
                // Only On and Off are flipped, and any other state is left as it is. Each
                // assignment goes through the dependency property, which triggers
                // ChangeVisualState.
                this.State = ButtonState.Off;
            }
            else if(this.State == ButtonState.Off)
            {
                this.State = ButtonState.On;
            }
        }

    }
}
