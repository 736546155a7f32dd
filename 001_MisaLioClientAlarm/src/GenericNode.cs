/*
 * Base for the shelving tree's nodes. Subclasses fill in the title and id. IsChecked and
 * Visibility are dependency properties, so the tree's two-way checkbox binding can read and write
 * them. The child collection may be null.
 */
namespace MisaLio.Client.Alarm
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;

    public abstract class GenericNode : DependencyObject
    {
        protected string _title;
        protected Guid _id;
        protected ObservableCollection<GenericNode> _nodes;

        public string Title
        {
            get { return this._title; }
        }

        public Guid Id
        {
            get { return this._id; }
        }

        /// <summary>
        /// Registered with no metadata, so IsChecked is false until a value is set.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(GenericNode), null);

        public bool IsChecked
        {
            get
            {
                return (bool)this.GetValue(IsCheckedProperty);
            }

            set
            {
                this.SetValue(IsCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(GenericNode), null);

        public Visibility Visibility
        {
            get
            {
                return (Visibility)this.GetValue(VisibilityProperty);
            }

            set
            {
                this.SetValue(VisibilityProperty, value);
            }
        }

        /// <summary>
        /// Null when the subclass never creates it; the tree walks test for null first, and AddNode
        /// needs it to exist.
        /// </summary>
        public ObservableCollection<GenericNode> Nodes
        {
            get { return this._nodes; }
        }

        public void AddNode(GenericNode node)
        {
            this.Nodes.Add(node);
        }
    }
}
