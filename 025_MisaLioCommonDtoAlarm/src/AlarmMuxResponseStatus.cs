/*
 * Lists the outcomes of an alarm request, with aliases that fold many specific names onto eight
 * base values.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public enum AlarmMuxResponseStatus
    {
        Success = 0x00,
        NotConfigured = 0x01,
        GroupNotFound = 0x02,

        ConfigurationFailure = 0x03,
        CommunicationFailure = 0x04,
        OperationFailure = 0x05,
        AccessDenied = 0x06,
        LicenseProblem = 0x07,

        /// <summary>
        /// Aliases share their targets' numbers, so, for example, ResponseTimeout, ResponseRejected
        /// and NoData all equal CommunicationFailure and cannot be told apart; ToString on such a
        /// value may return any of the names.
        /// </summary>
        Ok = Success,
        ResponseSuccess = Success,
        NoData = CommunicationFailure,
        HostOfflineOrConfigurationError = ConfigurationFailure,
        UnusualReply = OperationFailure,
        FailedPregeneratedResponse = OperationFailure,
        ResponseFail = OperationFailure,
        ResponseTimeout = CommunicationFailure,
        ResponseRejected = CommunicationFailure,
        NotLicensed = LicenseProblem,
        NoPrivilege = AccessDenied,
        UnkownExeption = OperationFailure
    }
}
