/*
 * Defines the configuration section that lists Modbus TCP data sources: a required type attribute
 * and a required default collection of data source elements. Both properties live in a static
 * collection that is built once and returned from the Properties override.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// This class represents an app.config file section which
    /// is used to configure Modbus TCP data sources.
    /// </summary>
    public class ModbusTcpLiveDataConfigurationSection : ConfigurationSection, IDataSourceConfigurationSection
    {
        static ConfigurationPropertyCollection _properties;
        static ConfigurationProperty _type;
        static ConfigurationProperty _dataSources;

        static ModbusTcpLiveDataConfigurationSection()
        {
            _type = new ConfigurationProperty("type", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            // The empty name together with IsDefaultCollection lets the data source elements sit
            // directly inside the section element instead of under a named child.
            _dataSources = new ConfigurationProperty("", typeof(ModbusTcpLiveDataConfigurationElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);
            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_type);
            _properties.Add(_dataSources);
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get
            {
                return (string)this[_type];
            }
        }

        public ConfigurationElementCollection DataSources
        {
            get { return (ConfigurationElementCollection)this[_dataSources]; }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
    }
}
