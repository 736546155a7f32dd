using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// Status of the live data multiplexer as a whole (not individuals data partitions queries)
    /// </summary>
    public enum LiveDataMuxResponseStatus : byte
    {
        Success,
        NotConfigured,
        ResendItemDefinitions,
        ConfigurationFailure,
        CommunicationFailure,
        OperationFailure,
        AccessDenied,
        LicenseProblem,
        ItemsListMismatch = ResendItemDefinitions
    }

    /// <summary>
    /// Status for one data batch definition resolution/data query response
    /// </summary>
    [DataContract]
    public enum LiveDataResponseStatus : byte
    {
        DataReturned,
        BatchNotPresent,
    };
}
