using System.Configuration;

namespace MisaLio.Server
{
    /// <summary>
    /// Hands the multiplexers the configuration that holds their topology section and client endpoints.
    /// </summary>
    public interface IConfigurator
    {
        Configuration GetConfiguration();
    }
}
