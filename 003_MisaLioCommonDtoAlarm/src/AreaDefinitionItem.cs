/*
 * Describes an area as an id, a name, its alarm groups and nested sub-areas, and writes it as a
 * tree: the id and name come first, then the group list, then the child area list. Each child is
 * written the same way in its turn.
 */
using System;
using System.IO;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto;

namespace MisaLio.Common.Dto.Alarm
{
    public class AreaDefinitionItem : SerializableItem<AreaDefinitionItem>
    {
        public Guid Id;
        public String Name;
        public GroupDefinitionItemList AlarmGroups = new GroupDefinitionItemList();
        public AreaDefinitionItemList Areas = new AreaDefinitionItemList();

        public override void Deserialize(BinaryReader r)
        {
            Id = new Guid(r.ReadBytes(16));
            Name = r.ReadString();
            // This reads into the lists made when the object was constructed, and the groups must
            // come before the areas to match Serialize.
            AlarmGroups.Deserialize(r);
            Areas.Deserialize(r);
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(Id.ToByteArray());
            // Name must not be null, since BinaryWriter throws on a null string.
            w.Write(Name);
            AlarmGroups.Serialize(w);
            Areas.Serialize(w);
        }
    }

    public class AreaDefinitionItemList : SerializableItemList<AreaDefinitionItem>
    {
    }
}
