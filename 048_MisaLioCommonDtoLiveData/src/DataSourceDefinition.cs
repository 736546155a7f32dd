/*
 * Holds a named data source and its template definitions, and moves both through a binary stream:
 * the name goes first, then the template list, which uses the same reader or writer.
 */
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
   /// <summary>
   /// Externally defined data source
   /// </summary>
   public class DataSourceDefinition : SerializableItem<DataSourceDefinition>
   {
      public override void Deserialize(BinaryReader reader)
      {
         Name = reader.ReadString();
         TemplateDefinitions.Deserialize(reader);
      }
       
      public override void Serialize(BinaryWriter writer)
      {
         writer.Write(this.Name);
         TemplateDefinitions.Serialize(writer);
      }

      public override string ToString()
      {
         return Name;
      }

      [DataMember]
      public string Name;

      [DataMember]
      public TemplateDefinitionList TemplateDefinitions = new TemplateDefinitionList();
   }

   [CollectionDataContract]
   public class DataSourceDefinitionList : SerializableItemList<DataSourceDefinition>
   {
   }

}
