/*
 * Typed list of alarm groups, held by each AreaDefinitionItem.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public class GroupDefinitionItemList : SerializableItemList<GroupDefinitionItem>
    {
    }
}
