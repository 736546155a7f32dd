using System.Runtime.Serialization;
namespace MisaLio.Common.Dto.LiveData
{
   [DataContract]
   public enum  LiveDataResponseStatus : byte
   {
      DataReturned = 0,
      BatchNotPresent = 1,
      NoError = DataReturned,
      NoSession = BatchNotPresent,
   }
}
