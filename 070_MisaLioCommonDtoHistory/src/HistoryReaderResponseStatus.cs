/*
 * Result codes for history reads; Ok, Error and NoServerResponse reuse the values of Success,
 * OperationFailure and CommunicationFailure.
 */
namespace MisaLio.Common.Dto.History
{
    public enum HistoryReaderResponseStatus
    {
        Success,
        NotConfigured,
        DataPointNotFound,
        ConfigurationFailure,
        CommunicationFailure,
        OperationFailure,
        AccessDenied,
        LicenseProblem,
        Ok = Success,
        Error = OperationFailure,
        NoServerResponse = CommunicationFailure,
    } ;

}
