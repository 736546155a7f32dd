/*
 * Draws a placeholder frame that reports an item's status. Setting Status picks a caption and a
 * named visual state, and setting DataSourceErrorDescription writes its text into the same Title
 * caption, so whichever property changed last decides what Title shows. On every resize the
 * control rebuilds its path as a rectangle outline with two inset diagonals, and hides the title
 * border when the area is too small for it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MisaLio.Common;

namespace MisaLio.Client.PipesAndTanksDemo
{
    public partial class Wireframe
    {
        public Wireframe()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A property wrapper for the <see cref="StatusProperty"/>
        /// dependency property.
        /// </summary>
        public ItemStatusCode  Status
        {
            get { return (ItemStatusCode)GetValue(StatusProperty); }
            // The setter is protected internal, so only this assembly or derived types assign
            // Status; each assignment that changes the value runs OnStatusPropertyChanged.
            protected internal set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// A property wrapper for the <see cref="DataSourceErrorDescriptionProperty"/>
        /// dependency property.
        /// </summary>
        public string DataSourceErrorDescription
        {
            get { return (string)GetValue(DataSourceErrorDescriptionProperty); }
            protected internal set
            {
                SetValue(DataSourceErrorDescriptionProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Status dependency property
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(ItemStatusCode),
            typeof(Wireframe), new PropertyMetadata(OnStatusPropertyChanged));

        /// <summary>
        /// Identifies the DataSourceErrorDescription dependency property
        /// </summary>
        public static readonly DependencyProperty DataSourceErrorDescriptionProperty =
            DependencyProperty.Register("DataSourceErrorDescription", typeof(string),
            typeof(Wireframe), new
                PropertyMetadata(OnDataSourceErrorDescriptionPropertyChanged));

        /// <summary>
        /// Change callback for Status; within this class it is the only route to ChangeVisualState,
        /// and it always asks for animated transitions.
        /// </summary>
        private static void OnStatusPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var target = d as Wireframe;
            target.ChangeVisualState(true);
        }

        /// <summary>
        /// Copies the new description into Title, overwriting any caption that ChangeVisualState
        /// set; a later Status change overwrites it again.
        /// </summary>
        private static void OnDataSourceErrorDescriptionPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as Wireframe;
            target.Title.Text = target.DataSourceErrorDescription;
        }

        /// <summary>
        /// Maps Status to a caption and a visual state name that the XAML must define;
        /// VisualStateManager.GoToState returns false rather than throwing when a name is not
        /// found.
        /// </summary>
        private void ChangeVisualState(bool useTransitions)
        {
            switch (Status)
            {
                // Good and Connected share the Good state and clear the caption, so a healthy item
                // shows no text.
                case ItemStatusCode.Good:
                case ItemStatusCode.Connected:
                    Title.Text = string.Empty;
                    VisualStateManager.GoToState(this, "Good", useTransitions);
                    break;
                case ItemStatusCode.DataSourceReset:
                    Title.Text = "Data Source Reset";
                    VisualStateManager.GoToState(this, "DataSourceReset", 
                        useTransitions);
                    break;
                case ItemStatusCode.NotInitialized:
                    Title.Text = "Not Initialized";
                    VisualStateManager.GoToState(this, "NotInitialized", 
                        useTransitions);
                    break;
                case ItemStatusCode.DataSourceError:
                    Title.Text = "Data Source Error";
                    VisualStateManager.GoToState(this, "DataSourceError",
                        useTransitions);
                    break;
                case ItemStatusCode.TypeMismatch:
                    Title.Text = "Type Mismatch";
                    VisualStateManager.GoToState(this, "TypeMismatch", 
                        useTransitions);
                    break;
                // Unknown and any unlisted value fall through to the BadQuality state with a
                // generic caption.
                case ItemStatusCode.Unknown:
                default:
                    Title.Text = "Unknown Error";
                    VisualStateManager.GoToState(this, "BadQuality", 
                        useTransitions);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the wireframe for the new size; e.g. 100x50 gives the outline
        /// (0,0)-(100,0)-(100,50)-(0,50)-(0,0) and the diagonals (2,2)-(98,48) and (98,2)-(2,48).
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A fresh geometry replaces the old one, so figures from earlier sizes do not pile up.
            Path.Data = new PathGeometry();

            //Create a rectangle outline
            ((PathGeometry)Path.Data).Figures = new PathFigureCollection();

            PathFigure f = new PathFigure();
            f.StartPoint = new Point(0, 0);
            f.Segments.Add(new LineSegment { Point = new Point(e.NewSize.Width, 0) });
            f.Segments.Add(new LineSegment { Point = new Point(e.NewSize.Width,
            e.NewSize.Height) });
            f.Segments.Add(new LineSegment { Point = new Point(0, e.NewSize.Height) });
            f.Segments.Add(new LineSegment { Point = new Point(0, 0) });

            ((PathGeometry)Path.Data).Figures.Add(f);

            // Diagonals are inset by 2 on each side, which needs at least 4 in both directions; at
            // width 3, Width - 2 = 1 would put the end to the left of the start.
            if (e.NewSize.Width >= 4 && e.NewSize.Height >= 4)
            {
                var f1 = new PathFigure();
                f1.StartPoint = new Point(2, 2);
                f1.Segments.Add(new LineSegment
                {
                    Point = new Point(e.NewSize.Width - 2,
                    e.NewSize.Height - 2)
                });
                ((PathGeometry)Path.Data).Figures.Add(f1);

                var f2 = new PathFigure();
                f2.StartPoint = new Point(e.NewSize.Width - 2, 2);
                f2.Segments.Add(new LineSegment
                {
                    Point = new Point(2, e.NewSize.Height - 2)
                });
                ((PathGeometry)Path.Data).Figures.Add(f2);
            }

            // The title border appears only from 60x20 upward; e.g. 59x100 collapses it.
            TitleBorder.Visibility = (e.NewSize.Width >= 60 && e.NewSize.Height >= 20) ?
                Visibility.Visible : Visibility.Collapsed;
        }
    }
}
