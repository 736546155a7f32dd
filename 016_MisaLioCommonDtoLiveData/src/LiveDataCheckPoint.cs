using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// This struct stores the "cookies" for a certain partition. The application must periodically store
    /// these parameters in persistent storage, and reload them after restart in order to resume the data 
    /// query operation without data loss.
    /// </summary>
    [DataContract]
    public class LiveDataCheckPoint : SerializableItem<LiveDataCheckPoint>
    {
        [DataMember]
        public string PartitionName;

        /// <summary>
        /// The last value for the cookie received with a query return OR 
        /// that was provided in the last query request data item definition
        /// </summary>
        [DataMember]
        public long PrimaryLastQueriedCookie;

        /// <summary>
        /// The last value for the cookie received with a query return or provided in 
        /// the query request item definition
        /// </summary>
        [DataMember]
        public long SecondaryLastQueriedCookie;

        [DataMember]
        public byte PartitionResponseStatus;

        [DataMember]
        public Dictionary<string, bool> DataSourceNames;

        public override void Deserialize(BinaryReader reader)
        {
            PartitionName = reader.ReadString();
            PrimaryLastQueriedCookie = reader.ReadInt64();
            SecondaryLastQueriedCookie = reader.ReadInt64();
            PartitionResponseStatus = reader.ReadByte();
            
            int dataSourceNamesCount = reader.ReadInt32();
            if(dataSourceNamesCount > 0)
            {
                DataSourceNames = new Dictionary<string, bool>();
                for(int i = 0; i < dataSourceNamesCount; ++i)
                    DataSourceNames.Add(reader.ReadString(), true);
            }
            else
                DataSourceNames = null;
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(PartitionName);
            writer.Write(PrimaryLastQueriedCookie);
            writer.Write(SecondaryLastQueriedCookie);
            writer.Write(PartitionResponseStatus);
            if(DataSourceNames != null && DataSourceNames.Count > 0)
            {
                writer.Write(DataSourceNames.Count);
                foreach(string dataSourceName in DataSourceNames.Keys)
                    writer.Write(dataSourceName);
            }
            else
                writer.Write(0);
        }
    }
}
