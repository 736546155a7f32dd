/*
 * An overlay control that names a data item's status. It hides itself entirely while the item is
 * running. Setting the Status dependency property fires the change callback, which calls
 * ChangeVisualState. That method picks the title text and makes LayoutRoot visible or collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MisaLio.Common;

namespace MisaLio.Client.BacnetProviderDemo
{
    public partial class Wireframe : UserControl
    {
        public ItemStatusCode Status
        {
            get { return (ItemStatusCode)GetValue(StatusProperty); }
            // The protected internal setter limits who can change the status to subclasses and
            // code in the same assembly.
            protected internal set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// The change callback fires only when the new status differs from the stored one. Repeated
        /// assignments of the same status therefore do not refresh the overlay.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(ItemStatusCode),
                                         typeof(Wireframe), new PropertyMetadata(OnStatusPropertyChanged));

        public Wireframe()
        {
            this.InitializeComponent();
        }
        private static void OnStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Wireframe).ChangeVisualState(true);
        }
        private void ChangeVisualState(bool useTransitions)
        {
            switch (Status)
            {
                // Running is the only status that hides the overlay.
                case ItemStatusCode.Running:
                    this.Title.Text = string.Empty;
                    // Collapsing LayoutRoot removes the whole overlay from layout, so the content
                    // beneath it is shown unobstructed. The title is cleared as well.
                    this.LayoutRoot.Visibility = Visibility.Collapsed;
                    break;
                case ItemStatusCode.Reset:
                    this.Title.Text = "Reset";
                    this.LayoutRoot.Visibility = Visibility.Visible;
                    break;
                case ItemStatusCode.Initialize:
                    this.Title.Text = "Initialize";
                    this.LayoutRoot.Visibility = Visibility.Visible;
                    break;
                case ItemStatusCode.Error:
                    this.Title.Text = "Error";
                    this.LayoutRoot.Visibility = Visibility.Visible;
                    break;
                case ItemStatusCode.TypeError:
                    this.Title.Text = "Type Error";
                    this.LayoutRoot.Visibility = Visibility.Visible;
                    break;
                // Unknown status values keep the overlay visible with "???". A status this switch
                // does not cover is therefore flagged instead of being silently hidden like
                // Running.
                default:
                    this.Title.Text = "???";
                    this.LayoutRoot.Visibility = Visibility.Visible;
                    break;
            }
        }
    }
}
