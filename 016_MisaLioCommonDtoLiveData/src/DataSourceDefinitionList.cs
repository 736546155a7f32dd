/*
 * Collection type for DataSourceDefinition items, marked as a data contract collection.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    [CollectionDataContract]
    public class DataSourceDefinitionList : SerializableItemList<DataSourceDefinition>
    {
    }
}
