/*
 * Serializes a tree of area definitions. Each area writes its 16-byte Guid and length-prefixed
 * name, then its data point definitions, then its child areas through the same list type, so
 * reading recurses in exactly that order.
 */
using System;
using System.IO;

namespace MisaLio.Common.Dto.History
{
    public class DataPointDefinitionItem : SerializableItem<DataPointDefinitionItem>
    {
        public Guid Id;
        public string Description;

        public override void Deserialize(BinaryReader r)
        {
            Id = new Guid(r.ReadBytes(16));
            Description = r.ReadString();
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(Id.ToByteArray());
            // BinaryWriter.Write(string) throws on null, so Description must be set before
            // serializing.
            w.Write(Description);
        }
    }

    public class DataPointDefinitionItemList : SerializableItemList<DataPointDefinitionItem>
    { }

    public class AreaDefinitionItem : SerializableItem<AreaDefinitionItem>
    {
        public Guid Id;
        public string Name;
        public DataPointDefinitionItemList DataPoints = new DataPointDefinitionItemList();
        public  AreaDefinitionItemList Areas = new AreaDefinitionItemList();

        public override void Deserialize(BinaryReader r)
        {
            Id = new Guid(r.ReadBytes(16));
            Name = r.ReadString();
            DataPoints.Deserialize(r);
            Areas.Deserialize(r);
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(Id.ToByteArray());
            // The same rule holds for Name.
            w.Write(Name);
            DataPoints.Serialize(w);
            Areas.Serialize(w);
        }
    }

    public class AreaDefinitionItemList : SerializableItemList<AreaDefinitionItem>
    { }
}
