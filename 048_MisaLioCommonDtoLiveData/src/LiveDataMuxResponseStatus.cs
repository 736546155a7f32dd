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
   }
}
