/*
 * Builds a vertical list of MenuItem controls from a list of definitions. Show lines up their
 * titles, makes the menu visible and attaches mouse and button handlers to every item. Hide
 * collapses the menu, detaches the same handlers and empties the panel. A click on an item hides
 * the menu and raises Selected, while the edit and delete buttons raise Edited and Deleted with
 * that item's definition.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Navigation
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class Menu : UserControl
    {
        #region STRINGS AND SIZES

        /// <summary>
        /// Upper bound, in pixels, on the shared title width used by AlignMenuItems.
        /// </summary>
        private const double _maxMenuTitleLength = 300;

        #endregion

        #region EVENTS

        public event OnEdit Edited;
        public delegate void OnEdit(MenuItemDefinition menuItem);

        public event OnDelete Deleted;
        public delegate void OnDelete(MenuItemDefinition menuItem);
        
        public event OnSelect Selected;
        public delegate void OnSelect(MenuItemDefinition menuItem);

        #endregion

        #region LAYOUT

        public Menu()
        {
            InitializeComponent();
        }

        public IList<MenuItemDefinition> MenuItemDefinitions
        {
            set
            {
                // Each set discards all existing items and builds one MenuItem per definition, in
                // list order.
                _itemPanel.Children.Clear();

                foreach (MenuItemDefinition m in value)
                {
                    MenuItem _menuItem = new MenuItem();

                    // Foreground is set before Definition because the item copies the text brush
                    // into its check mark when it is checked.
                    _menuItem.Foreground = new SolidColorBrush(Colors.Black);
                    _menuItem.Background = new SolidColorBrush(Colors.White);

                    _menuItem.Definition = m;
                    _itemPanel.Children.Add(_menuItem);
                }
            }
        }

        /// <summary>
        /// Handlers are attached here and removed in Hide, so calls should alternate Show, then
        /// Hide.
        /// </summary>
        public void Show()
        {
            Visibility = Visibility.Visible;

            UpdateLayout();

            AlignMenuItems();

            foreach (MenuItem _filterMenuItem in _itemPanel.Children)
            {
                _filterMenuItem.MouseEnter += FilterMenuItem_MouseEnter;
                _filterMenuItem.MouseLeave += FilterMenuItem_MouseLeave;

                _filterMenuItem.MouseLeftButtonDown += FilterMenuItem_MouseLeftButtonDown;

                _filterMenuItem._editButton.Click += new RoutedEventHandler(m_editFilterButton_Click);
                _filterMenuItem._deleteButton.Click += new RoutedEventHandler(m_deleteFilterButton_Click);
            }
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;

            foreach (MenuItem _filterMenuItem in _itemPanel.Children)
            {
                _filterMenuItem.MouseEnter -= FilterMenuItem_MouseEnter;
                _filterMenuItem.MouseLeave -= FilterMenuItem_MouseLeave;

                _filterMenuItem.MouseLeftButtonDown -= FilterMenuItem_MouseLeftButtonDown;

                _filterMenuItem._editButton.Click -= new RoutedEventHandler(m_editFilterButton_Click);
                _filterMenuItem._deleteButton.Click -= new RoutedEventHandler(m_deleteFilterButton_Click);                
            }

            // After this the panel is empty, so MenuItemDefinitions must be set again before the
            // next Show.
            _itemPanel.Children.Clear();
        }

        private void m_editFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // The definition is found by walking up from the button through the button panel, the
            // content row and the root panel to the owning MenuItem, so this depends on the
            // nesting in MenuItem.xaml.
            if (Edited != null)
                Edited((((((sender as Button).Parent as StackPanel).Parent as StackPanel).Parent as StackPanel).Parent as MenuItem).Definition);
        }

        private void m_deleteFilterButton_Click(object sender, RoutedEventArgs e)
        {
            if (Deleted != null)
                Deleted((((((sender as Button).Parent as StackPanel).Parent as StackPanel).Parent as StackPanel).Parent as MenuItem).Definition);
        }

        /// <summary>
        /// Gives every title the width of the widest one, capped at _maxMenuTitleLength, so the
        /// edit and delete buttons all start at the same x. For example, titles 120, 180 and 350
        /// wide give 350, which is capped to 300, and every title is set to 300. Titles 80 and 150
        /// wide are both set to 150. It reads ActualWidth, so it relies on the titles having been
        /// measured.
        /// </summary>
        private void AlignMenuItems()
        {
            double _maxMenuTitleWidth = 0;

            // 1: find the width of the longest menu item title		
            foreach (MenuItem _filterMenuItem in _itemPanel.Children)
            {
                if (_filterMenuItem._text.ActualWidth > _maxMenuTitleWidth)
                    _maxMenuTitleWidth = _filterMenuItem._text.ActualWidth;
            }

            if (_maxMenuTitleWidth > _maxMenuTitleLength)
                _maxMenuTitleWidth = _maxMenuTitleLength;

            // 2: set the width of all titles to the same width.
            // this makes them all aligned
            foreach (MenuItem _filterMenuItem in _itemPanel.Children)
            {
                _filterMenuItem._text.Width = _maxMenuTitleWidth;
            }
        }
        #endregion

        #region MOUSE INTERACTION

        private void FilterMenuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hiding first detaches the handlers and removes the items, but the sender still holds
            // its Definition, which is then reported.
            Hide();

            if (Selected != null)
                Selected((sender as MenuItem).Definition);
        }

        private void FilterMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MenuItem _filter = sender as MenuItem;

            // Separators get no hover highlight.
            if (!_filter.Definition.IsSeparator)
                _filter.Background = new SolidColorBrush(Colors.LightGray);
        }

        private void FilterMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            MenuItem _filter = sender as MenuItem;

            if (!_filter.Definition.IsSeparator)
                (sender as MenuItem).Background = new SolidColorBrush(Colors.White);
        }

        #endregion
    }
}
