/*
 * Holds per-partition checkpoints and finds one by partition name with a linear scan.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// List of checkpoints per data partition
    /// </summary>
    [CollectionDataContract]
    public class LiveDataCheckPointList : SerializableItemList<LiveDataCheckPoint>
    {
        public LiveDataCheckPoint FindByPartitionName(string partitionName)
        {
            int i;
            for(i = 0; i < Count; ++i)
            {
                // string.CompareTo compares by culture; the first match wins, so duplicate names
                // hide later entries.
                if(this[i].PartitionName.CompareTo(partitionName) == 0)
                    return this[i];

            }
            // Null when nothing matches, including on an empty list.
            return null;
        }
    }
}
