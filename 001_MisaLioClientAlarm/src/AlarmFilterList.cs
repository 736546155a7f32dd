/*
 * Serializable list type whose items are AlarmFilter objects.
 */
using MisaLio.Common;

namespace MisaLio.Client.Alarm
{
    public class AlarmFilterList : SerializableItemList<AlarmFilter> {}
}
