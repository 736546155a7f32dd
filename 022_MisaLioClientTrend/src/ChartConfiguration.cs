/*
 * Holds the display settings for a chart's left and right value axes (scale and grid visibility,
 * plus an optional fixed min/max range) and writes and reads them in binary form. Serialize and
 * Deserialize handle the ten fields in the same order, so a change to one must be mirrored in the
 * other or stored data will be misread.
 */
using System.IO;

using MisaLio.Common;

using Real = System.Double;

namespace MisaLio.Client.Trend
{
    public class ChartConfiguration : SerializableItem<ChartConfiguration>
    {
        public bool ShowLeftScale;
        public bool ShowLeftGrid;
        /// <summary>
        /// LeftMin and LeftMax are written and read even when this is false.
        /// </summary>
        public bool LeftUseMinMax;
        public Real LeftMin;
        public Real LeftMax;

        public bool ShowRightScale;
        public bool ShowRightGrid;
        public bool RightUseMinMax;
        public Real RightMin;
        public Real RightMax;

        public override void Deserialize(BinaryReader r)
        {
            ShowLeftScale = r.ReadBoolean();
            ShowLeftGrid = r.ReadBoolean();
            LeftUseMinMax = r.ReadBoolean();
            LeftMin = r.ReadDouble();
            LeftMax = r.ReadDouble();
            ShowRightScale = r.ReadBoolean();
            ShowRightGrid = r.ReadBoolean();
            RightUseMinMax = r.ReadBoolean();
            RightMin = r.ReadDouble();
            RightMax = r.ReadDouble();
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(ShowLeftScale);
            w.Write(ShowLeftGrid);
            w.Write(LeftUseMinMax);
            w.Write(LeftMin);
            w.Write(LeftMax);
            w.Write(ShowRightScale);
            w.Write(ShowRightGrid);
            w.Write(RightUseMinMax);
            w.Write(RightMin);
            w.Write(RightMax);
        }
    }
}
