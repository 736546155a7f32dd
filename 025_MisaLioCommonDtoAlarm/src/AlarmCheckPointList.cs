/*
 * Typed list of checkpoints with a lookup by partition name.
 */
namespace MisaLio.Common.Dto.Alarm
{
    using System.Runtime.Serialization;

    [DataContract]
    public class AlarmCheckPointList : SerializableItemList<AlarmCheckPoint>
    {
        /// <summary>
        /// Linear scan that returns the first item whose name matches ordinally and
        /// case-sensitively, or null when none does; CompareOrdinal treats two nulls as equal, so a
        /// null argument finds an item with a null name.
        /// </summary>
        public AlarmCheckPoint FindByPartitionName(string partitionName)
        {
            for (int i = 0; i < Count; i++)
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
