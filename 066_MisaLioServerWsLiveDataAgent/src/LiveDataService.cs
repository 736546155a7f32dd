namespace MisaLio.Server.WsLiveDataAgent.LiveDataService
{
    /// <summary>
    /// The GetLiveData results that the agent tells apart: the multiplexer's Success (0) and ResendItemDefinitions (2).
    /// </summary>
    public enum DataSourceError
    {
        NoError = 0,
        InvalidBatch = 2
    }
}
