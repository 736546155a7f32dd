/*
 * Carries one live-data result (id, status, timestamp, typed value and error text) and writes it
 * in a binary layout whose optional parts depend on the status. IsGood and IsError decide whether
 * the value and the error text are present, on both the writing and the reading side. Items
 * compare by timestamp. A list type groups items by data source name when writing, stores each
 * name once per group, and stamps it back onto every item when reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
   [DataContract]
   public class LiveDataResponseItem : SerializableItem<LiveDataResponseItem>, IComparable<LiveDataResponseItem>
   {
      [DataMember]
      public Guid Id;

      [DataMember]
      public ItemStatusCode ItemStatus;

      [DataMember]
      public DateTime Timestamp;

      [DataMember]
      public TypedValue Value;

      [DataMember]
      public string DataSourceErrorDescription;

      public string DataSourceName;

      public LiveDataResponseItem() {}

      public LiveDataResponseItem(LiveDataResponseItem item)
      {
         Id = item.Id;
         ItemStatus = item.ItemStatus;
         Timestamp = item.Timestamp;

         // Checked after ItemStatus is copied, so the value is copied through the TypedValue
         // constructor only for Good or Warning; otherwise Value stays null.
         if (IsGood)
         {
            Value = new TypedValue(item.Value);
         }

         DataSourceErrorDescription = item.DataSourceErrorDescription;
         DataSourceName = item.DataSourceName;
      }

      public bool IsGood
      {
         // Warning counts as both good and error, so a Warning item carries both a value and an
         // error description.
         get { return ItemStatus == ItemStatusCode.Good || ItemStatus == ItemStatusCode.Warning; }
      }

      public bool IsError
      {
         get { return ItemStatus == ItemStatusCode.Bad || ItemStatus == ItemStatusCode.Warning; }
      }

      #region Serialization

      public override void Deserialize(BinaryReader reader)
      {
         // read id
         Id = new Guid(reader.ReadBytes(16));

         // read status
         ItemStatus = (ItemStatusCode)reader.ReadByte();

         // read timestamp
         Timestamp = new DateTime(reader.ReadInt64());

         if (IsGood)
         {
            // deserialize value
            Value = TypedValue.Deserialize(reader);
         }

         if (IsError)
         {
            // deserialize error description
            DataSourceErrorDescription = reader.ReadString();
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         // write id
         writer.Write(Id.ToByteArray());

         // write status
         writer.Write((byte)ItemStatus);

         // write timestamp
         writer.Write(Timestamp.Ticks);

         if (IsGood)
         {
            // Value must be set whenever the status is Good or Warning, because it is written
            // without a check in that case.
            Value.Serialize(writer);
         }

         if (IsError)
         {
            // datasource error description
            writer.Write(DataSourceErrorDescription != null ? DataSourceErrorDescription : "Unknown error");
         }
      }
      #endregion

      #region IComparable Implementation

      /// <summary>
      /// Orders by timestamp ticks, and on a tie a good item ranks above a non-good one; for
      /// example, a Good and a Bad item with equal ticks give 1 from the Good side, so an ascending
      /// sort puts the Bad item first.
      /// </summary>
      public int CompareTo(LiveDataResponseItem other)
      {
         if (Timestamp.Ticks > other.Timestamp.Ticks)
         {
            return 1;
         }

         if (Timestamp.Ticks < other.Timestamp.Ticks)
         {
            return -1;
         }

         // equal
         if (IsGood && !other.IsGood)
         {
            return 1;
         }

         if (!IsGood && other.IsGood)
         {
            return -1;
         }

         return 0;
      }

      #endregion
   }

   [CollectionDataContract]
   public class LiveDataResponseItemList : List<LiveDataResponseItem>
   {
      #region Serialization

      /// <summary>
      /// Reads a group count, then for each group its name, an item count and that many items.
      /// </summary>
      public void Deserialize(BinaryReader reader)
      {
         Clear();

         var dataSourcesCount = reader.ReadInt32();

         for (int i = 0; i < dataSourcesCount; i ++)
         {
            var name = reader.ReadString();

            // read number of templates
            var count = reader.ReadInt32();

            // deserialize items
            for (int j = 0; j < count; j ++)
            {
               var item = new LiveDataResponseItem();
               item.Deserialize(reader);
               item.DataSourceName = name;
               Add(item);
            }
         }
      }

      public void Serialize(BinaryWriter writer)
      {
         // group by data source name
         var dict = new Dictionary<string, List<LiveDataResponseItem>>();
         
         foreach (var item in this)
         {
            // Items with a null name are grouped under the empty string and come back with an
            // empty name.
            string key = item.DataSourceName ?? string.Empty;
            if(!dict.ContainsKey(key))
            {
               dict.Add(key, new List<LiveDataResponseItem>());
            }

            // Grouping changes order: for A1, B1, A2, the items A1 and A2 land in one group and
            // are read back next to each other.
            dict[key].Add(item);
         }

         writer.Write(dict.Count);

         foreach (var name in dict.Keys)
         {
            writer.Write(name);

            // write number of templates
            writer.Write(dict[name].Count);

            // serialize items
            foreach (var item in dict[name])
            {
               item.Serialize(writer);
            }
         }
      }

      /// <summary>
      /// Writes the grouped form into a memory stream and returns its bytes.
      /// </summary>
      public byte[] Serialize()
      {
         using (var stream = new MemoryStream())
         {
            var writer = new BinaryWriter(stream);
            Serialize(writer);

            writer.BaseStream.SetLength(writer.BaseStream.Position);
            writer.Flush();

            return stream.ToArray();
         }
      }

      public void Deserialize(byte[] bytes)
      {
         Clear();

         // A null array leaves the list empty instead of throwing.
         if (bytes != null)
         {
            using (var stream = new MemoryStream(bytes))
            {
               var reader = new BinaryReader(stream);
               Deserialize(reader);
            }
         }
      }
      #endregion
   }
}
