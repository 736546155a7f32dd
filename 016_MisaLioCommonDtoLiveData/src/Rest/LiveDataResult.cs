using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
    /// <summary>
    /// In JSON mode, this entity is received after the "ResolveDataSourceDefinition" func
    /// 
    /// In binary mode, there is no use for this entity
    /// </summary>
    public class LiveDataResult
    {
        [DataMember]
        public int Status;

        [DataMember]
        public LiveDataCheckPointList CheckPoints;

        [DataMember]
        public LiveDataResponseItemList ResponseItems;
    }

    public class LiveDataReadResult
    {
        [DataMember]
        public int Status;

        [DataMember]
        public string ErrorDescription;

        [DataMember]
        public object Value;
    }

    public class LiveDataWriteResult
    {
        [DataMember]
        public int Status;

        [DataMember]
        public string ErrorDescription;
    }
}
