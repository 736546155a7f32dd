/*
 * Typed list of priority levels; all list behaviour comes from the base class.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public class PriorityLevelItemList : SerializableItemList<PriorityLevelItem>
    {
    }
}
