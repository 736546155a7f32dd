/*
 * Typed list of alarm definitions, nested inside each GroupDefinitionItem.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public class AlarmDefinitionItemList : SerializableItemList<AlarmDefinitionItem>
    {
    }
}
