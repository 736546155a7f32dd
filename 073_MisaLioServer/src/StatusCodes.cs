using MisaLio.Common.Dto.History;

namespace MisaLio.Server
{
    /// <summary>
    /// Status of the history reader REST service's answers. It shares the field with the multiplexer's status, so
    /// each code has the value of the multiplexer status that means the same.
    /// </summary>
    public enum StatusCodes
    {
        StatusCode_Success = HistoryReaderResponseStatus.Success,
        StatusCode_UserRoleError = HistoryReaderResponseStatus.AccessDenied,
        StatusCode_InternalServerError = HistoryReaderResponseStatus.OperationFailure,
        StatusCode_LicensingError = HistoryReaderResponseStatus.LicenseProblem
    }
}
