/*
 * Three result shapes, each with an integer status: a live-data result with checkpoints and
 * response items, a single-read result with an untyped value and error text, and a write result
 * with error text only.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
   public class LiveDataResult
   {
      [DataMember]
      public int Status;

      /// <summary>
      /// LIVE DATA response
      /// </summary>
      [DataMember]
      public LiveDataCheckPointList CheckPoints;

      /// <summary>
      /// LIVE DATA response
      /// </summary>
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
