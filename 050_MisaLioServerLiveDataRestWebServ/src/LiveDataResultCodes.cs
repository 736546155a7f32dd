using MisaLio.Common.Dto.LiveData;

namespace MisaLio.Server.LiveDataRestWebService
{
    /// <summary>
    /// Status of the REST service's answers. GetLiveData and EndSession hand on the multiplexer's status in the same
    /// field, so each code has the value of the multiplexer status that means the same.
    /// </summary>
    public enum LiveDataQueryResultCode
    {
        Success = LiveDataMuxResponseStatus.Success,
        InvalidAuth = LiveDataMuxResponseStatus.AccessDenied,
        InvalidLicense = LiveDataMuxResponseStatus.LicenseProblem,
        CommunicationError = LiveDataMuxResponseStatus.CommunicationFailure
    }
}
