using System;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
    /// <summary>
    /// This structure is input parameters to REST web service calls
    /// </summary>
    public class LiveDataQueryParameters
    {
        [DataMember]
        public Guid BatchDefinitionId;

        [DataMember]
        public Guid ClientId;

        [DataMember]
        public int LifeSpan;
        
        [DataMember]
        public LiveDataRequestItemList RequestItems;

        [DataMember]
        public bool GetHistory;

        [DataMember]
        public LiveDataCheckPointList CheckPoints;
    }

}
