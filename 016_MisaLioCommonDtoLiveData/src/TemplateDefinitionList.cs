using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// List of items
    /// </summary>
    [CollectionDataContract]
    public class TemplateDefinitionList : SerializableItemList<TemplateDefinition>
    {
    }
}
