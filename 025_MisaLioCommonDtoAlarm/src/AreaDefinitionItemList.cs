/*
 * Typed list of areas, used for both the child areas of an area and any top-level collection.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public class AreaDefinitionItemList : SerializableItemList<AreaDefinitionItem>
    {
    }
}
