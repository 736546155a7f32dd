/*
 * Describes one requested item: an id, a data source name, a template name and optional key/value
 * template parameters. It is written as 16 raw id bytes, then two length-prefixed strings, then a
 * parameter count followed by each key and value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
   [DataContract]
   public class LiveDataRequestItem : SerializableItem<LiveDataRequestItem>
   {
      [DataMember]
      public Guid Id;

      [DataMember]
      public string DataSourceName;

      [DataMember]
      public string TemplateName;

      /// <summary>
      /// Contains parameters for templates
      /// </summary>
      [DataMember]
      public List<KeyValuePair<string, string>> TemplateParameters;

      #region Serialization

      /// <summary>
      /// The id is read as exactly the 16 bytes that Guid.ToByteArray wrote.
      /// </summary>
      public override void Deserialize(BinaryReader reader)
      {
         // read id
         Id = new Guid(reader.ReadBytes(16));

         // read names
         DataSourceName = reader.ReadString();
         TemplateName = reader.ReadString();

         // read template parameters
         var count = reader.ReadInt32();

         // With a count of zero the list is left as it was, so on a new instance it stays null.
         if (count > 0)
         {
            TemplateParameters = new List<KeyValuePair<string, string>>(count);

            for (int i = 0; i < count; i ++)
            {
               // C# evaluates arguments left to right, so the key is read before the value,
               // matching the write order.
               TemplateParameters.Add(new KeyValuePair<string, string>(reader.ReadString(), reader.ReadString()));
            }
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         // write id
         writer.Write(Id.ToByteArray());

         // write names
         writer.Write(DataSourceName);
         // Both names must be non-null, since BinaryWriter.Write(string) rejects null.
         writer.Write(TemplateName);

         // write template parameters
         if (TemplateParameters != null)
         {
            writer.Write(TemplateParameters.Count);

            foreach(var kvp in TemplateParameters)
            {
               writer.Write(kvp.Key);
               writer.Write(kvp.Value);
            }
         }
         else
         {
            writer.Write(0);
         }
      }
      #endregion
   }

   [CollectionDataContract]
   public class LiveDataRequestItemList : SerializableItemList<LiveDataRequestItem>
   {
   }

}
