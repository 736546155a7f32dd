/*
 * Describes one template (its name, value type, read path, and whether and where it can be
 * written) and writes it to or reads it from a binary stream in a fixed field order.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// This is a coposite entity used to communicate item definitions, i.e. real-time data items potentially 
    /// produced/retrieved/accessed by the publishing component
    /// </summary>
    public class TemplateDefinition : SerializableItem<TemplateDefinition>
    {
        [DataMember]
        public string Name;

        [DataMember]
        public TypeCode Type;

        [DataMember]
        public string ReadPath;

        [DataMember]
        public bool CanWrite;

        [DataMember]
        public string WritePath;

        public override void Deserialize(BinaryReader reader)
        {
            Name = reader.ReadString();
            // TypeCode is stored as a single byte; all its defined values fit in one byte.
            Type = (TypeCode)reader.ReadByte();
            ReadPath = reader.ReadString();
            CanWrite = reader.ReadBoolean();
            WritePath = reader.ReadString();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write((byte)Type);
            writer.Write(ReadPath);
            writer.Write(CanWrite);
            // A null WritePath is written as an empty string, so it reads back as empty, not null;
            // Name and ReadPath get no such default.
            writer.Write(WritePath ?? string.Empty);
        }

        public override string ToString() { return Name; }
    };
}
