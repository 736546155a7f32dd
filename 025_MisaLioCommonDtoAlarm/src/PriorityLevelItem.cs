/*
 * Holds one priority level as a name and three integers, and reads and writes them in a fixed
 * order: string, then three 4-byte ints. The parameterless constructor leaves the name null and
 * the numbers zero until Deserialize fills them.
 */
namespace MisaLio.Common.Dto.Alarm
{
    using System.IO;

    public class PriorityLevelItem : SerializableItem<PriorityLevelItem>
    {
        public string Name;
        public int Value;
        public int Background;
        public int Foreground;

        public PriorityLevelItem()
        {
        }

        /// <summary>
        /// Sets all four fields at once, for building a level in code instead of reading it from a
        /// stream.
        /// </summary>
        public PriorityLevelItem(string name, int value, int background, int foreground)
        {
            Name = name;
            Value = value;
            Background = background;
            Foreground = foreground;
        }

        public override void Deserialize(BinaryReader r)
        {
            Name = r.ReadString();
            Value = r.ReadInt32();
            Background = r.ReadInt32();
            Foreground = r.ReadInt32();
        }

        public override void Serialize(BinaryWriter w)
        {
            // BinaryWriter.Write(string) throws on null, so Name must be set before serializing.
            w.Write(Name);
            w.Write(Value);
            w.Write(Background);
            w.Write(Foreground);
        }
    }
}
