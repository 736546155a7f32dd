using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;

namespace MisaLio.Client.Trend
{
  /// <summary>
  /// Describes a pen used to display historical or live data
  /// </summary>
  [DesignTimeVisible(false)]
  public class Pen : Common.SerializableFrameworkElement<Pen>, INotifyPropertyChanged
  {
    public Pen()
    {
      _color = "#FF000000";
      _thickness = 1;
      _chartIndex = 1;
      _scale = PenScale.Left;
      _style = PenStyle.Line;
      _visible = true;
    }

    public Pen(Pen pen)
    {
      _id = pen._id;
      _color = pen._color;
      _chartIndex = pen._chartIndex;
      _thickness = pen._thickness;
      _description = pen._description;
      _scale = pen._scale;
      _style = pen._style;
      _visible = pen._visible;
    }

    string _id;
    string _description;
    /// <summary>
    /// For administration
    /// </summary>
    public string Description
    {
      get { return _description; }
      set
      {
        _description = value;
        NotifyPropetyChanged("Description");
      }
    }

    private PenScale _scale;
    /// <summary>
    /// For administratio, which side of the chart to display a scale
    /// </summary>
    public PenScale Scale
    {
      get { return _scale; }
      set
      {
        _scale = value;
        NotifyPropetyChanged("Scale");
      }
    }

    private PenStyle _style;
    /// <summary>
    /// For administratio, how to draw a historical pen (Line, Area, Dots)
    /// </summary>
    public PenStyle PenStyle
    {
      get { return _style; }
      set { _style = value; NotifyPropetyChanged("PenStyle"); }
    }

    /// <summary>
    /// Pen id
    /// </summary>
    public string Id
    {
      get { return _id; }
      set
      {
        _id = value;
        NotifyPropetyChanged("Id");
      }
    }

    string _color;
    /// <summary>
    /// Pen color
    /// </summary>
    public string Color
    {
      get { return _color; }
      set
      {
        this._color = value;
        CalculateColorBrush();
        NotifyPropetyChanged("Brush");

        NotifyPropetyChanged("Color");
      }
    }

    int _chartIndex;
    /// <summary>
    /// User sees pens as collected into many collections, called charts.
    /// (Imagine having more than one rectangles on a chart canvas, where pens
    /// are sorted into corresponding groups.
    /// </summary>
    public int ChartIndex
    {
      get { return _chartIndex; }
      set
      {
        _chartIndex = value;
        NotifyPropetyChanged("ChartIndex");
      }
    }

    int _thickness;

    public int Thickness
    {
      get { return _thickness; }
      set
      {
        _thickness = value;
        NotifyPropetyChanged("Thickness");
      }
    }

    bool _visible;

    public bool IsVisible
    {
      get { return _visible; }
      set
      {
        _visible = value;
        NotifyPropetyChanged("IsVisible");
      }
    }


    protected void NotifyPropetyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Implements INotifyPropertyChanged for Two Way binding
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    // Reflect it as a drawing tool for easy use
    private SolidColorBrush _brush;
    /// <summary>
    /// Pen brush created when the user accesses the collection of pens
    /// </summary>
    public SolidColorBrush Brush
    {
      get
      {
        SolidColorBrush brush = _brush;
        if (brush == null)
        {
          CalculateColorBrush();
        }

        return _brush;
      }
    }

    private void CalculateColorBrush()
    {
      try
      {
        byte a, r, g, b;

        a = (byte)255;
        r = (byte)Convert.ToUInt32(Color.Substring(1, 2), 16);
        g = (byte)Convert.ToUInt32(Color.Substring(3, 2), 16);
        b = (byte)Convert.ToUInt32(Color.Substring(5, 2), 16);

        _brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(a, r, g, b));
      }
      catch (Exception)
      {
        _brush = new SolidColorBrush(System.Windows.Media.Colors.Black);
      }
    }

    /// <summary>
    /// Media color that can be used for creating other media elements
    /// </summary>
    public System.Windows.Media.Color MediaColor
    {
      get { return Brush.Color; }
    }


