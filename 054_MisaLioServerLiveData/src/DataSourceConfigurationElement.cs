/*
 * Holds one data source of a partition, read from a dataSource element whose required name
 * attribute is its only value. The containing collection uses that name as the element's key.
 */
using System.Configuration;

namespace MisaLio.Server.LiveData
{
    public class DataSourceConfigurationElement : ConfigurationElement
    {
        private static ConfigurationPropertyCollection _properties;
        private static readonly ConfigurationProperty _name;

        static DataSourceConfigurationElement()
        {
            // A dataSource element that leaves out name fails to load.
            _name = new ConfigurationProperty( "name", typeof( string ), null, ConfigurationPropertyOptions.IsRequired );

            _properties = new ConfigurationPropertyCollection();
            _properties.Add( _name );
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this[_name]; }
            set { this[_name] = value; }
        }
    }
}
