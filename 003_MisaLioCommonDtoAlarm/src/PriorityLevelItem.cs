/*
 * Stores a named priority level with a value and two integer display settings. It writes them as a
 * length-prefixed string followed by three 32-bit ints, 12 bytes after the name, and reads them
 * back in the same order.
 */
using System.IO;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto;

namespace MisaLio.Common.Dto.Alarm
{
    public class PriorityLevelItem : SerializableItem<PriorityLevelItem>
    {
        public string Name;
        public int Value;
        public int Background;
        public int Foreground;

        /// <summary>
        /// Leaves Name null, so Name must be set before Serialize; BinaryWriter throws on a null
        /// string.
        /// </summary>
        public PriorityLevelItem()
        {
        }

        public PriorityLevelItem(string name, int value, int background, int foreground)
        {
            this.Name = name;
            this.Value = value;
            this.Background = background;
            this.Foreground = foreground;
        }
        
        public override void Deserialize(BinaryReader r)
        {
            // Reads the fields in the same order Serialize writes them, so Background and
            // Foreground cannot swap places.
            this.Name = r.ReadString();
            this.Value = r.ReadInt32();
            this.Background = r.ReadInt32();
            this.Foreground = r.ReadInt32();
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(this.Name);
            w.Write(this.Value);
            w.Write(this.Background);
            w.Write(this.Foreground);
        }
    }

    public class PriorityLevelItemList : SerializableItemList<PriorityLevelItem>
    {
    }
}
