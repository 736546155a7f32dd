/*
 * Declares a configuration section with a required "type" attribute and a required default
 * collection of SQL data source elements. The static constructor builds both property descriptors
 * once. The Properties override returns them, so the base class parses exactly these two, and the
 * Type and DataSources getters read values back through the same descriptors.
 */
namespace MisaLio.Server.DataSource.Sql
{
    using System.Configuration;

    public class SqlLiveDataConfigurationSection : ConfigurationSection, IDataSourceConfigurationSection
    {
        private static ConfigurationPropertyCollection _properties;
        private static ConfigurationProperty _type;
        private static ConfigurationProperty _dataSources;

        static SqlLiveDataConfigurationSection()
        {
            _type = new ConfigurationProperty("type", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            // The empty name plus IsDefaultCollection lets data source elements sit directly
            // inside the section element, with no wrapping element.
            _dataSources = new ConfigurationProperty("",
                typeof(SqlLiveDataConfigurationElementCollection),
                null,
                ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

            _properties = new ConfigurationPropertyCollection();

            _properties.Add(_type);
            _properties.Add(_dataSources);
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return (string)this[_type]; }
        }

        public ConfigurationElementCollection DataSources
        {
            get { return (ConfigurationElementCollection)this[_dataSources]; }
        }

        /// <summary>
        /// Returning the shared static collection means every instance reads the same two
        /// descriptors.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
    }
}
