/*
 * Shows one menu entry either as a check mark, a title and optional edit and delete buttons, or as
 * a thin separator line, depending on its definition. The set-only Foreground and Background
 * properties paint the check mark, text and root panel rather than the control itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Navigation
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class MenuItem : UserControl
    {
        #region FIELDS AND CONSTANTS

        private MenuItemDefinition _menuItemDefinition;

        #endregion

        #region PROPERTIES

        public MenuItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This also sets the check mark stroke, so setting it after Definition would make check
        /// marks visible on unchecked items. Set it first.
        /// </summary>
        public Brush Foreground
        {
            set
            {
                _checkMark.Stroke = value;
                _text.Foreground = value;
             }
        }

        public Brush Background
        {
            set { _rootPanel.Background = value; }
        }

        public MenuItemDefinition Definition
        {
            get { return _menuItemDefinition; }
            set
            {
                if (value.IsSeparator)
                {
                    _separator.Visibility = Visibility.Visible;
                    _itemContent.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _separator.Visibility = Visibility.Collapsed;
                    _itemContent.Visibility = Visibility.Visible;
                    _customButtons.Visibility = value.IsEditable ? Visibility.Visible : Visibility.Collapsed;
                    // Unchecked items keep the check mark but make it transparent, so it still
                    // takes its width and the titles stay aligned.
                    _checkMark.Stroke = value.IsChecked ? _text.Foreground : new SolidColorBrush(Colors.Transparent);
                    _text.Text = value.Text;
                }
                
                _menuItemDefinition = value;
            }
        }

        #endregion
    }
}
