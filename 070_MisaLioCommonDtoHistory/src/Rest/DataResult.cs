/*
 * Serializable result that carries a status code and an error description together with the
 * returned list of data observations.
 */
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.History.Rest
{
    public class DataResult
    {
        [DataMember]
        public int Status;

        [DataMember]
        public string ErrorDescription;

        [DataMember]
        public DataObservationList Observations;
    }
}
