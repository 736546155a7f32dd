/*
 * Describes one alarm by Guid, text and delay, and reads and writes the three fields in the same
 * order.
 */
namespace MisaLio.Common.Dto.Alarm
{
    using System;
    using System.IO;

    public class AlarmDefinitionItem : SerializableItem<AlarmDefinitionItem>
    {
        public Guid Id;
        public string Description;
        /// <summary>
        /// Stored and sent as a single byte, so the delay is limited to 0–255.
        /// </summary>
        public byte Delay;

        public override void Deserialize(BinaryReader r)
        {
            Id = new Guid(r.ReadBytes(16));
            Description = r.ReadString();
            Delay = r.ReadByte();
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(Id.ToByteArray());
            // BinaryWriter.Write(string) throws on null, so Description must be set before
            // serializing.
            w.Write(Description);
            w.Write(Delay);
        }
    }
}
