/*
 * Writes a data point as a 16-byte Id followed by its length-prefixed Description, and reads them
 * back in that order; Description must not be null.
 */
using System;
using System.IO;

namespace MisaLio.Common.Dto.History
{
    public class DataPointDefinitionItem : SerializableItem<DataPointDefinitionItem>
    {
        public Guid Id;
        public String Description;

        public override void Deserialize(BinaryReader r)
        {
            Id = new Guid(r.ReadBytes(16));
            Description = r.ReadString();
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(Id.ToByteArray());
            w.Write(Description);
        }
    }
}
