/*
 * Code-behind for a color picker overlay. Show and Hide switch both this control and a Border
 * named background inside the parent Grid, so the control must sit directly in a Grid that holds
 * that Border. OK hides the picker, then raises ColorPickerOk; Cancel only hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Trend
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class ColorPicker
    {
        public event ColorPickerOkEventHandler ColorPickerOk;

        public ColorPicker()
        {
            InitializeComponent();

            _okButton.Click += OkButtonClick;
            _cancelButton.Click += CancelButtonClick;
        }

        public void Show()
        {
            ((this.Parent as Grid).FindName("background") as Border).Visibility = Visibility.Visible;
            this.Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            ((this.Parent as Grid).FindName("background") as Border).Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // The picker is hidden before the event is raised, so handlers already see it
            // collapsed.
            this.Hide();
            if (this.ColorPickerOk != null)
                this.ColorPickerOk();
        }
    }
}
