/*
 * Query request fields: batch and client ids, a lifespan, the items to read, a history flag, and
 * checkpoints of the same list type that LiveDataResult returns.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
   public class LiveDataQueryParameters
   {
      [DataMember]
      public System.Guid BatchDefinitionId;

      [DataMember]
      public System.Guid ClientId;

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
