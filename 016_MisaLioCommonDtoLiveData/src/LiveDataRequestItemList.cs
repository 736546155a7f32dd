using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// List of requests to the multiplexer
    /// </summary>
    [CollectionDataContract]
    public class LiveDataRequestItemList : SerializableItemList<LiveDataRequestItem>
    {
    }
}
