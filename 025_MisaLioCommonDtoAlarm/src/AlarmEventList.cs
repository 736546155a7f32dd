/*
 * Typed list of alarm events that can be ordered by event id.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public class AlarmEventList : SerializableItemList<AlarmEvent>
    {
        /// <summary>
        /// Orders events in ascending AlarmEventId.
        /// </summary>
        public void Sort()
        {
            Sort(CompareEventsById);
        }

        /// <summary>
        /// Compares with greater-than and less-than rather than subtracting, so two longs far apart
        /// cannot overflow into a wrong sign.
        /// </summary>
        static int CompareEventsById(AlarmEvent x, AlarmEvent y)
        {
            if (x.AlarmEventId > y.AlarmEventId)
            {
                return 1;
            }
            else if (x.AlarmEventId < y.AlarmEventId)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
