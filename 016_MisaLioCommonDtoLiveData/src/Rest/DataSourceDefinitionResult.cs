using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
    /// <summary>
    /// In JSON mode, this entity is received after the "ResolveDataBatchDefinition" func
    /// 
    /// In binary mode, there is no use for this entity
    /// </summary>
    public class DataSourceDefinitionResult
    {
        [DataMember]
        public int Status;

        [DataMember]
        public string ErrorDescription;

        [DataMember]
        public DataSourceDefinitionList DataSourceDefinitions;
    }
}
