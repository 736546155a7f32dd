/*
 * Packs live-data response items into a binary form grouped by data source. Serialize buckets
 * items by DataSourceName and writes a group count, then for each group the name, an item count
 * and each item. Deserialize reads that layout back and stamps each item with its group's name,
 * since the items themselves do not carry one. The byte-array overloads wrap these methods in a
 * MemoryStream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// List of response items from a data query
    /// </summary>
    [CollectionDataContract]
    public class LiveDataResponseItemList : List<LiveDataResponseItem>
    {
        public void Deserialize(BinaryReader reader)
        {
            // Clearing first leaves the list holding only what this stream contains.
            Clear();
            int dataSourcesCount = reader.ReadInt32();
            for (int i = 0; i < dataSourcesCount; ++i)
            {
                string dataSourceName = reader.ReadString();
                int itemsCount = reader.ReadInt32();
                for (int j = 0; j < itemsCount; ++j)
                {
                    LiveDataResponseItem item = new LiveDataResponseItem();
                    item.Deserialize(reader);
                    item.DataSourceName = dataSourceName;
                    Add(item);
                }
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            Dictionary<string, List<LiveDataResponseItem>> dataSources =
                new Dictionary<string, List<LiveDataResponseItem>>();

            foreach (LiveDataResponseItem item in this)
            {
                // Items with no name go in the empty-string group, so they read back with
                // DataSourceName set to empty, not null.
                string key = item.DataSourceName ?? string.Empty;
                if (!dataSources.ContainsKey(key))
                    dataSources.Add(key, new List<LiveDataResponseItem>());
                dataSources[key].Add(item);
            }

            writer.Write(dataSources.Count);
            // Groups come out in dictionary order, so the order of items across sources may differ
            // from the list's order; within a source the order is kept.
            foreach (string dataSourceName in dataSources.Keys)
            {
                writer.Write(dataSourceName);
                writer.Write(dataSources[dataSourceName].Count);
                foreach (LiveDataResponseItem item in dataSources[dataSourceName])
                    item.Serialize(writer);
            }
        }

        public byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                Serialize(writer);
                writer.BaseStream.SetLength(writer.BaseStream.Position);
                writer.Flush();
                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] bytes)
        {
            Clear(); 
            // Null input leaves an empty list.
            if (bytes != null)
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    Deserialize(reader);
                }
            }
        }
    }
}
