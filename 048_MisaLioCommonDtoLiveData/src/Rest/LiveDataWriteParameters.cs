using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
   public class LiveDataWriteParameters
   {
      /// <summary>
      /// Name of the data source
      /// </summary>
      [DataMember]
      public string DataSourceName;

      [DataMember]
      public string TemplateName;

      [DataMember]
      public string TemplateParameters;

      /// <summary>
      /// Actual value
      /// </summary>
      [DataMember]
      public object Value;
   }
}
