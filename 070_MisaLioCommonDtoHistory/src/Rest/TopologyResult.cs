/*
 * Serializable result that carries a status code and an error description together with the
 * returned list of area definitions.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.History.Rest
{
    public class TopologyResult
    {
        [DataMember]
        public int Status;

        [DataMember]
        public string ErrorDescription;

        [DataMember]
        public AreaDefinitionItemList AreaDefinitions;
    }
}
