/*
 * Holds the inputs for a REST write: the target data source, the template, its parameters as one
 * string, and the value.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData.Rest
{
    public class LiveDataWriteParameters
    {
        [DataMember]
        public string DataSourceName;

        [DataMember]
        public string TemplateName;

        [DataMember]
        public string TemplateParameters;

        [DataMember]
        public object Value;
    }
}
