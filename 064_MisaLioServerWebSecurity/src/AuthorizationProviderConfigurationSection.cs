/*
 * Defines the configuration section that lists the authorization providers and names the active
 * one. Static descriptors for the required activeAuthorizationProvider attribute and for the
 * provider collection are built once. The Properties override hands them to the configuration
 * system. Authorization casts the first section of its group to
 * IAuthorizationProviderConfigurationSection and searches AuthorizationProviders for the active
 * name.
 */
using System.Configuration;

namespace MisaLio.Server.WebSecurity
{ 
    public class AuthorizationProviderConfigurationSection : 
        ConfigurationSection, IAuthorizationProviderConfigurationSection
    {
        #region Fields

        private static ConfigurationPropertyCollection _properties;

        private static ConfigurationProperty _authorizationProviders;
        private static ConfigurationProperty _activeAuthorizationProvider;

        #endregion

        #region Constructors

        static AuthorizationProviderConfigurationSection()
        {
            _activeAuthorizationProvider =
                new ConfigurationProperty("activeAuthorizationProvider", typeof(string), null,
                    ConfigurationPropertyOptions.IsRequired);

            // The empty name together with IsDefaultCollection places the authorizationProvider
            // elements directly inside the section element, with no named wrapper.
            _authorizationProviders =
                new ConfigurationProperty("", typeof(AuthorizationProviderConfigurationElementCollection), null,
                    ConfigurationPropertyOptions.IsDefaultCollection |
                    ConfigurationPropertyOptions.IsRequired);

            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_activeAuthorizationProvider);
            _properties.Add(_authorizationProviders);
        }

        #endregion

        #region Properties
        [ConfigurationProperty("activeAuthorizationProvider", IsRequired = true)]
        public string ActiveAuthorizationProvider
        {
            get
            {
                return (string)base[_activeAuthorizationProvider];
            }
        }

        public ConfigurationElementCollection AuthorizationProviders
        {
            get
            {
                return (ConfigurationElementCollection)base[_authorizationProviders];
            }
        }

        /// <summary>
        /// Returning the static collection makes these two descriptors the section's complete set
        /// of recognized attributes and children.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        #endregion
    }
}
