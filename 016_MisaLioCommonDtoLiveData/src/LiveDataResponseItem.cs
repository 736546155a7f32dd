using System;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// The individual live data response items
    /// </summary>
    [DataContract]
    public class LiveDataResponseItem : SerializableItem<LiveDataResponseItem>, IComparable<LiveDataResponseItem>
    {
        //--------------------------------------------------------------------
        #region Constructors

        public LiveDataResponseItem() { }

        /// <summary>
        /// We can create a replica of an item using the copy constructor
        /// We optimize the value so that we don't copy if the item is not good
        /// </summary>
        public LiveDataResponseItem(LiveDataResponseItem item)
        {
            Id = item.Id;
            ItemStatus = item.ItemStatus;
            Timestamp = item.Timestamp;
            if(IsGood)
                // the typed value, though, is an object so we need to explicitly copy it through its copy constructor as well
                Value = new TypedValue(item.Value);
            DataSourceErrorDescription = item.DataSourceErrorDescription;
            DataSourceName = item.DataSourceName;
        }

        #endregion

        //--------------------------------------------------------------------
        #region Item data

        /// <summary>
        /// Value of item
        /// </summary>
        [DataMember]
        public TypedValue Value;

        /// <summary>
        /// Error description, meaningful only for error codes (but will always 
        /// transmit because it has little performance impact)
        /// </summary>
        [DataMember]
        public string DataSourceErrorDescription;
        
        /// <summary>
        /// Optional name for the data source return. This field does not get serialized.
        /// </summary>
        public string DataSourceName;

        #endregion

        #region Item metadata

        [DataMember]
        public Guid Id;

        [DataMember]
        public ItemStatusCode ItemStatus;

        [DataMember]
        public DateTime Timestamp;

        /// <summary>
        /// Tells whether the item returned a good status code
        /// </summary>
        public bool IsGood { get { return ItemStatus == ItemStatusCode.Good || ItemStatus == ItemStatusCode.Cached; } }

        /// <summary>
        /// Tells whether the item returned an error
        /// </summary>
        public bool IsError { get { return ItemStatus == ItemStatusCode.Error || ItemStatus == ItemStatusCode.Cached; } }

        #endregion

        //--------------------------------------------------------------------
        #region Serialization

        public override void Deserialize(BinaryReader reader)
        {
            Id = new Guid(reader.ReadBytes(16));
            ItemStatus = (ItemStatusCode)reader.ReadByte();
            Timestamp = new DateTime(reader.ReadInt64());
            if(IsGood)
                Value = TypedValue.Deserialize(reader);
            if(IsError)
                DataSourceErrorDescription = reader.ReadString();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(Id.ToByteArray());
            writer.Write((byte)ItemStatus);
            writer.Write(Timestamp.Ticks);
            if(IsGood)
                Value.Serialize(writer);
            if(IsError)
                writer.Write(DataSourceErrorDescription == null ? "Unknown error" : DataSourceErrorDescription);
        }
        #endregion

        /// <summary>
        /// See IComparable implementation in microsoft's reference
        /// </summary>
        public int CompareTo(LiveDataResponseItem other)
        {
            if(Timestamp.Ticks > other.Timestamp.Ticks)
                return 1;
            if(Timestamp.Ticks < other.Timestamp.Ticks)
                return -1;
            if(IsGood && !other.IsGood)
                return 1;
            if(!IsGood && other.IsGood)
                return -1;
            return 0;
        }
    };
}
