/*
 * A filter dialog for alarms. Setting PriorityLevels writes the level names into the check boxes
 * of _priorityPanel, collapses the unused ones and records that this has happened. Show and Close
 * toggle the dialog along with the parent Grid's "_dimmer" Border. OK passes the DataContext, as
 * an AlarmFilter, to FilterChanged. The dialog closes only if that handler returns true, or at
 * once when no handler is attached.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Client.Alarm
{
    [DesignTimeVisible(false)]
    public partial class AlarmFilterDialog : UserControl
    {
        public event OnFilterChanged FilterChanged;

        public AlarmFilterDialog()
        {
            InitializeComponent();
        }

        public PriorityLevelItemList PriorityLevels
        {
            set
            {
                // Locks the supplied list itself while enumerating it, which only excludes other
                // code that locks the same object.
                lock (value)
                {
                    // Child 0 is skipped, and at most Count-1 names are used; with 6 children and
                    // 3 levels, children 1 to 3 are named and i ends at 4.
                    int i = 1;
                    foreach (PriorityLevelItem item in value)
                    {
                        if (i < _priorityPanel.Children.Count)
                        {
                            CheckBox cb = _priorityPanel.Children[i] as CheckBox;
                            if (cb != null)
                            {
                                cb.Visibility = Visibility.Visible;
                                TextBlock content = cb.Content as TextBlock;
                                if (content != null)
                                {
                                    content.Text = item.Name;
                                }
                            }

                            // i advances even when the child is not a CheckBox, so later levels
                            // still map to their own slots.
                            ++i;
                        }
                    }
                    // Collapses the slots left over, for example children 4 and 5 in the 3-level
                    // case.
                    for (int j = i; j < _priorityPanel.Children.Count; j++)
                    {
                        CheckBox cb = _priorityPanel.Children[j] as CheckBox;
                        if (cb != null)
                        {
                            cb.Visibility = Visibility.Collapsed;
                        }
                    }
                    _priorityLevelsInitialized = true;
                }
            }
        }

        public bool IsPriorityLevelsInitialized
        {
            get
            {
                return _priorityLevelsInitialized;
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (FilterChanged != null)
            {
                // A false result keeps the dialog open; a DataContext that is not an AlarmFilter
                // reaches the handler as null.
                if (FilterChanged(DataContext as AlarmFilter))
                {
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Show()
        {
            (((Grid)Parent).FindName("_dimmer") as Border).Visibility = Visibility.Visible;
            this.Visibility = Visibility.Visible;
        }

        private void Close()
        {
            (((Grid)Parent).FindName("_dimmer") as Border).Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
        }

        private bool _priorityLevelsInitialized;
        /// <summary>
        /// The return value tells OnOk whether the filter was accepted and the dialog may close.
        /// </summary>
        public delegate bool OnFilterChanged(AlarmFilter filter);
    }
}
