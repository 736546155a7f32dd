/*
 * Lets the user pick a From/To date-time range, where each end combines a date picker with a time
 * text box. Show opens the panel together with a Border found by name in the parent Grid. OK hides
 * both and raises RangeSet only when From is strictly before To, while Close hides both without
 * raising anything.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;

namespace MisaLio.Client.Trend
{
    [DesignTimeVisibleAttribute(false)]
    public partial class CalendarPanel : UserControl
    {
        /// <summary>
        /// The event carries no values, so the range must be read from From and To.
        /// </summary>
        public event RangeSetEventHandler RangeSet;

        public CalendarPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>FromとToの設定値の正常/異常表示モードを切り替えます</summary>
        public void Show(bool enabled)
        {
            GoodPanel.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            BadPanel.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            ButtonOk.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            (((Parent as Grid).FindName(ResourceStrings.GetInternedString(5781)) as Border)).Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the ends are equal or reversed, the panel stays open. A time text that
                // DateTime.Parse rejects throws here, is absorbed by the catch, and has the same
                // effect.
                if (From < To)
                {
                    ((((Parent as Grid).FindName(ResourceStrings.GetInternedString(5781)) as Border)).Visibility) = Visibility.Collapsed;
                    this.Visibility = Visibility.Collapsed;
                    if (null != RangeSet)
                    {
                        RangeSet();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            (((Parent as Grid).FindName(ResourceStrings.GetInternedString(5781)) as Border)).Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
        }

        public DateTime From
        {
            get
            {
                // Takes the selected day, or the displayed day when none is selected, and adds the
                // time of day parsed from the text box in the current culture. For example, text
                // parsing to 13:30:00 gives that day at 13:30.
                return (DateFrom.SelectedDate ?? DateFrom.DisplayDate).Add(DateTime.Parse(TimeFrom.Text).TimeOfDay);
            }
            set
            {
                // Sets both SelectedDate and DisplayDate, so the calendar selects the day and
                // scrolls to it. The long time string is in the current culture, so the getter can
                // parse it back.
                DateFrom.SelectedDate = value.Date;
                DateFrom.DisplayDate = value.Date;
                TimeFrom.Text = value.ToLongTimeString();
            }
        }

        public DateTime To
        {
            get
            {
                // Built the same way as From, from the To controls.
                return (DateTo.SelectedDate ?? DateTo.DisplayDate).Add(DateTime.Parse(TimeTo.Text).TimeOfDay);
            }
            set
            {
                DateTo.SelectedDate = value.Date;
                DateTo.DisplayDate = value.Date;
                TimeTo.Text = value.ToLongTimeString();
            }
        }
    }
}
