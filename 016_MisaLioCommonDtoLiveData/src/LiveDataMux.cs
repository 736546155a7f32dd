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
        ItemsListMismatch = ResendItemDefinitions,
        Ok = Success,
        TransportFailure = CommunicationFailure
    }

    /// <summary>
    /// The live data web service's GetLiveData results (LiveDataMuxResponseStatus values) as the client reads them
    /// </summary>
    public static class LiveDataWebServiceResultCode
    {
        /// <summary>Values returned; the subscription goes on with the new checkpoints</summary>
        public const int Processing = (int)LiveDataMuxResponseStatus.Success;
        /// <summary>The server holds no subscription for the batch: the client subscribes anew</summary>
        public const int Ok = (int)LiveDataMuxResponseStatus.ResendItemDefinitions;
        public const int ConfigurationError = (int)LiveDataMuxResponseStatus.ConfigurationFailure;
        public const int LiveDataServerError = (int)LiveDataMuxResponseStatus.CommunicationFailure;
        public const int GetLiveDataJobError = (int)LiveDataMuxResponseStatus.OperationFailure;
        public const int AuthorizationError = (int)LiveDataMuxResponseStatus.AccessDenied;
        public const int LicenseError = (int)LiveDataMuxResponseStatus.LicenseProblem;
    }

    /// <summary>
    /// A partition's status in a checkpoint (LiveDataCheckPoint.PartitionResponseStatus)
    /// </summary>
    public static class LiveDataResultCode
    {
        public const byte PartitionOk = (byte)LiveDataMuxResponseStatus.Success;
        /// <summary>The partition had nothing to report</summary>
        public const byte None = (byte)LiveDataMuxResponseStatus.ResendItemDefinitions;
    }

    /// <summary>
    /// Status for one data batch definition resolution/data query response
    /// </summary>
    [DataContract]
    public enum LiveDataResponseStatus : byte
    {
        [EnumMember]
        DataReturned,
        [EnumMember]
        BatchNotPresent,
    };
}
