/*
 * Describes one template: name, value type, read path, write permission and write path. These are
 * written in that fixed order and read back the same way, with a list type for several templates.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
   public class TemplateDefinition : SerializableItem<TemplateDefinition>
   {
      [DataMember]
      public string Name;

      [DataMember]
      public TypeCode Type;

      /// <summary>
      /// Read access path
      /// </summary>
      [DataMember]
      public string ReadPath;

      /// <summary>
      /// Equal to true if write access is allowed
      /// </summary>
      [DataMember]
      public bool CanWrite;

      /// <summary>
      /// Write access path
      /// </summary>
      [DataMember]
      public string WritePath;

      /// <summary>
      /// Deserialize/serialize
      /// </summary>
      public override void Deserialize(BinaryReader reader)
      {
         Name = reader.ReadString();
         // The TypeCode is stored as one byte, which its values fit; for example, TypeCode.String
         // is 18.
         Type = (TypeCode) reader.ReadByte();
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
         // A null WritePath is written as empty and reads back as "", while Name and ReadPath must
         // already be non-null.
         writer.Write(WritePath == null ? string.Empty : WritePath);
      }

      public override string ToString()
      {
         return Name;
      }
   }

   [CollectionDataContract]
   public class TemplateDefinitionList : SerializableItemList<TemplateDefinition>
   {
   }
}
