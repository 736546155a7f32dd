/*
 * List type for the data points held by each AreaDefinitionItem.
 */
namespace MisaLio.Common.Dto.History
{
    public class DataPointDefinitionItemList : SerializableItemList<DataPointDefinitionItem>
    {
    }
}
