using System.Collections.ObjectModel;
using System.IO;

namespace MisaLio.Client.Trend
{
  public class PenCollection : ObservableCollection<Pen>
  {
    #region serialization
    /// <summary>
    /// Serializes the historical pens contained in this collection
    /// </summary>
    /// <param name="w">Output stream</param>
    public void SerializeHistorical(BinaryWriter w)
    {
      w.Write(this.Count);
      foreach (HistoricalPen pen in this)
      {
        pen.Serialize(w);
      }
    }
    /// <summary>
    /// Serializes the live pens contained in this collection
    /// </summary>
    /// <param name="w">Output stream</param>
    public void SerializeLive(BinaryWriter w)
    {
      w.Write(this.Count);
      foreach (LivePen pen in this)
      {
        pen.Serialize(w);
      }
    }
    /// <summary>
    /// Deserializes historical pen collection from a binary stream
    /// </summary>
    /// <param name="r">Input stream</param>
    public void DeserializeHistorical(BinaryReader r)
    {
      Clear();
      int cnt = r.ReadInt32();
      for (int i = 0; i < cnt; i++)
      {
        HistoricalPen p = new HistoricalPen();
        p.Deserialize(r);
        Add(p);
      }
    }
    /// <summary>
    /// Deserializes live pen collection from a binary stream
    /// </summary>
    /// <param name="r">Input stream</param>
    public void DeserializeLive(BinaryReader r)
    {
      Clear();
      int cnt = r.ReadInt32();
      for (int i = 0; i < cnt; i++)
      {
        LivePen p = new LivePen();
        p.Deserialize(r);
        Add(p);
      }
    }
    #endregion

  }
}
