/*
 * Maps one authorizationProvider configuration entry onto four required attributes: name, type,
 * connectionString and allowCaching. A static constructor builds the ConfigurationProperty
 * descriptors once for the type. Each property accessor reads or writes the base element's value
 * through those descriptors, casting it to string or bool. Authorization reads these values
 * through IAuthorizationProviderConfigurationElement to choose and load its provider.
 */
using System;
using System.Configuration;

namespace MisaLio.Server.WebSecurity
{
    public class AuthorizationProviderConfigurationElement :
        ConfigurationElement, IAuthorizationProviderConfigurationElement
    {
        #region Fields

        private static ConfigurationPropertyCollection _properties;

        private static ConfigurationProperty _name;
        private static ConfigurationProperty _type;
        private static ConfigurationProperty _connectionString;
        private static ConfigurationProperty _allowCaching;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the type is first used, so every instance shares the same descriptors.
        /// </summary>
        static AuthorizationProviderConfigurationElement()
        {
            _name = new ConfigurationProperty("name", typeof(string), null,
                    ConfigurationPropertyOptions.IsRequired);

            _type = new ConfigurationProperty("type", typeof(string), null,
                    ConfigurationPropertyOptions.IsRequired);

            _connectionString = new ConfigurationProperty("connectionString", typeof(string), null,
                    ConfigurationPropertyOptions.IsRequired);

            // Because allowCaching is required, every entry must state true or false explicitly.
            _allowCaching = new ConfigurationProperty("allowCaching", typeof(bool), null,
                    ConfigurationPropertyOptions.IsRequired);

            _properties = new ConfigurationPropertyCollection();

            _properties.Add(_name);
            _properties.Add(_type);
            _properties.Add(_connectionString);
            _properties.Add(_allowCaching);
        }

        #endregion

        #region Properties

        [ConfigurationProperty("name", IsRequired = true )]
        public string Name
        {
            get
            {
                // Indexing the base element with the static descriptor returns the value parsed
                // from this entry.
                return (string) base[_name];
            }
            set
            {
                base[_name] = value;
            }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get
            {
                return (string) base[_type];
            }
            set
            {
                base[_type] = value;
            }
        }

        [ConfigurationProperty("connectionString", IsRequired = true)]
        public string ConnectionString
        {
            get
            {
                return (string) base[_connectionString];
            }
            set
            {
                base[_connectionString] = value;
            }
        }

        /// <summary>
        /// When true, Authorization stores each user's id list in the web cache and reuses it under
        /// a key built from the user and the privilege.
        /// </summary>
        [ConfigurationProperty("allowCaching", IsRequired = true)]
        public bool AllowCaching
        {
            get
            {
                return (bool) base[_allowCaching];
            }
            set
            {
                base[_allowCaching] = value;
            }
        }

        #endregion

    }
}
