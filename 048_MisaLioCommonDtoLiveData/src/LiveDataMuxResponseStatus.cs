/*
 * Byte-sized status codes with eight distinct values, 0 to 7, running from Success to
 * LicenseProblem; every later name is an alias for one of them.
 */
namespace MisaLio.Common.Dto.LiveData
{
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
      /// <summary>
      /// Aliases share the underlying byte, so Idle, ResponseOutOfTime and ResendItemDefinitions
      /// all equal 2 and cannot be told apart once received.
      /// </summary>
      Idle = ResendItemDefinitions,
      ResponseOutOfTime = ResendItemDefinitions,
      InternalError = OperationFailure,
      NoData = NotConfigured,
      PartialDataSourceDefinition = OperationFailure,
      ConnectionFailure = CommunicationFailure,
      CannotConnect = CommunicationFailure,
      EndpointError = ConfigurationFailure,
      PoolFailure = CommunicationFailure,
      ResponseFailure = OperationFailure,
      OK = Success,
      Unauthorized = AccessDenied,
      ConfigurationError = ConfigurationFailure,
      Error = OperationFailure,
   }
}
