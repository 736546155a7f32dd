/*
 * Describes one partition, read from a liveDataPartition element with name, primaryLiveDataServer
 * and optional secondaryLiveDataServer attributes plus dataSource children. Property metadata is
 * created once per type in the static constructor and returned by the Properties override, and the
 * getters read values through that same metadata. For example, <liveDataPartition name="A"
 * primaryLiveDataServer="S1"><dataSource name="D1"/></liveDataPartition> gives Name "A",
 * PrimaryLiveDataServer "S1", no secondary server and one data source keyed "D1".
 */
using System.Configuration;

namespace MisaLio.Server.LiveData
{
    public class PartitionConfigurationElement : ConfigurationElement
    {
        private static ConfigurationPropertyCollection _properties;
        private static readonly ConfigurationProperty _name;
        private static readonly ConfigurationProperty _primaryLiveDataServer;
        private static readonly ConfigurationProperty _secondaryLiveDataServer;
        private static readonly ConfigurationProperty _dataSources;

        static PartitionConfigurationElement()
        {
            _name = new ConfigurationProperty("name", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            // A partition without this attribute fails to load, so every loaded partition names a
            // primary server.
            _primaryLiveDataServer = new ConfigurationProperty("primaryLiveDataServer", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            // ConfigurationPropertyOptions.None leaves this attribute optional, so a partition
            // with only a primary server still loads.
            _secondaryLiveDataServer = new ConfigurationProperty("secondaryLiveDataServer", typeof(string), null, ConfigurationPropertyOptions.None);
            // IsDefaultCollection lets dataSource elements be direct children of liveDataPartition
            // with no dataSources wrapper element, and IsRequired makes a partition without the
            // collection fail to load.
            _dataSources = new ConfigurationProperty("dataSources", typeof(DataSourceConfigurationElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_name);
            _properties.Add(_primaryLiveDataServer);
            _properties.Add(_secondaryLiveDataServer);
            _properties.Add(_dataSources);
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }


        [ConfigurationProperty("name", IsRequired = true )]
        public string Name
        {
            get { return ( string )this[ _name ]; }
        }

        [ConfigurationProperty("primaryLiveDataServer", IsRequired = true)]
        public string PrimaryLiveDataServer
        {
            get { return (string)this[_primaryLiveDataServer]; }
        }

        [ConfigurationProperty("secondaryLiveDataServer", IsRequired = false)]
        public string SecondaryLiveDataServer
        {
            get { return (string)this[_secondaryLiveDataServer]; }
        }

        [ConfigurationProperty("dataSources", IsRequired = true)]
        public ConfigurationElementCollection DataSources
        {
            get { return (ConfigurationElementCollection)this[_dataSources]; }
        }
    }
}
