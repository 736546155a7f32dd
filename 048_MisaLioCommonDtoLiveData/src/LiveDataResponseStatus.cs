/*
 * Byte status with two values, 0 and 1, each with an alias name that shares its number.
 */
using System.Runtime.Serialization;
namespace MisaLio.Common.Dto.LiveData
{
   [DataContract]
   public enum  LiveDataResponseStatus : byte
   {
      [EnumMember]
      DataReturned = 0,
      [EnumMember]
      BatchNotPresent = 1,
      NoError = DataReturned,
      NoSession = BatchNotPresent,
   }
}
