/*
 * A modal prompt for a comment when acknowledging alarms. Show copies the given items, clears the
 * text box, and shows both this control and the "_dimmer" Border found in the parent Grid. OK
 * hides both and then raises AckCommentEntered with the copied items and the typed comment, while
 * Cancel only hides them. Show and Close need the parent to be a Grid that holds a Border named
 * "_dimmer".
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace MisaLio.Client.Alarm
{
    [DesignTimeVisible(false)]
    public partial class AckCommentBox : UserControl
    {
        IList _alarmItems;
        public event AckCommentEnteredHandler AckCommentEntered;

        public AckCommentBox()
        {
            InitializeComponent();
        }

        public void Show(IEnumerable items)
        {
            // Takes a fresh list on each Show, so the event reports the items passed to the latest
            // call even if the caller's sequence changes later.
            _alarmItems = new List<AlarmSummaryItem>();
            // Each element is cast to AlarmSummaryItem, so any other element type throws
            // InvalidCastException.
            foreach (AlarmSummaryItem item in items)
            {
                _alarmItems.Add(item);
            }
            _comment.Text = string.Empty;
            (((Grid)Parent).FindName("_dimmer") as Border).Visibility = Visibility.Visible;
            this.Visibility = Visibility.Visible;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Hides the box before raising the event, so the handler runs with the dimmer already
            // gone.
            this.Close();
            if (AckCommentEntered != null)
            {
                AckCommentEntered.Invoke(_alarmItems, _comment.Text);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Close()
        {
            (((Grid)Parent).FindName("_dimmer") as Border).Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
        }
    }
}
