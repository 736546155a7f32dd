/*
 * Builds a tree of areas, each holding alarm groups and child areas. Serialize writes id, name,
 * the group list and then the child list, so nested areas are written depth-first, and Deserialize
 * must read them back in the same order.
 */
namespace MisaLio.Common.Dto.Alarm
{
    using System;
    using System.IO;

    public class AreaDefinitionItem : SerializableItem<AreaDefinitionItem>
    {
        public Guid Id;
        public string Name;

        public GroupDefinitionItemList AlarmGroups = new GroupDefinitionItemList();

        public AreaDefinitionItemList Areas = new AreaDefinitionItemList();

        public override void Deserialize(BinaryReader r)
        {
            Id = new Guid(r.ReadBytes(16));
            Name = r.ReadString();
            // Reads into the lists created by the field initializers instead of replacing them,
            // unlike GroupDefinitionItem.
            AlarmGroups.Deserialize(r);
            Areas.Deserialize(r);
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(Id.ToByteArray());
            w.Write(Name);
            AlarmGroups.Serialize(w);
            Areas.Serialize(w);
        }
    }
}
