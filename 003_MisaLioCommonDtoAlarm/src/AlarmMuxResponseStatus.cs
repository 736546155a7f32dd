/*
 * Lists eight distinct response outcomes, 0 to 7, and many aliases mapped onto them. Since an
 * alias equals its target, UnusualReply, ResponseFail and OperationFailure cannot be told apart,
 * and a switch cannot have case labels for two of them.
 */
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Common.Dto.Alarm
{
    public enum AlarmMuxResponseStatus
    {
        Success = 0,
        NotConfigured,
        GroupNotFound,
        ConfigurationFailure,
        CommunicationFailure,
        OperationFailure,
        AccessDenied,
        LicenseProblem,
        TagNotFound = NotConfigured,
        EventDefinitionNotFound = GroupNotFound,
        NoViewConfiguration = ConfigurationFailure,
        NoSummaryFound = CommunicationFailure,
        EventsIngestionRejected = OperationFailure,
        InvalidSummaryId = AccessDenied,
        EventDefinitionsOnlyChecksumError = LicenseProblem,
        /// <summary>
        /// Ok, ResponseSuccess and Success all equal 0, so a test for any one of them matches all
        /// three.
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
    };}
