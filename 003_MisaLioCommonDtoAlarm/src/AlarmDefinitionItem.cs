/*
 * Describes one alarm by id, text and a one-byte delay, and writes or reads those three fields in
 * a fixed order.
 */
using System;
using System.IO;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto;

namespace MisaLio.Common.Dto.Alarm
{
    public class AlarmDefinitionItem : SerializableItem<AlarmDefinitionItem>
    {
        public Guid Id;
        public String Description;
        public Byte Delay;

        public override void Deserialize(BinaryReader r)
        {
            Id = new Guid(r.ReadBytes(16));
            // The text is read with the length prefix that BinaryWriter.Write(string) puts in
            // front of it.
            Description = r.ReadString();
            Delay = r.ReadByte();
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(Id.ToByteArray());
            // A null Description makes BinaryWriter throw, so it must be set before this call.
            w.Write(Description);
            w.Write(Delay);
        }
    }

    public class AlarmDefinitionItemList : SerializableItemList<AlarmDefinitionItem>
    {
    }
}
