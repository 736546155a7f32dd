/*
 * Draws a T-shaped pipe joint whose centre piece is cut to a triangle. Each subclass fixes a
 * Direction in the constructor. OnApplyTemplate collects three fill rectangles and six pipe
 * rectangles by template name, hooks the two centre rectangles' SizeChanged, and replays the
 * current fill and colour state. On every resize, each centre rectangle is clipped to a triangle
 * whose apex is its midpoint and whose base lies on the edge chosen by Direction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using System.Windows.Controls.Primitives;



namespace MisaLio.Client.Controls.Plumbing.Pipes
{
    public abstract class TWayBase : JointBase
    {
        /// <summary>
        /// Set once in the constructor; picks which edge of the centre rectangles the clip's base
        /// sits on.
        /// </summary>
        private Direction _direction;
        
        public TWayBase(Direction direction)
        {
            _direction = direction;
        }

        
        /// <summary>
        /// Rebuilds the clip from scratch on each size change so it tracks the new width and
        /// height. Example for Left at 40 by 20: points (0,0), (20,10), (0,20), which keeps the
        /// left triangle and hides the rest of the rectangle.
        /// </summary>
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            PathGeometry clipMask = new PathGeometry();
            clipMask.Figures = new PathFigureCollection();            

            PathFigure pathFigure = new PathFigure();
            // Each case runs from one end of an edge, through the centre, to the other end of that
            // same edge; only the edge differs.
            switch (_direction)
            {
                case Direction.Left:
                    pathFigure.StartPoint = new Point(0, 0);
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width / 2, e.NewSize.Height / 2) });
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(0, e.NewSize.Height) });
                    break;
                case Direction.Right:
                    pathFigure.StartPoint = new Point(e.NewSize.Width, 0);
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width / 2, e.NewSize.Height / 2) });                    
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width , e.NewSize.Height) });
                    break;
                // Up uses the top edge: (0,0), the centre, then (w,0); at 40 by 20 that is (0,0),
                // (20,10), (40,0).
                case Direction.Up:
                    pathFigure.StartPoint = new Point(0, 0);                    
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width / 2, e.NewSize.Height / 2) });
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width , 0 ) });
                    break;
                // Down uses the bottom edge: (0,h), the centre, then (w,h).
                case Direction.Down:
                    pathFigure.StartPoint = new Point(0, e.NewSize.Height);                    
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width / 2, e.NewSize.Height / 2) });
                    pathFigure.Segments.Add(new LineSegment() { Point = new Point(e.NewSize.Width, e.NewSize.Height) });
                    break;
            }
            clipMask.Figures.Add(pathFigure);

            (sender as Rectangle).Clip = clipMask;
        }

        /// <summary>
        /// Names the edge that holds the clip's base; each subclass passes the one opposite its own
        /// name.
        /// </summary>
        public enum Direction : byte { Left, Right, Up, Down };

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The arrays are rebuilt on every template application, and index order matters: slots
            // 2 and 5 hold the centre parts hooked below.
            _fills = new Rectangle[3];
            _fills[0] = GetTemplateChild("fill1") as Rectangle;
            _fills[1] = GetTemplateChild("fill2") as Rectangle;
            _fills[2] = GetTemplateChild("fillCenter") as Rectangle;
            _pipes = new Rectangle[6];
            _pipes[0] = GetTemplateChild("cuff1") as Rectangle;
            _pipes[1] = GetTemplateChild("cuff2") as Rectangle;
            _pipes[2] = GetTemplateChild("cuff3") as Rectangle;
            _pipes[3] = GetTemplateChild("pipe1") as Rectangle;
            _pipes[4] = GetTemplateChild("pipe2") as Rectangle;
            _pipes[5] = GetTemplateChild("pipeCenter") as Rectangle;

            // One handler serves both centre parts; the sender decides which rectangle receives
            // the clip.
            _pipes[5].SizeChanged += OnSizeChanged;
            _fills[2].SizeChanged += OnSizeChanged;

            // Replays the property values that were set before the parts existed.
            ApplyIsFilled(IsFilled);
            ApplyFillColor(FillColor);
            ApplyPipeColor(PipeColor);
        }
    }

    /// <summary>
    /// Passes Down, so the centre triangle sits on the bottom edge, with its apex at the middle.
    /// </summary>
    public class TopTWay : TWayBase
    {
        public TopTWay()
            : base(Direction.Down) { }

    }

    /// <summary>
    /// Passes Left, so the centre triangle sits on the left edge.
    /// </summary>
    public class RightTWay : TWayBase
    {
        public RightTWay()
            : base(Direction.Left) { }
    }

    /// <summary>
    /// Passes Right, so the centre triangle sits on the right edge.
    /// </summary>
    public class LeftTWay : TWayBase
    {
        public LeftTWay()
            : base(Direction.Right) { }
    }

    /// <summary>
    /// Passes Up, so the centre triangle sits on the top edge.
    /// </summary>
    public class BottomTWay : TWayBase
    {
        public BottomTWay()
            : base(Direction.Up) { }
    }
}
