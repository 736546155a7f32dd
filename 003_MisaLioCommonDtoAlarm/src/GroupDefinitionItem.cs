/*
 * Describes an alarm group by id and text, with its alarm definitions written after those two
 * fields.
 */
using System;
using System.IO;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto;

namespace MisaLio.Common.Dto.Alarm
{
    public class GroupDefinitionItem : SerializableItem<GroupDefinitionItem>
    {
        public Guid GroupId;
        public String Description;
        public AlarmDefinitionItemList AlarmDefinitions = new AlarmDefinitionItemList();

        public override void Deserialize(BinaryReader r)
        {
            GroupId = new Guid(r.ReadBytes(16));
            Description = r.ReadString();
            // A fresh list is made before reading, so no entries from an earlier use of this
            // object are mixed with the newly read ones.
            AlarmDefinitions = new AlarmDefinitionItemList();
            AlarmDefinitions.Deserialize(r);
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(GroupId.ToByteArray());
            // Description must not be null, because BinaryWriter throws on a null string.
            w.Write(Description);
            AlarmDefinitions.Serialize(w);
        }
    }

    public class GroupDefinitionItemList : SerializableItemList<GroupDefinitionItem>
    {
    }
}
