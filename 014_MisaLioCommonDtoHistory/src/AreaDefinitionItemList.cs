/*
 * List type for the nested areas held by each AreaDefinitionItem.
 */
namespace MisaLio.Common.Dto.History
{
    public class AreaDefinitionItemList : SerializableItemList<AreaDefinitionItem>
    {
    }
}
