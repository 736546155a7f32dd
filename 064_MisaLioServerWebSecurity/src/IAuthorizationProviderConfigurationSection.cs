/*
 * Read-only view of the provider section: the active provider's name and the entries searched for
 * it.
 */
using System.Configuration;

namespace MisaLio.Server.WebSecurity
{
    public interface IAuthorizationProviderConfigurationSection
    {
        string ActiveAuthorizationProvider
        {
            get;
        }

        ConfigurationElementCollection AuthorizationProviders
        {
            get;
        }
    }
}