    /// <summary>
    /// Serialize to a binary stream
    /// </summary>
    /// <param name="w">Writer</param>
    public override void Serialize(BinaryWriter w)
    {
      // A pen not yet linked has no id; it is written empty and read back as null.
      w.Write(_id ?? string.Empty);
      w.Write(_color);
      w.Write(_chartIndex);
      w.Write(_thickness);
      w.Write(_description ?? string.Empty);
      w.Write((byte)_scale);
      w.Write((byte)_style);
      w.Write(_visible);
    }

    /// <summary>
    /// Deserialize from a binary stream
    /// </summary>
    /// <param name="r">Reader</param>
    public override void Deserialize(BinaryReader r)
    {
      _id = r.ReadString();
      if (_id.Length == 0)
        _id = null;
      _color = r.ReadString();
      _chartIndex = r.ReadInt32();
      _thickness = r.ReadInt32();
      _description = r.ReadString();
      _scale = (PenScale)r.ReadByte();
      _style = (PenStyle)r.ReadByte();
      _visible = r.ReadBoolean();
    }
  }

  /// <summary>
  /// Historical pen
  /// </summary>
  [DesignTimeVisible(true)]
  public class HistoricalPen : Pen
  {
    public HistoricalPen()
    { }

    public HistoricalPen(HistoricalPen hpen)
      : base(hpen)
    { }
    /// <summary>
    /// Serializes itself to a binary stream
    /// </summary>
    /// <param name="w">Stream writer</param>
    public override void Serialize(BinaryWriter w)
    {
      base.Serialize(w);
    }
    /// <summary>
    /// Deserializes itself from the provided binary stream
    /// </summary>
    /// <param name="r">Stream reader</param>
    public override void Deserialize(BinaryReader r)
    {
      base.Deserialize(r);
    }
  }

  /// <summary>
  /// Live pen
  /// </summary>
  [DesignTimeVisible(true)]
  public class LivePen : Pen
  {
    private string _dataSource;
    /// <summary>
    /// Live data source
    /// </summary>
    public string DataSource
    {
      get { return _dataSource; }
      set { _dataSource = value; NotifyPropetyChanged("LiveDataSource"); }
    }

    string _templateName;
    /// <summary>
    /// Name of the live data source script collection
    /// </summary>
    public string TemplateName
    {
      get { return _templateName; }
      set { _templateName = value; NotifyPropetyChanged("TemplateName"); }
    }

    string _templateParams = string.Empty;
    /// <summary>
    /// Parameters for a template to execution
    /// </summary>
    public string TemplateParameters
    {
      get { return _templateParams; }
      set { _templateParams = value; NotifyPropetyChanged("TemplateParameters"); }
    }


    double _scaleFactor = 1.0;
    public double ScaleFactor
    {
      get { return _scaleFactor; }
      set
      {
        try
        {
          double test = Math.Abs(value);
          if (!(test >= 1E-11) || test > 1E+10)
            return;
        }
        catch (Exception)
        {
        }

        _scaleFactor = value;

      }
    }
    public LivePen() { }
    public LivePen(string description, string id)
    {
      this.Description = description;
      this.Id = id;
    }
    public LivePen(LivePen lpen)
      : base(lpen)
    {
      _dataSource = lpen._dataSource;
      _templateName = lpen._templateName;
      _templateParams = lpen._templateParams;
      _scaleFactor = lpen._scaleFactor;
    }
    /// <summary>
    /// Serializes itself to a binary stream
    /// </summary>
    /// <param name="w">Stream writer</param>
    public override void Serialize(BinaryWriter w)
    {
      base.Serialize(w);
      w.Write(_dataSource ?? string.Empty);
      w.Write(_templateName ?? string.Empty);
      w.Write(_templateParams);
      w.Write(_scaleFactor);
    }
    /// <summary>
    /// Deserializes itself from the provided binary stream
    /// </summary>
    /// <param name="r">Stream reader</param>
    public override void Deserialize(BinaryReader r)
    {
      base.Deserialize(r);
      _dataSource = r.ReadString();
      _templateName = r.ReadString();
      _templateParams = r.ReadString();
      _scaleFactor = r.ReadDouble();
    }

  }
}
