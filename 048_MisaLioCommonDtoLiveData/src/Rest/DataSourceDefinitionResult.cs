/*
 * Result shape pairing an integer status and error text with a list of data source definitions.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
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
