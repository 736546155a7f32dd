using System.Windows;
using System.Windows.Media;
using MisaLio.Common.Dto.History;

namespace MisaLio.Client.Trend
{
  /// <summary>
  /// Represents data point observation spot (a position on canvas where the observation
  /// was drown
  /// </summary>
  public class ObservationSpot
  {
    private Pen _pen;
    public Pen Pen
    {
      get { return _pen; }
      set { _pen = value; }
    }
    private DataObservation _observation;
    /// <summary>
    /// Actual data point observation
    /// </summary>
    public DataObservation Observation
    {
      get { return _observation; }
      set { _observation = value; }
    }
    private Point _position;
    /// <summary>
    /// Timestamp of the observation as the point on a canvas
    /// </summary>
    public Point Position
    {
      get { return _position; }
      set { _position = value; }
    }

    private Brush _brush;

    public Brush Brush
    {
      get { return _brush; }
      set { _brush = value; }
    }

    public ObservationSpot(Pen pen, DataObservation obs, Point pos, Brush brush)
    {
      this.Pen = pen;
      this.Observation = obs;
      this.Position = pos;
      this.Brush = brush;
    }
  }
}
