/*
 * Records, for each partition, two query cookies, a status byte and a set of data source names.
 * Serialize writes these in a fixed binary order, and Deserialize reads them back field by field
 * in that same order. The name set goes over the wire as a count followed by the keys only. A list
 * type finds a checkpoint by its exact partition name.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
   [DataContract]
   public class LiveDataCheckPoint : SerializableItem<LiveDataCheckPoint>
   {
      #region Serialization

      public override void Deserialize(BinaryReader reader)
      {
         PartitionName = reader.ReadString();
         PrimaryLastQueriedCookie = reader.ReadInt64();
         SecondaryLastQueriedCookie = reader.ReadInt64();
         PartitionResponseStatus = reader.ReadByte();

         // datasource names
         var count = reader.ReadInt32();

         // A zero or negative count leaves DataSourceNames null rather than an empty dictionary,
         // so an empty set written by Serialize comes back as null.
         if (count > 0)
         {
            DataSourceNames = new Dictionary<string, bool>();

            for (int i = 0; i < count; i ++)
            {
               // Only the keys are stored, so every value is true after reading, and a name that
               // repeats in the stream makes Dictionary.Add throw.
               DataSourceNames.Add(reader.ReadString(), true);
            }
         }
         else
         {
            DataSourceNames = null;
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         writer.Write(this.PartitionName);
         writer.Write(this.PrimaryLastQueriedCookie);
         writer.Write(this.SecondaryLastQueriedCookie);
         writer.Write(this.PartitionResponseStatus);

         // datasource names
         if (DataSourceNames != null && DataSourceNames.Count > 0)
         {
            writer.Write(DataSourceNames.Count);

            foreach (var name in DataSourceNames.Keys)
            {
               writer.Write(name);
            }
         }
         else
         {
            writer.Write(0);
         }
      }

      #endregion

      [DataMember]
      public string PartitionName;

      [DataMember]
      public long PrimaryLastQueriedCookie;

      [DataMember]
      public long SecondaryLastQueriedCookie;

      [DataMember]
      public byte PartitionResponseStatus;

      /// <summary>
      /// Data source names are used for filtering out responses that are received
      /// from the server, but are not present in the original request
      /// </summary>
      [DataMember]
      public Dictionary<string, bool> DataSourceNames;
   }

   [CollectionDataContract]
   public class LiveDataCheckPointList : SerializableItemList<LiveDataCheckPoint>
   {
      /// <summary>
      /// Linear scan with ordinal, case-sensitive comparison that returns the first match, or null
      /// when no checkpoint has that name; for example, "P1" does not match "p1".
      /// </summary>
      public LiveDataCheckPoint FindByPartitionName(string partitionName)
      {
         for (int i = 0; i < Count; i ++)
         {
            if (string.CompareOrdinal(this[i].PartitionName, partitionName) == 0)
            {
               return this[i];
            }
         }

         return null;
      }
   }
}
