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
        EventDefinitionsOnlyChecksumError = LicenseProblem
    };}
