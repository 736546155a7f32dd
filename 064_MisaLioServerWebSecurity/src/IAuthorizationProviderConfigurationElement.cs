/*
 * Read-only view of one provider entry, which Authorization uses to find, create, connect to and
 * cache a provider.
 */
using System;

namespace MisaLio.Server.WebSecurity
{
    public interface IAuthorizationProviderConfigurationElement
    {
        string Name
        {
            get;
        }

        string Type
        {
            get;
        }

        string ConnectionString
        {
            get;
        }

        bool AllowCaching
        {
            get;
        }
    }
}
