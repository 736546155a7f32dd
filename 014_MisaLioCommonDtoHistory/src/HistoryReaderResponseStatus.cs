namespace MisaLio.Common.Dto.History
{
    /// <summary>
    ///     Represent the various responses that can indicate the results of requesting
    ///     historical data from a history reader.
    /// </summary>
    public enum HistoryReaderResponseStatus
    {
        Success = 0,
        NotConfigured,
        DataPointNotFound,
        ConfigurationFailure,
        CommunicationFailure,
        OperationFailure,
        AccessDenied,
        LicenseProblem,

        // Names the trend control (022) shows
        Ok = Success,
        NotInitialized = NotConfigured,
        ItemNotFound = DataPointNotFound,
        BadParameters = ConfigurationFailure,
        NotReachable = CommunicationFailure,
        TransportFailure = OperationFailure,
        TemplatePrepared = LicenseProblem + 1,
        UnknownStatus
    }
}
