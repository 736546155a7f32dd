/*
 * A placeholder control that draws its outline and two diagonals to fit its current size, with a
 * caption naming the reading's status. Setting Status runs ChangeVisualState, which picks a
 * caption and a visual state for each ItemStatusCode. Setting DataSourceErrorDescription writes
 * straight into the same Title block. SizeChanged rebuilds the geometry and hides the caption when
 * the control is too small.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MisaLio.Common;

namespace MisaLio.Client.SqlProviderDemo
{
    public partial class Wireframe : UserControl
    {
        public Wireframe()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        #region DependencyProperties
      
        /// <summary>
        /// Changes to Status go through OnStatusPropertyChanged, so the caption and visual state
        /// follow every new value, whether it comes through the property or SetValue.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
        DependencyProperty.Register(
          "Status",
          typeof(ItemStatusCode),
          typeof(Wireframe),
          new PropertyMetadata(OnStatusPropertyChanged)); 

        public string DataSourceErrorDescription
        {
            get { return (string)GetValue(DataSourceErrorDescriptionProperty); }
            protected internal set { SetValue(DataSourceErrorDescriptionProperty, value); }
        }

        public static readonly DependencyProperty DataSourceErrorDescriptionProperty = 
        DependencyProperty.Register(
          "DataSourceErrorDescription", typeof(string), typeof(Wireframe),
          new PropertyMetadata(OnDataSourceErrorDescriptionPropertyChanged));



        public MisaLio.Common.ItemStatusCode Status
        {
            get { return (ItemStatusCode)GetValue(StatusProperty); }
            protected internal set { SetValue(StatusProperty, value); }
        }


        private static  void OnStatusPropertyChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Wireframe w = d as Wireframe; 
            w.ChangeVisualState(true); 
        }
         
        private static void OnDataSourceErrorDescriptionPropertyChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
        { 
            Wireframe w = d as Wireframe;
            // The bare description replaces whatever caption is showing, including the 'Data
            // Source Error:' prefix added by ChangeVisualState, until Status next changes.
            w.Title.Text = w.DataSourceErrorDescription; 
        }
        #endregion
         

        /// <summary>
        /// Maps each ItemStatusCode to a caption and a state name. PerfectlyGood clears the
        /// caption, so a good reading shows only the crossed box, and any code not listed falls to
        /// the default branch.
        /// </summary>
        private void ChangeVisualState(bool useTransitions) 
        {
            switch (this.Status)
            {
                case ItemStatusCode.PerfectlyGood:
                    Title.Text = string.Empty;
                    VisualStateManager.GoToState(this, "Good", useTransitions);
                    break;
                case ItemStatusCode.ResetOfDataSourcePending:
                    Title.Text = "Data Source Reset";
                    VisualStateManager.GoToState(this, "DataSourceReset", useTransitions);
                    break;
                case ItemStatusCode.Uninitialized:
                 
                    Title.Text = "Not Initialized";
                    VisualStateManager.GoToState(this, "NotInitialized", useTransitions);
                    break;
                
                case ItemStatusCode.DataSourceError:
                    // The description is read at this moment and appended right after the colon
                    // with no space.
                    Title.Text = "Data Source Error:" + DataSourceErrorDescription;
                    VisualStateManager.GoToState(this, "DataSourceError", useTransitions);
                    break;
                case ItemStatusCode.TypeMismatch:
                    Title.Text = "Type Mismatch";
                    VisualStateManager.GoToState(this, "TypeMismatch", useTransitions);
                    break;
                default:
                    Title.Text = "Unknown Error";
                    VisualStateManager.GoToState(this, "BadQuality", useTransitions);
                    break;
            }
        }
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A fresh PathGeometry is built on every resize, so no figure from an earlier size
            // survives. For a 100 by 50 control the outline runs (0,0), (100,0), (100,50), (0,50)
            // and back to (0,0).
            this.Path.Data = new PathGeometry();
            (this.Path.Data as PathGeometry).Figures = new PathFigureCollection();
            PathFigure rect = new PathFigure();
            rect.StartPoint = new Point(0, 0);
            rect.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width, 0) });
            rect.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width, e.NewSize.Height) });
            rect.Segments.Add(new LineSegment() { Point = new Point(0, e.NewSize.Height) });
            rect.Segments.Add(new LineSegment() { Point = new Point(0, 0) });

            (this.Path.Data as PathGeometry).Figures.Add(rect);

            // The diagonals are inset by 2 on each side, so below 4 in either dimension their ends
            // would cross over. At 100 by 50 they run from (2,2) to (98,48) and from (98,2) to
            // (2,48).
            if (e.NewSize.Width >= 4 && e.NewSize.Height >= 4)
            {
                
                PathFigure line1 = new PathFigure();
                line1.StartPoint = new Point(2, 2);
                line1.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width - 2, e.NewSize.Height - 2) });
                (this.Path.Data as PathGeometry).Figures.Add(line1);

                PathFigure line2 = new PathFigure();
                line2.StartPoint = new Point(e.NewSize.Width - 2, 2);
                line2.Segments.Add(new LineSegment() { Point = new Point(2, e.NewSize.Height - 2) });
                (this.Path.Data as PathGeometry).Figures.Add(line2);
            }
            // The caption needs at least 60 by 20, so it shows at 100 by 50 and collapses at 50 by
            // 50.
            this.TitleBorder.Visibility = (e.NewSize.Width >= 60 && e.NewSize.Height >= 20 ? Visibility.Visible : Visibility.Collapsed); 
        }
    }
}
